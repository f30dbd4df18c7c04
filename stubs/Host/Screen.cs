// Stands in for the phone's screen and the user's finger: what Xamarin.Forms' Android renderers
// do with pages (shown, platform-enabled, laid out on a 411 x 731 screen, Appearing and
// Disappearing, focus, alerts and action sheets), printed as text, and typed commands that raise
// the events a touch would.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Maps;

namespace Stubs.Host
{
    static class Screen
    {
        /// <summary>
        /// The screen is fixed at 411 by 731 units in portrait and never rotates or resizes, unlike
        /// a phone, whose screen size depends on the device and changes when it is turned.
        /// </summary>
        public const double Width = 411, Height = 731;
        const double BarHeight = 56, FlyoutWidth = 320;
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        static readonly FieldInfo scopeNames = typeof(NameScope).GetField("_names", Any);
        static readonly MethodInfo getContext = typeof(BindableObject).GetMethod("GetContext", Any);
        static readonly MethodInfo sendTapped = typeof(TapGestureRecognizer).GetMethod("SendTapped", Any);
        static readonly object output = new object(), subscriber = new object();
        static readonly ConcurrentQueue<Question> questions = new ConcurrentQueue<Question>();
        static readonly ConditionalWeakTable<VisualElement, object> enabled = new ConditionalWeakTable<VisualElement, object>();
        static List<Page> shown = new List<Page>();
        static VisualElement focused;

        sealed class Question
        {
            public string Text;
            public Func<string, bool> Answer;
            public bool Shown;
        }

        /// <summary>One line on standard output (from any thread).</summary>
        public static void Say(string line)
        {
            lock (output)
                Console.Out.WriteLine(line);
        }

        /// <summary>An exception escaped the app's code: the app ends, as on the phone.</summary>
        public static void Crash(Exception e)
        {
            Say("app crashed: " + e);
            Environment.Exit(1);
        }

        /// <summary>The app has ended itself.</summary>
        public static void Close()
        {
            Say("app closed");
            Environment.Exit(0);
        }

