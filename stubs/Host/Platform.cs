// Stands in for Xamarin.Forms' Android platform (Forms.Init) and the phone's main thread: the
// platform services, device info and system resources that Xamarin.Forms asks of a platform,
// with one main thread (a work queue that the host pumps), real timers and a ticker.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Switch = Xamarin.Forms.Switch;

namespace Stubs.Host
{
    /// <summary>
    /// The phone's main thread: work posted to it runs on the host's own thread, one piece at a time.
    /// Standard input is read on a thread of its own so that the app keeps running while the host
    /// waits for a line.
    /// </summary>
    sealed class MainLoop : SynchronizationContext
    {
        public static readonly MainLoop Main = new MainLoop();
        static readonly Stopwatch clock = Stopwatch.StartNew();
        readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        readonly BlockingCollection<string> lines = new BlockingCollection<string>();
        readonly HashSet<Timer> timers = new HashSet<Timer>();
        int thread;
        long lastWork;

        /// <summary>Called after each piece of work (the screen follows page changes there).</summary>
        public Action AfterWork = () => { };

        public bool OnMainThread => Environment.CurrentManagedThreadId == thread;

        public void Attach(TextReader input)
        {
            thread = Environment.CurrentManagedThreadId;
            SetSynchronizationContext(this);
            new Thread(() =>
            {
                for (string line; (line = input.ReadLine()) != null;)
                    lines.Add(line);
                lines.CompleteAdding();
            }) { IsBackground = true }.Start();
        }

        public override void Post(SendOrPostCallback d, object state) => work.Add(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (OnMainThread)
            {
                d(state);
                return;
            }
            using var done = new ManualResetEventSlim();
            Exception error = null;
            work.Add(() => { try { d(state); } catch (Exception e) { error = e; } finally { done.Set(); } });
            done.Wait();
            if (error != null)
                ExceptionDispatchInfo.Throw(error);
        }

        public override SynchronizationContext CreateCopy() => this;

        /// <summary>Device.StartTimer: calls back on the main thread after each interval while the callback returns true.</summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => Post(__ =>
            {
                if (callback())
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                else
                    lock (timers) { timers.Remove(timer); timer.Dispose(); }
            }, null));
            lock (timers) timers.Add(timer);
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }

        /// <summary>Runs one piece of work if one comes within the timeout. An exception that
        /// escapes the app's code ends the app, as on the phone.</summary>
        bool RunOne(int timeoutMs)
        {
            if (!work.TryTake(out var action, timeoutMs))
                return false;
            try
            {
                action();
                AfterWork();
            }
            catch (Exception e)
            {
                Screen.Crash(e);
            }
            lastWork = clock.ElapsedMilliseconds;
            return true;
        }

        /// <summary>
        /// Runs the main thread's work until stop() holds or the app is idle: nothing ran on the main
        /// thread for 200 ms, no thread-pool work and no HTTP request open. Unbroken activity (a
        /// live-reading loop) ends the wait after 4 s; an open request extends it to 60 s.
        /// </summary>
        public void Pump(Func<bool> stop)
        {
            long start = clock.ElapsedMilliseconds;
            lastWork = start;
            while (!stop())
            {
                bool open = HttpWatch.Open > 0;
                if (clock.ElapsedMilliseconds - start > (open ? 60000 : 4000))
                    return;
                if (RunOne(10))
                    continue;
                ThreadPool.GetMaxThreads(out int max, out _);
                ThreadPool.GetAvailableThreads(out int free, out _);
                if (clock.ElapsedMilliseconds - lastWork >= 200 && !open && max == free && ThreadPool.PendingWorkItemCount == 0 && work.Count == 0)
                    return;
            }
        }

        /// <summary>The next line of input, running the main thread's work while it waits; null when input has ended.</summary>
        public string NextLine()
        {
            while (true)
            {
                if (lines.TryTake(out var line))
                    return line;
                if (lines.IsCompleted)
                    return null;
                RunOne(10);
            }
        }
    }

    /// <summary>Counts the HTTP requests under way (from HttpClient's diagnostic events), so that the
    /// host waits for the app's network calls before it shows the screen.</summary>
    sealed class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        public static int Open;

        public static void Start() => DiagnosticListener.AllListeners.Subscribe(new HttpWatch());

        public void OnNext(DiagnosticListener listener)
        {
            if (listener.Name == "HttpHandlerDiagnosticListener")
                listener.Subscribe(this);
        }

        public void OnNext(KeyValuePair<string, object> e)
        {
            if (e.Key == "System.Net.Http.Request")
                Interlocked.Increment(ref Open);
            else if (e.Key == "System.Net.Http.Response")
                Interlocked.Decrement(ref Open);
        }

        public void OnCompleted() { }

        public void OnError(Exception error) { }
    }

    /// <summary>Xamarin.Forms' platform services as the Android platform gives them.</summary>
    sealed class PlatformServices : IPlatformServices
    {
        static readonly HttpClient http = new HttpClient();

        public bool IsInvokeRequired => !MainLoop.Main.OnMainThread;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => MainLoop.Main.Post(_ => action(), null);

        public Ticker CreateTicker() => new HostTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10,
            NamedSize.Small => 14,
            NamedSize.Medium => 18,
            NamedSize.Large => 22,
            NamedSize.Body => 16,
            NamedSize.Header => 96,
            NamedSize.Title => 24,
            NamedSize.Subtitle => 16,
            NamedSize.Caption => 12,
            _ => 14,
        };

        public Color GetNamedColor(string name) => Color.Default;

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => http.GetStreamAsync(uri, cancellationToken);

        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("no isolated storage on this phone");

        public void OpenUriAction(Uri uri) => Screen.Say("open: " + uri);

        public void StartTimer(TimeSpan interval, Func<bool> callback) => MainLoop.Main.StartTimer(interval, callback);

        public void QuitApplication() => Screen.Close();

        /// <summary>What a native control would measure: text at about 0.55 em a character, one
        /// line 1.33 em high, wrapped to the width offered; input controls 48 high.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            double font = view switch
            {
                Label l => l.FontSize,
                Button b => b.FontSize,
                Entry e => e.FontSize,
                Picker p => p.FontSize,
                DatePicker d => d.FontSize,
                _ => 14,
            };
            if (font <= 0)
                font = 14;
            string text = view switch
            {
                Label l => l.Text ?? l.FormattedText?.ToString(),
                Button b => b.Text,
                Entry e => string.IsNullOrEmpty(e.Text) ? e.Placeholder : e.Text,
                Picker p => p.SelectedItem?.ToString() ?? p.Title,
                DatePicker d => d.Date.ToString(d.Format),
                _ => null,
            };
            double width = (text ?? "").Length * font * 0.55, line = font * 1.33;
            double fill = double.IsInfinity(widthConstraint) ? Screen.Width : widthConstraint;
            Size size = view switch
            {
                Label _ => new Size(width, line * Math.Max(1, Math.Ceiling(width / fill))),
                Button _ => new Size(width + 32, Math.Max(48, line + 24)),
                Entry _ or Picker _ or DatePicker _ => new Size(Math.Max(width + 16, 64), 48),
                Switch _ or ActivityIndicator _ => new Size(48, 48),
                Slider _ => new Size(fill, 48),
                ProgressBar _ => new Size(fill, 8),
                _ => new Size(fill, double.IsInfinity(heightConstraint) ? 300 : heightConstraint),
            };
            size.Width = Math.Min(size.Width, fill);
            return new SizeRequest(size, new Size(Math.Min(size.Width, 40), size.Height));
        }
    }

    /// <summary>Drives Xamarin.Forms animations from the main thread, about 60 times a second.</summary>
    sealed class HostTicker : Ticker
    {
        Timer timer;

        protected override void EnableTimer() =>
            timer = new Timer(_ => MainLoop.Main.Post(__ => SendSignals(), null), null, 0, 16);

        protected override void DisableTimer()
        {
            timer?.Dispose();
            timer = null;
        }
    }

    /// <summary>The phone's screen for Xamarin.Forms (Device.Info): portrait, 2.625 pixels a unit.</summary>
    sealed class PhoneInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(Screen.Width * ScalingFactor, Screen.Height * ScalingFactor);

        public override Size ScaledScreenSize => new Size(Screen.Width, Screen.Height);

        public override double ScalingFactor => 2.625;
    }

    /// <summary>The platform's system styles (Device.Styles), which Application's constructor asks for.</summary>
    sealed class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var resources = new ResourceDictionary();
            foreach (string key in new[] { Device.Styles.BodyStyleKey, Device.Styles.TitleStyleKey, Device.Styles.SubtitleStyleKey,
                Device.Styles.CaptionStyleKey, Device.Styles.ListItemTextStyleKey, Device.Styles.ListItemDetailTextStyleKey })
                resources[key] = new Style(typeof(Label));
            return resources;
        }

        /// <summary>What Forms.Init does: platform services, device info, idiom, system resources.</summary>
        public static void Init()
        {
            Device.PlatformServices = new PlatformServices();
            Device.Info = new PhoneInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            HttpWatch.Start();
        }
    }
}