        /// <summary>Alerts and action sheets come to the platform through MessagingCenter, as on Android.</summary>
        public static void Init(Application app)
        {
            MessagingCenter.Subscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName, (_, a) => Alert(a));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(subscriber, Page.ActionSheetSignalName, (_, a) => Sheet(a));
            app.DescendantAdded += (_, e) => Enable(e.Element);
            // Android's platform drops the modal pages when the main page is replaced.
            app.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(Application.MainPage)) while (app.NavigationProxy.ModalStack.Count > 0) app.NavigationProxy.PopModalAsync(false); };
            MainLoop.Main.AfterWork = () => { Sync(); Asking(); };
        }

        /// <summary>A prompt (the Acr.UserDialogs stand-in's Stubs.Phone.Ask): the next input line.</summary>
        public static Task<string> Prompt(string question)
        {
            var answer = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            Ask("ask: " + question, line => answer.TrySetResult(line));
            return answer.Task;
        }

        /// <summary>Puts a question on show (on the main thread); the next input line is offered
        /// to answer, which returns false for a line that answers nothing.</summary>
        static void Ask(string text, Func<string, bool> answer)
        {
            if (MainLoop.Main.OnMainThread)
            {
                questions.Enqueue(new Question { Text = text, Answer = answer });
                Asking();
            }
            else
                MainLoop.Main.Post(_ => Ask(text, answer), null);
        }

        static void Alert(AlertArguments a)
        {
            string buttons = a.Accept == null ? a.Cancel : a.Cancel == null ? a.Accept : a.Accept + "/" + a.Cancel;
            Ask($"alert: {(string.IsNullOrEmpty(a.Title) ? "" : a.Title + ": ")}{a.Message} [{buttons}]", line =>
            {
                line = line.Trim();
                // A one-button alert is settled by any input line at all, even one that names no
                // button, while on the phone only a press on that button closes it.
                if (a.Accept == null || a.Cancel == null)
                    a.SetResult(a.Cancel == null);
                else if (Same(line, a.Accept) || (!Same(line, a.Cancel) && (Same(line, "y") || Same(line, "yes"))))
                    a.SetResult(true);
                else if (Same(line, a.Cancel) || Same(line, "n") || Same(line, "no"))
                    a.SetResult(false);
                else
                    return false;
                return true;
            });
        }

        static void Sheet(ActionSheetArguments a)
        {
            var options = (a.Buttons ?? Enumerable.Empty<string>()).Where(b => b != null).ToList();
            if (a.Destruction != null)
                options.Add(a.Destruction);
            if (a.Cancel != null)
                options.Add(a.Cancel);
            Ask($"sheet: {a.Title} [{string.Join(" | ", options.Select((o, i) => (i + 1) + " " + o))}]", line =>
            {
                line = line.Trim();
                string pick = options.FirstOrDefault(o => o == line) ?? options.FirstOrDefault(o => Same(o, line));
                if (pick == null && int.TryParse(line, out int n) && n >= 1 && n <= options.Count)
                    pick = options[n - 1];
                if (pick != null)
                    a.SetResult(pick);
                return pick != null;
            });
        }

        static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        /// <summary>Shows the question that waits for an answer; true while one waits.</summary>
        static bool Asking()
        {
            if (!questions.TryPeek(out var q))
                return false;
            if (!q.Shown)
                Say(q.Text);
            q.Shown = true;
            return true;
        }

        /// <summary>
        /// Reads and runs input lines until input ends: a line answers the question on show, else it
        /// is a command. After each line the app runs until idle, then the screen is printed.
        /// </summary>
        public static void Loop(bool echo)
        {
            var loop = MainLoop.Main;
            Sync();
            loop.Pump(Asking);
            if (!Asking())
                Print();
            for (string line; (line = loop.NextLine()) != null;)
            {
                if (echo)
                    Say("> " + line);
                try
                {
                    if (questions.TryPeek(out var q))
                    {
                        if (q.Answer(line))
                            questions.TryDequeue(out _);
                        else
                            Say(q.Text);
                    }
                    else if (!Run(line.Trim()))
                        break;
                }
                catch (Exception e)
                {
                    Crash(e);
                }
                Sync();
                loop.Pump(Asking);
                if (!Asking())
                    Print();
            }
        }

        // ---- pages on show -------------------------------------------------------------------

        /// <summary>
        /// Follows the app's page changes as the renderers do: the pages on show (the top modal page
        /// or the main page; within it a flyout page's flyout and detail, a navigation or tabbed
        /// page's current page) are platform-enabled, get Appearing and are laid out on the screen;
        /// pages that leave get Disappearing.
        /// </summary>
        public static void Sync()
        {
            for (int round = 0; round < 10; round++)
            {
                var now = new List<Page>();
                var app = Application.Current;
                if (app?.MainPage != null)
                {
                    var modals = app.NavigationProxy.ModalStack;
                    AddShown(modals.Count > 0 ? modals[modals.Count - 1] : app.MainPage, now);
                }
                var gone = shown.Where(p => !now.Contains(p)).Reverse().ToList();
                var come = now.Where(p => !shown.Contains(p)).ToList();
                shown = now;
                foreach (var page in gone)
                    page.SendDisappearing();
                foreach (var page in come)
                {
                    Enable(page);
                    page.SendAppearing();
                }
                LayOut();
                if (gone.Count == 0 && come.Count == 0)
                    return;
            }
        }

        static void AddShown(Page page, List<Page> list)
        {
            if (page == null)
                return;
            list.Add(page);
            if (page is FlyoutPage flyout)
            {
                AddShown(flyout.Flyout, list);
                AddShown(flyout.Detail, list);
            }
            else if (page is IPageContainer<Page> container)
                AddShown(container.CurrentPage, list);
        }

        static void LayOut()
        {
            if (shown.Count == 0)
                return;
            var screen = new Rectangle(0, 0, Width, Height);
            var belowBar = new Rectangle(0, BarHeight, Width, Height - BarHeight);
            foreach (var page in Enumerable.Reverse(shown))
                if (page is FlyoutPage flyout && flyout.Flyout != null && flyout.Detail != null)
                {
                    var menu = new Rectangle(0, 0, FlyoutWidth, Height);
                    if (flyout.Flyout.Bounds != menu)
                        flyout.FlyoutBounds = menu;
                    if (flyout.Detail.Bounds != screen)
                        flyout.DetailBounds = screen;
                }
                else if (page is NavigationPage navigation && navigation.CurrentPage != null)
                {
                    var area = NavigationPage.GetHasNavigationBar(navigation.CurrentPage) ? belowBar : screen;
                    if (((IPageController)page).ContainerArea != area)
                        ((IPageController)page).ContainerArea = area;
                }
            if (shown[0].Bounds != screen)
                shown[0].Layout(screen);
            foreach (var page in shown)
                if (page is IPageContainer<Page> container && container.CurrentPage != null
                    && container.CurrentPage.Bounds != (page is NavigationPage && NavigationPage.GetHasNavigationBar(container.CurrentPage) ? belowBar : screen))
                    page.ForceLayout();
        }

        /// <summary>What a renderer does for each element: marks it platform-enabled and takes its focus requests.</summary>
        static void Enable(Element element)
        {
            if (element is VisualElement view && !enabled.TryGetValue(view, out _))
            {
                enabled.Add(view, null);
                view.FocusChangeRequested += (_, args) =>
                {
                    if (args.Focus && focused != null && focused != view)
                        SetFocus(focused, false);
                    SetFocus(view, args.Focus);
                    // Every focus request succeeds here, for any element, including ones such as a
                    // Label whose Android view is not focusable and would refuse the request.
                    args.Result = true;
                };
                if (view is NavigationPage navigation)
                {
                    ((IPageController)view).ContainerArea = new Rectangle(0, BarHeight, Width, Height - BarHeight);
                    // Android's renderer takes a pop request while the page is still a child of the
                    // navigation page: the page disappears then, its Parent still set, and not again.
                    ((INavigationPageController)navigation).PopRequested += (_, args) => { shown.Remove(args.Page); args.Page.SendDisappearing(); };
                }
                view.IsPlatformEnabled = true;
                // A list's renderer realizes its rows: their views take focus like any other.
                if (view is ListView list)
                {
                    // All rows of a list are enabled at once and again after each change, whereas
                    // Android's list only builds views for the rows on screen, so rows a phone has
                    // not realized yet already take focus here.
                    void Rows() { foreach (var cell in list.TemplatedItems) if (cell is ViewCell v && v.View != null) Enable(v.View); }
                    ((INotifyCollectionChanged)list.TemplatedItems).CollectionChanged += (_, __) => MainLoop.Main.Post(___ => Rows(), null);
                    Rows();
                }
            }
            foreach (var child in element.LogicalChildren)
                Enable(child);
        }

        static void SetFocus(VisualElement view, bool on)
        {
            focused = on ? view : focused == view ? null : focused;
            view.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, on);
        }

        /// <summary>The page the user sees: the detail's, navigation page's or tab's current page.</summary>
        static Page Current()
        {
            Page page = shown.FirstOrDefault();
            while (true)
            {
                if (page is FlyoutPage flyout)
                    page = flyout.Detail;
                else if (page is IPageContainer<Page> container && container.CurrentPage != null)
                    page = container.CurrentPage;
                else
                    return page;
            }
        }

        // ---- what the screen shows -----------------------------------------------------------

        /// <summary>
        /// Named elements of a page (its x:Name'd fields, generated from its XAML, and the other names
        /// of its name scope) or of a list row (the row's name scope).
        /// </summary>
        static Dictionary<Element, string> Names(Element scope, bool fields)
        {
            var names = new Dictionary<Element, string>();
            for (Type type = scope.GetType(); fields && type.Assembly != typeof(Element).Assembly; type = type.BaseType)
                foreach (var field in type.GetFields(Any | BindingFlags.DeclaredOnly))
                    if (typeof(Element).IsAssignableFrom(field.FieldType) && field.GetValue(scope) is Element e && !(e is Page) && !names.ContainsKey(e))
                        names[e] = field.Name;
            if (NameScope.GetNameScope(scope) is NameScope nameScope && scopeNames?.GetValue(nameScope) is Dictionary<string, object> scoped)
                foreach (var pair in scoped)
                    if (pair.Value is Element e && !names.ContainsKey(e))
                        names[e] = pair.Key;
            return names;
        }

        /// <summary>Elements below root in visual-tree order, with whether each is hidden (itself or
        /// a parent not visible); list rows are not entered.</summary>
        static IEnumerable<(Element element, bool hidden)> Tree(Element root, bool hidden = false)
        {
            foreach (var child in root.LogicalChildren.ToList())
            {
                bool h = hidden || (child is VisualElement v && !v.IsVisible);
                yield return (child, h);
                if (!(child is ListView))
                    foreach (var below in Tree(child, h))
                        yield return below;
            }
        }

        public static void Print()
        {
            var page = Current();
            if (page == null)
            {
                Say("=== (no page) ===");
                return;
            }
            var lines = new List<string> { $"=== {(string.IsNullOrEmpty(page.Title) ? "" : page.Title + " ")}({page.GetType().Name}) ===" };
            if (shown.OfType<FlyoutPage>().FirstOrDefault() is FlyoutPage flyout && Tree(flyout.Flyout).Select(t => t.element).OfType<ListView>().FirstOrDefault() is ListView menu)
                lines.Add("menu: " + string.Join(" | ", Rows(menu).Select(r => string.Join(" ", r.Select(c => c.value.Trim('"'))))));
            var names = Names(page, true);
            foreach (var item in shown.Where(p => !(p.Parent is FlyoutPage f && f.Flyout == p)).SelectMany(p => p.ToolbarItems))
                lines.Add(Line(item, names.TryGetValue(item, out var n) ? n : null, false));
            foreach (var (element, hidden) in Tree(page))
            {
                names.TryGetValue(element, out var name);
                if (name != null || element is Button || element is ListView)
                    lines.Add(Line(element, name, hidden));
                if (element is ListView list && !hidden)
                {
                    int i = 0;
                    foreach (var row in Rows(list))
                        lines.Add($"  {++i}{(list.SelectedItem != null && Equals(list.SelectedItem, list.TemplatedItems[i - 1].BindingContext) ? "*" : "")}: "
                            + string.Join(" | ", row.Select(c => c.name == null ? c.value : c.name + "=" + c.value)));
                }
                if (element is Map map && !hidden)
                    foreach (var pin in map.Pins)
                        lines.Add($"  pin {Quote(pin.Label)} {pin.Position.Latitude.ToString(CultureInfo.InvariantCulture)} {pin.Position.Longitude.ToString(CultureInfo.InvariantCulture)}");
            }
            lines.Add("===");
            Say(string.Join(Environment.NewLine, lines));
        }

        static string Line(Element element, string name, bool hidden)
        {
            var parts = new List<string> { element.GetType().Name };
            if (name != null)
                parts.Add(name);
            if (Value(element) is string value)
                parts.Add(value);
            if (hidden)
                parts.Add("hidden");
            if (element is VisualElement v && !v.IsEnabled || element is MenuItem m && !m.IsEnabled)
                parts.Add("disabled");
            if ((element is InputView || element is Label) && ((VisualElement)element).BackgroundColor != Color.Default)
                parts.Add("bg=" + ((VisualElement)element).BackgroundColor.ToHex());
            return string.Join(" ", parts);
        }

        static string Value(Element element)
        {
            string Number(double d) => d.ToString(CultureInfo.InvariantCulture);
            switch (element)
            {
                case Label l: return Quote(l.Text ?? l.FormattedText?.ToString());
                case Button b: return Quote(b.Text);
                case MenuItem m: return Quote(m.Text);
                case InputView i: return Quote(i.Text);
                case Picker p: return (p.SelectedIndex >= 0 && p.SelectedIndex < p.Items.Count ? Quote(p.Items[p.SelectedIndex]) : "none") + " of [" + string.Join(" | ", p.Items) + "]";
                case DatePicker d: return d.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                case Switch s: return s.IsToggled ? "on" : "off";
                case Slider s: return Number(s.Value);
                case ProgressBar p: return Number(p.Progress);
                case ActivityIndicator a: return a.IsRunning ? "running" : "stopped";
                case ListView l: return l.TemplatedItems.Count + " rows";
                case Map m: return m.Pins.Count + " pins";
                default: return null;
            }
        }

        static string Quote(string text) =>
            "\"" + (text ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\r", "").Replace("\n", "\\n") + "\"";

        /// <summary>
        /// A list's rows as the user sees them: each row's visible texts and values, named by the
        /// row's x:Name, else by the binding path of the shown value (Text="{Binding Length}" -> Length).
        /// </summary>
        static IEnumerable<List<(string name, string value, Element element)>> Rows(ListView list)
        {
            var items = list.TemplatedItems;
            for (int i = 0; i < items.Count; i++)
            {
                var cell = items[i];
                var row = new List<(string, string, Element)>();
                switch (cell)
                {
                    case TextCell t:
                        row.Add((null, Quote(t.Text), t));
                        if (!string.IsNullOrEmpty(t.Detail))
                            row.Add((null, Quote(t.Detail), t));
                        break;
                    case ViewCell v when v.View != null:
                        var names = Names(cell, false);
                        foreach (var (element, hidden) in new[] { ((Element)v.View, !v.View.IsVisible) }.Concat(Tree(v.View, !v.View.IsVisible)))
                            if (!hidden && Value(element) is string value)
                                row.Add((names.TryGetValue(element, out var n) ? n : BoundPath(element), value, element));
                        break;
                }
                yield return row;
            }
        }

        static string BoundPath(Element element)
        {
            BindableProperty property = element switch
            {
                Label _ => Label.TextProperty,
                Button _ => Button.TextProperty,
                InputView _ => InputView.TextProperty,
                Switch _ => Switch.IsToggledProperty,
                _ => null,
            };
            object context = property == null ? null : getContext.Invoke(element, new object[] { property });
            return (context?.GetType().GetField("Binding")?.GetValue(context) as Binding)?.Path;
        }

        // ---- commands ------------------------------------------------------------------------

        public const string Commands = "show | tap NAME | type NAME TEXT | pick NAME ITEM | toggle NAME | date NAME YYYY-MM-DD | "
            + "slide NAME VALUE | item LIST N | menu TITLE | map LAT LON | back | quit   (NAME@N: NAME in row N of a list)";

        static (string head, string tail) Split(string text)
        {
            int space = text.IndexOf(' ');
            return space < 0 ? (text, "") : (text.Substring(0, space), text.Substring(space + 1));
        }

        /// <summary>Runs one command; false for quit.</summary>
        static bool Run(string line)
        {
            var (verb, rest) = Split(line);
            var (name, arg) = Split(rest);
            var page = Current();
            switch (verb)
            {
                case "":
                case "show":
                    return true;
                case "quit":
                    return false;
                case "back":
                    if (shown.Count == 0 || !shown[0].SendBackButtonPressed())
                        Say("back: not handled (on the phone the app would go to the background)");
                    return true;
                case "menu":
                    var flyout = shown.OfType<FlyoutPage>().FirstOrDefault();
                    var menu = flyout == null ? null : Tree(flyout.Flyout).Select(t => t.element).OfType<ListView>().FirstOrDefault();
                    int index = menu == null ? -1 : Rows(menu).ToList().FindIndex(r => r.Any(c => c.value == Quote(rest)));
                    if (index < 0)
                        Say($"no menu entry {rest}");
                    else if (Blocked(menu) is string off)
                        Say("the menu is " + off);
                    else
                    {
                        flyout.IsPresented = true;
                        menu.NotifyRowTapped(index, menu.TemplatedItems[index]);
                    }
                    return true;
                case "map":
                    var map = page == null ? null : Tree(page).Select(t => t.element).OfType<RalreLia.ExtendedMap>().FirstOrDefault();
                    if (map == null)
                        Say("no map on this page");
                    else if (Blocked(map) is string off)
                        Say("the map is " + off);
                    else if (double.TryParse(name, NumberStyles.Float, CultureInfo.InvariantCulture, out double lat)
                        && double.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out double lon))
                        map.OnTap(new Position(lat, lon));
                    else
                        Say("usage: map LAT LON");
                    return true;
                case "tap":
                case "type":
                case "pick":
                case "toggle":
                case "date":
                case "slide":
                case "item":
                    break;
                default:
                    Say("commands: " + Commands);
                    return true;
            }
            string what = verb == "tap" ? rest : name;
            var target = Find(page, what);
            if (target == null)
            {
                Say($"no {what} on this page");
                return true;
            }
            if (Blocked(target) is string blocked)
            {
                Say($"{what} is {blocked}");
                return true;
            }
            switch (verb, target)
            {
                case ("tap", IButtonController button):
                    button.SendPressed();
                    button.SendReleased();
                    button.SendClicked();
                    break;
                case ("tap", MenuItem item):
                    ((IMenuItemController)item).Activate();
                    break;
                case ("tap", _):
                    Tap((VisualElement)target);
                    break;
                case ("type", InputView input):
                    Enable(input);
                    input.Focus();
                    // The whole text arrives in one change, so TextChanged fires once with the
                    // final text, whereas typing on a phone's keyboard changes the text one
                    // keystroke at a time.
                    input.SetValueFromRenderer(InputView.TextProperty, arg);
                    input.Unfocus();
                    break;
                case ("pick", Picker picker):
                    int choice = picker.Items.IndexOf(arg);
                    if (choice < 0)
                        choice = picker.Items.ToList().FindIndex(i => Same(i, arg));
                    if (choice < 0 && int.TryParse(arg, out int number) && number >= 1 && number <= picker.Items.Count)
                        choice = number - 1;
                    if (choice < 0)
                        Say($"{name} has no {arg}");
                    else
                        Change(picker, Picker.SelectedIndexProperty, choice);
                    break;
                case ("toggle", Switch toggle):
                    Change(toggle, Switch.IsToggledProperty, !toggle.IsToggled);
                    break;
                case ("date", DatePicker picker):
                    if (DateTime.TryParseExact(arg, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
                        Change(picker, DatePicker.DateProperty, date);
                    else
                        Say("usage: date NAME YYYY-MM-DD");
                    break;
                case ("slide", Slider slider) when double.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out double value):
                    ((ISliderController)slider).SendDragStarted();
                    // The value jumps straight to the target in one change between drag start and
                    // drag end, whereas a finger's drag on the phone passes through values in
                    // between and raises ValueChanged for each.
                    slider.SetValueFromRenderer(Slider.ValueProperty, value);
                    ((ISliderController)slider).SendDragCompleted();
                    break;
                case ("item", ListView list):
                    if (int.TryParse(arg, out int row) && row >= 1 && row <= list.TemplatedItems.Count)
                        list.NotifyRowTapped(row - 1, list.TemplatedItems[row - 1]);
                    else
                        Say($"{name} has no row {arg}");
                    break;
                default:
                    Say($"can't {verb} {target.GetType().Name} {name}" + (verb == "slide" ? " (usage: slide NAME VALUE)" : ""));
                    break;
            }
            return true;
        }

        /// <summary>"hidden" or "disabled" when the element or a parent is (a disabled parent takes the touches), else null.</summary>
        static string Blocked(Element element)
        {
            // InputTransparent is not looked at here, so a command still reaches a view that on
            // the phone would let touches pass through to what lies beneath it.
            for (; element != null; element = element.Parent)
                if (element is VisualElement v && (!v.IsVisible || !v.IsEnabled))
                    return v.IsVisible ? "disabled" : "hidden";
            return null;
        }

        /// <summary>A picker, switch or date picker set as its dialog or touch would: focus, value, focus lost.</summary>
        static void Change(VisualElement view, BindableProperty property, object value)
        {
            Enable(view);
            view.Focus();
            view.SetValueFromRenderer(property, value);
            view.Unfocus();
        }

        /// <summary>A touch on a view: its own tap gestures; else a text field or picker takes the
        /// focus; else the nearest parent with tap gestures gets the tap.</summary>
        static void Tap(VisualElement target)
        {
            for (Element e = target; e is View view; e = e.Parent)
            {
                var taps = view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
                if (taps.Count > 0)
                {
                    foreach (var tap in taps)
                        sendTapped.Invoke(tap, new object[] { view });
                    return;
                }
                if (view == target && (view is InputView || view is Picker || view is DatePicker))
                {
                    Enable(view);
                    view.Focus();
                    return;
                }
            }
            Say("nothing happens");
        }

        /// <summary>
        /// An element of the page by name: NAME (x:Name), NAME@N (in row N of a list: the row's x:Name
        /// or the binding path of its value), a toolbar item's name or text, or a button's text.
        /// </summary>
        static Element Find(Page page, string name)
        {
            if (page == null || name == "")
                return null;
            var elements = Tree(page).Select(t => t.element).ToList();
            int at = name.LastIndexOf('@');
            if (at > 0 && int.TryParse(name.Substring(at + 1), out int row))
            {
                string inRow = name.Substring(0, at);
                foreach (var list in elements.OfType<ListView>())
                    if (row >= 1 && row <= list.TemplatedItems.Count)
                    {
                        var cell = list.TemplatedItems[row - 1];
                        var names = Names(cell, false);
                        var found = cell is ViewCell v && v.View != null
                            ? new[] { (Element)v.View }.Concat(Tree(v.View).Select(t => t.element))
                                .FirstOrDefault(e => (names.TryGetValue(e, out var n) ? n : BoundPath(e)) == inRow)
                            : null;
                        if (found != null)
                            return found;
                    }
                return null;
            }
            var pageNames = Names(page, true);
            var toolbar = shown.SelectMany(p => p.ToolbarItems).ToList();
            return elements.FirstOrDefault(e => pageNames.TryGetValue(e, out var n) && n == name)
                ?? toolbar.FirstOrDefault(t => pageNames.TryGetValue(t, out var n) && n == name)
                ?? toolbar.FirstOrDefault(t => Same(t.Text, name))
                ?? (Element)elements.OfType<Button>().Where(b => Blocked(b) != "hidden").FirstOrDefault(b => Same(b.Text, name));
        }
    }
}
