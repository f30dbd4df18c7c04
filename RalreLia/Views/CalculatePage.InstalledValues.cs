/*
 * Drives the sag-and-tension page's response to a live dynamometer reading and to values the user
 * logs by hand. A polling loop compares the live tension text with the target tension text,
 * recolours the live entry and picks a buzzer, a long alert or a paced short beep from the shared
 * `audioPlayer`. Focus and button handlers open numeric prompts for logged tension, sag or
 * return-wave time, and the accepted value goes to an `*Updated` method. That method checks the
 * inputs, looks up the selected conductor, picks a span and recomputes through the static sag and
 * tension formulas before writing the display text. Both paths read the same `Settings` tolerances
 * and live-data flags.
 */
using System;
using System.Threading.Tasks;
using System.Linq;
using Xamarin.Forms;
using System.Collections.Generic;
using RalreLia.Models;
using RalreLia.Helpers;
using Plugin.SimpleAudioPlayer;

namespace RalreLia.Views
{
    public partial class CalculatePage : ContentPage
    {
        /// <summary>
        /// Polls until live reading stops, the page changes, the device disconnects or
        /// `reloadPrints` is set. Example with a 1000 lbs target, a percent setting of 0.05 and an
        /// explicit setting of 30: the close band is max(50, 30) = 50 and the outer band is 500. A
        /// live 1060 is over 1050, so the entry turns red and the buzzer plays. A live 1020 differs
        /// by 20, within 50, so the long alert plays. A live 800 differs by 200, so a short beep
        /// follows with a 133 ms pause. A live 400 differs by 600, so the sound stops.
        /// </summary>
        async void CompareTargetLiveTensionsBeep(Entry livetensionentry, Dynamometer dynamometer) 
        {
            try
            {
                // Names the clip last started, so a pass that wants the same sound neither reloads
                // it nor restarts it.
                string lastSound = "";
                // Counts passes in a row with no usable reading. After 10000 of them, which takes
                // at least 10 seconds at 1 ms each, any tone still sounding is stopped.
                int tryCount = 0;
                // On exit through this condition, the code after the loop stops the player.
                while (Settings.ReadingLiveDataSettings && Settings.LastOpenPageSettings.Equals("Sag & Tension") && dynamometer.IsDeviceConnected() && !reloadPrints)
                {
                    // Yields on every pass so this async void loop does not hold the caller.
                    await Task.Delay(1);
                    // Either entry, or its text, may not exist yet. Such a pass counts as unusable
                    // and is skipped.
                    if (TargetTensionResult == null || TargetTensionResult.Text == null || livetensionentry == null || livetensionentry.Text == null)
                    {
                        tryCount++;
                        if (tryCount >= 10000)
                        {
                            tryCount = 0;
                            audioPlayer.Loop = false;
                            audioPlayer.Stop();
                        }
                        continue;
                    }

                    // Both texts are read once here, so the checks, substring and parse below all
                    // work on the same values.
                    String target = TargetTensionResult.Text;
                    String live = livetensionentry.Text;

                    // Colours must be set on the UI thread. A cleared live entry goes back to
                    // white with blue text.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (String.IsNullOrEmpty(livetensionentry.Text))
                        {
                            livetensionentry.BackgroundColor = Color.White;
                            livetensionentry.TextColor = Color.Blue;
                        }
                    });

                    // Each text must carry the "lbs" suffix, because the number is taken from the
                    // part before it. Text without the suffix counts as an unusable pass.
                    if (String.IsNullOrEmpty(target) || target.IndexOf("lbs") == -1 || String.IsNullOrEmpty(live) || live.IndexOf("lbs") == -1)
                    {
                        tryCount++;
                        if (tryCount >= 10000)
                        {
                            tryCount = 0;
                            audioPlayer.Loop = false;
                            audioPlayer.Stop();
                        }
                        continue;
                    }

                    // For example, "1250.5 lbs" becomes "1250.5 ". The trailing space is accepted
                    // by `Double.TryParse` under its default number style.
                    target = target.Substring(0, target.IndexOf("lbs"));
                    live = live.Substring(0, live.IndexOf("lbs"));

                    double targetTension, liveTension, closeThreshold;
                    if (!Double.TryParse(target, out targetTension) || !Double.TryParse(live, out liveTension))
                    {
                        tryCount++;
                        if (tryCount >= 10000)
                        {
                            tryCount = 0;
                            audioPlayer.Loop = false;
                            audioPlayer.Stop();
                        }
                        continue;
                    }

                    // The outer band is half the target. The close band is the larger of the
                    // percent tolerance times the target and the explicit tolerance, the same rule
                    // that `CheckIfTensionInsideTolerance` uses.
                    double maxTolerance = 0.5 * targetTension;
                    closeThreshold = Math.Max(Settings.PercentToleranceSettings * targetTension, Settings.ExplicitToleranceSettings);

                    // The difference is taken without sign, so below-target and above-target
                    // readings share the same bands. The over-tension case is split out further
                    // down.
                    double tensionDifferece = Math.Abs(targetTension - liveTension);

                    // Places the difference between the close band (ratio 0) and the outer band
                    // (ratio 1), clamped to that range. With a difference of 200, a close band of
                    // 50 and an outer band of 500, the ratio is 150 / 450 ≈ 0.333.
                    double dist_ratio = Math.Abs(tensionDifferece - closeThreshold) / Math.Abs(maxTolerance - closeThreshold);
                    if (dist_ratio < 0)
                    {
                        dist_ratio = 0.0;
                    }
                    else if (dist_ratio > 1)
                    {
                        dist_ratio = 1.0;
                    }
                    // Turns the ratio into a pause of 100 to 200 ms. The ratio of 0.333 gives 100
                    // + 33 = 133 ms, so the pause shortens as the reading nears the close band.
                    int pause = 100 + (int)Math.Round(100 * dist_ratio, 0);
                    if (pause < 100)
                    {
                        pause = 100;
                    }

                    // Only tension above target plus the close band is flagged by colour. Every
                    // other reading leaves the entry white with blue text.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (liveTension > targetTension + closeThreshold)
                        {
                            livetensionentry.BackgroundColor = Color.Red;
                            livetensionentry.TextColor = Color.White;
                        }
                        else
                        {
                            livetensionentry.BackgroundColor = Color.White;
                            livetensionentry.TextColor = Color.Blue;
                        }
                    });

                    // Over tension takes priority over the band sounds. Muting suppresses only the
                    // sound; the red colour above still applies.
                    if (liveTension > targetTension + closeThreshold && !this.muted)
                    {
                        tryCount = 0;
                        // Reloading and playing the same file every pass would restart it, so a file
                        // is loaded and started only when the sound changes.
                        if (!lastSound.Equals("overload-buzzer.wav") && audioPlayer.Load("overload-buzzer.wav"))
                            audioPlayer.Play();
                        lastSound = "overload-buzzer.wav";
                        // Holds this pass for one second, then `continue` goes straight to the
                        // next reading without running the band logic below.
                        Task.Delay(1000).Wait();
                        continue;

                    }
                    else if (tensionDifferece <= maxTolerance)
                    {
                        // Within the outer band, the clip started below repeats until a later pass
                        // stops it.
                        audioPlayer.Loop = true;
                    }
                    else
                    {
                        // Beyond the outer band there is no sound at all. Skipping the rest keeps
                        // `lastSound` unchanged.
                        audioPlayer.Loop = false;
                        audioPlayer.Stop();
                        continue;
                    }

                    // Close enough to target: the long alert is started when the sound changes and
                    // then loops, and the pass waits a full second.
                    if (tensionDifferece <= closeThreshold && !this.muted)
                    { 
                        tryCount = 0;
                        if (!lastSound.Equals("long-alert.wav") && audioPlayer.Load("long-alert.wav"))
                            audioPlayer.Play();
                        lastSound = "long-alert.wav";
                        Task.Delay(1000).Wait();

                    } else if (tensionDifferece <= maxTolerance && !this.muted)
                    {
                        audioPlayer.Loop = false;
                        audioPlayer.Stop();
                        tryCount = 0;
                        if (!lastSound.Equals("short-beep.wav") && audioPlayer.Load("short-beep.wav"))
                            audioPlayer.Play();
                        lastSound = "short-beep.wav";
                        Task.Delay(pause).Wait();
                    }
                }
                // Leaves the player silent and not looping once monitoring ends.
                audioPlayer.Loop = false;
                audioPlayer.Stop();
            }
            catch (NullReferenceException ex)
            {
                if(NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, AppVersion, "CalculatePage CompareTargetLiveTensionsBeepNull", 4692);
                }
                // After a null-reference failure, monitoring is restarted with the same entry and
                // device. A fresh call begins with `lastSound` and `tryCount` reset.
                CompareTargetLiveTensionsBeep(livetensionentry, dynamometer);
            }
            catch (Exception ex)
            {
                // Any other exception is only reported when the device is online, and monitoring
                // is not restarted.
                if(NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, AppVersion, "CalculatePage CompareTargetLiveTensionsBeep", 4704);
                }
            }
        }

        /// <summary>
        /// Focus is dropped at once so no keyboard opens. The value is entered through the prompt
        /// instead.
        /// </summary>
        async void TargetTensionResult_Focused(object sender, FocusEventArgs e)
        {
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    TargetTensionResult.Unfocus();
                });
                await InputInstalledTension();
            }
            catch (Exception ex)
            {
                if(NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, AppVersion, "CalculatePage TargetTensionResult_Focused", 4728);
                }
            }
        }

        /// <summary>
        /// Prompts for a logged tension in lbs, but only when a target tension is shown and live
        /// data is not being read. Cancel ends the prompt with nothing changed. Entries that are
        /// empty, not numeric or negative bring the prompt back, prefilled with the rejected text.
        /// </summary>
        async Task InputInstalledTension()
        {
            if (String.IsNullOrEmpty(TargetTensionResult.Text) || Settings.ReadingLiveDataSettings) 
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    TargetTensionResult.Unfocus();
                });
                return;
            }
            double installedTension = -1;

            var result = await Acr.UserDialogs.UserDialogs.Instance.PromptAsync(
                "(lbs)",
            "Logged Tension",
                "OK",
                "Cancel",
                null,
                Acr.UserDialogs.InputType.DecimalNumber,
               new System.Threading.CancellationTokenSource().Token
            );
            // `result.Ok` is checked inside the loop first, so Cancel returns before any retry
            // prompt is shown.
            while (!result.Ok || String.IsNullOrEmpty(result.Value) || !Double.TryParse(result.Value, out installedTension) || installedTension < 0)
            {
                if (!result.Ok)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        TargetTensionResult.Unfocus();
                    });
                    return;
                }
                result = await Acr.UserDialogs.UserDialogs.Instance.PromptAsync(
                    "(lbs)",
                "Logged Tension",
                    "OK",
                    "Cancel",
                    result.Value,
                    Acr.UserDialogs.InputType.Number,
                   new System.Threading.CancellationTokenSource().Token
                );
            }
            // Reparsing cannot fail here, because the loop only exits once `TryParse` has
            // succeeded on this same text.
            installedTension = Double.Parse(result.Value);
            // Values above 100000 lbs are clamped to 100000 before the recalculation.
            if (installedTension > 100000)
            {
                installedTension = 100000;
            }

            InstalledTensionUpdated(installedTension);

        }

        /// <summary>
        /// Goes through the same prompt path as tapping the target tension field.
        /// </summary>
        async void EditTensionButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                await InputInstalledTension();
            }
            catch (Exception ex)
            {
                if(NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, AppVersion, "CalculatePage EditTensionButton_Clicked", 4791);
                }
            }
        }

        /// <summary>
        /// Focus is dropped at once, and the sag is entered through the prompt.
        /// </summary>
        async void TargetSagResult_Focused(object sender, FocusEventArgs e)
        {
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    TargetSagResult.Unfocus();
                });
                await InputInstalledSag();
            }
            catch (Exception ex)
            {
                if(NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, AppVersion, "CalculatePage TargetSagResult_Focused", 4815);
                }
            }
        }

        /// <summary>
        /// Prompts for a logged sag, in feet when `AutoConversionInchesSettings` is 0 and in inches
        /// otherwise. The same cancel and retry rules as the tension prompt apply. The value is
        /// always passed on in feet.
        /// </summary>
        async Task InputInstalledSag()
        {
            if (String.IsNullOrEmpty(TargetSagResult.Text) || Settings.ReadingLiveDataSettings)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    TargetSagResult.Unfocus();
                });
                return;
            }
            String units = "(in)";
            if (Settings.AutoConversionInchesSettings == 0)
            {
                units = "(ft)";
            }
            double installedSag = -1;

            var result = await Acr.UserDialogs.UserDialogs.Instance.PromptAsync(
                units,
            "Logged Sag",
                "OK",
                "Cancel",
                null,
                Acr.UserDialogs.InputType.DecimalNumber,
               new System.Threading.CancellationTokenSource().Token
            );
            while (!result.Ok || String.IsNullOrEmpty(result.Value) || !Double.TryParse(result.Value, out installedSag) || installedSag < 0)
            {
                if (!result.Ok)
                {
                    TargetSagResult.Unfocus();
                    return;
                }
                result = await Acr.UserDialogs.UserDialogs.Instance.PromptAsync(
                    units,
                "Logged Sag",
                    "OK",
                    "Cancel",
                    result.Value,
                    Acr.UserDialogs.InputType.Number,
                   new System.Threading.CancellationTokenSource().Token
                );
            }

            // Whole numbers are shown without decimals and anything else with two. For example, 12
            // is shown as "12" and 12.5 as "12.50".
            bool showDecimals = true;
            if ((Double.Parse(result.Value) % 1) == 0)
            {
                showDecimals = false;
            }

            // Feet are capped at 6000. Inches are first converted to feet by
            // `FromFeetToInchesFactor`, and that converted value is then capped at 500 feet.
            if (units.Contains("ft"))
            {
                installedSag = Double.Parse(result.Value);
                if (installedSag > 6000)
                {
                    installedSag = 6000;
                }
            }
            else
            {
                installedSag = Double.Parse(result.Value) / FromFeetToInchesFactor;
                if (installedSag > 500)
                {
                    installedSag = 500;
                }
            }

            // The decimal choice comes from the number as typed, before any unit conversion.
            InstalledSagUpdated(installedSag, showDecimals);

        }

        async void EditSagButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                await InputInstalledSag();
            }
            catch (Exception ex)
            {
                if(NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, AppVersion, "CalculatePage EditSagButton_Clicked", 4892);
                }
            }
        }

        /// <summary>
        /// Focus is dropped at once, and the return-wave time is entered through the prompt.
        /// </summary>
        async void ReturnWavesResult_Focused(object sender, FocusEventArgs e)
        {
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ReturnWavesResult.Unfocus();
                });
                await InputInstalledReturnWaveTime();
            }
            catch (Exception ex)
            {
                if(NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, AppVersion, "CalculatePage TargetSagResult_Focused", 4916);
                }
            }
        }

        /// <summary>
        /// Prompts for a logged return-wave time in seconds, with the same cancel and retry rules.
        /// Accepted values are capped at 2500 s.
        /// </summary>
        async Task InputInstalledReturnWaveTime()
        {
            if (String.IsNullOrEmpty(ReturnWavesResult.Text) || Settings.ReadingLiveDataSettings)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ReturnWavesResult.Unfocus();
                });
                return;
            }
            double installedReturnWaveTime = -1;

            var result = await Acr.UserDialogs.UserDialogs.Instance.PromptAsync(
                "(s)",
            "Logged Return Wave Time",
                "OK",
                "Cancel",
                null,
                Acr.UserDialogs.InputType.DecimalNumber,
               new System.Threading.CancellationTokenSource().Token
            );
            while (!result.Ok || String.IsNullOrEmpty(result.Value) || !Double.TryParse(result.Value, out installedReturnWaveTime) || installedReturnWaveTime < 0)
            {
                if (!result.Ok)
                {
                    ReturnWavesResult.Unfocus();
                    return;
                }
                result = await Acr.UserDialogs.UserDialogs.Instance.PromptAsync(
                    "(s)",
                "Logged Return Wave Time",
                    "OK",
                    "Cancel",
                    result.Value,
                    Acr.UserDialogs.InputType.Number,
                   new System.Threading.CancellationTokenSource().Token
                );
            }
            installedReturnWaveTime = Double.Parse(result.Value);
            if (installedReturnWaveTime > 2500)
            {
                installedReturnWaveTime = 2500;
            }

            InstalledReturnWaveTimeUpdated(installedReturnWaveTime);

        }

        async void EditReturnWaveTimeButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                await InputInstalledReturnWaveTime();
            }
            catch (Exception ex)
            {
                if(NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, AppVersion, "CalculatePage EditReturnWaveTimeButton_Clicked", 4976);
                }
            }
        }

        /// <summary>
        /// Focus is dropped at once, and the combined logged-value prompt opens instead.
        /// </summary>
        async void InstalledValueEntry_Focused(object sender, FocusEventArgs e)
        {
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    InstalledValueEntry.Unfocus();
                });
                await InputInstalledValue();
            }
            catch (Exception ex)
            {
                if(NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, AppVersion, "CalculatePage InstalledValueResult_Focused", 5000);
                }
            }
        }

        /// <summary>
        /// A single entry shows whichever logged value was set last. The current text decides what
        /// is asked for: text containing "lbs" means tension, text containing " s" means
        /// return-wave time, and any other text means sag in the configured unit. The accepted
        /// number then goes to the matching `*Updated` method.
        /// </summary>
        async Task InputInstalledValue()
        {
            if (String.IsNullOrEmpty(InstalledValueEntry.Text) || Settings.ReadingLiveDataSettings)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    InstalledValueEntry.Unfocus();
                });
                return;
            }
            double installedValue = -1;
            String units = "in";
            if (Settings.AutoConversionInchesSettings == 0)
            {
                units = "ft";
            }
            String labelText = "Logged Sag";
            // "lbs" is checked first. The leading space in " s" matches a value such as "4.2 s"
            // while a bare unit letter inside other text does not match.
            if (InstalledValueEntry.Text.Contains("lbs"))
            {
                units = "lbs";
                labelText = "Logged Tension";
            }
            else if (InstalledValueEntry.Text.Contains(" s"))
            {
                units = "s";
                labelText = "Logged Return Wave Time";
            }

            var result = await Acr.UserDialogs.UserDialogs.Instance.PromptAsync(
                "(" + units + ")",
                labelText,
                "OK",
                "Cancel",
                null,
                Acr.UserDialogs.InputType.DecimalNumber,
               new System.Threading.CancellationTokenSource().Token
            );
            while (!result.Ok || String.IsNullOrEmpty(result.Value) || !Double.TryParse(result.Value, out installedValue) || installedValue < 0)
            {
                if (!result.Ok)
                {
                    InstalledValueEntry.Unfocus();
                    return;
                }
                result = await Acr.UserDialogs.UserDialogs.Instance.PromptAsync(
                    "(" + units + ")",
                    labelText,
                    "OK",
                    "Cancel",
                    result.Value,
                    Acr.UserDialogs.InputType.Number,
                   new System.Threading.CancellationTokenSource().Token
                );
            }
            installedValue = Double.Parse(result.Value);
            // Dispatches on the prompt label chosen above. Sag typed in inches is converted to
            // feet before it is passed on, as in `InputInstalledSag`.
            if (labelText.Contains("Sag"))
            {
                bool showDecimals = true;
                if ((Double.Parse(result.Value) % 1) == 0)
                {
                    showDecimals = false;
                }
                if (units.Contains("ft"))
                {
                    InstalledSagUpdated(installedValue, showDecimals);
                }
                else
                {
                    InstalledSagUpdated(installedValue / FromFeetToInchesFactor, showDecimals);
                }
            }
            else if (labelText.Contains("Tension"))
            {
                InstalledTensionUpdated(installedValue);
            }
            else if (labelText.Contains("Time"))
            {
                InstalledReturnWaveTimeUpdated(installedValue);
            }
        }

        /// <summary>
        /// Goes through the same combined prompt as tapping the entry.
        /// </summary>
        async void EditValueButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                await InputInstalledValue();
            }
            catch (Exception ex)
            {
                if(NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, AppVersion, "CalculatePage EditValueButton_Clicked", 5082);
                }
            }
        }

        /// <summary>
        /// Does nothing unless `CheckInputs` passes and a conductor matches the picker's
        /// description. It computes the sag from the logged tension, the conductor weight and the
        /// span, and passes that sag to `CalculateReturnWaveTime`. Finally it shows the logged
        /// tension in the combined entry.
        /// </summary>
        void InstalledTensionUpdated(double installedTension)
        {
            if (!CheckInputs())
            {
                return;
            }

            // Single quotes in the description are doubled, so a name containing an apostrophe
            // stays inside the SQL string literal.
            string sqlStatementConductor = " Select * From Conductor" +
                       " Where Description = '" + ConductorPicker.SelectedItem.ToString().Replace("'", "''") + "'";

            IList<Conductor> conductor = databaseConnection.ExecuteSqlStatementOnConductor(sqlStatementConductor);
            // With no matching conductor row there is no weight to use, so nothing is recalculated
            // or shown.
            if (conductor.Count < 1)
            {
                return;
            }

            // The span starts as the ruling span, taken from the picker or from the custom entry
            // when custom spans are on. A target span that parses as a number replaces it.
            double selectedtargetspan = 0;
            if (!Settings.CustomRulingSpansSettings)
                selectedtargetspan = Double.Parse(RulingSpanPicker.SelectedItem.ToString());
            else
                selectedtargetspan = Double.Parse(RulingSpanEntry.Text);
            double result = 0;
            if (Double.TryParse(TargetSpanEntry.Text, out result))
                selectedtargetspan = result;

            double sag = CalculateSagFromTension(installedTension, conductor[0].Weight, selectedtargetspan);
            CalculateReturnWaveTime(sag);

            // The entry is made visible under the "Logged Tension" label before its text is filled
            // in.
            MakeInstalledValueVisible("Logged Tension");

            InstalledValueEntry.Text = DisplayTensionResult(installedTension);


        }

        /// <summary>
        /// Sag needs no recalculation here. After the same `CheckInputs` gate, the value is only
        /// displayed, with 2 or 0 decimals.
        /// </summary>
        void InstalledSagUpdated(double installedSag, bool showDecimals)
        {
            if (!CheckInputs())
            {
                return;
            }

            MakeInstalledValueVisible("Logged Sag");

            if (showDecimals)
            {
                InstalledValueEntry.Text = DisplaySagResult(installedSag, 2);
            }
            else
            {
                InstalledValueEntry.Text = DisplaySagResult(installedSag, 0);
            }

        }

        /// <summary>
        /// Uses the same conductor lookup and span choice as `InstalledTensionUpdated`. It turns
        /// the logged time into a sag, then calls `CalculateTension` with that sag, the conductor
        /// weight and the span.
        /// </summary>
        void InstalledReturnWaveTimeUpdated(double installedReturnWaveTime)
        {
            if (!CheckInputs())
            {
                return;
            }

            string sqlStatementConductor = " Select * From Conductor" +
                           " Where Description = '" + ConductorPicker.SelectedItem.ToString().Replace("'", "''") + "'";

            IList<Conductor> conductor = databaseConnection.ExecuteSqlStatementOnConductor(sqlStatementConductor);
            if (conductor.Count < 1)
            {
                return;
            }

            double selectedtargetspan = 0;
            if (!Settings.CustomRulingSpansSettings)
                selectedtargetspan = Double.Parse(RulingSpanPicker.SelectedItem.ToString());
            else
                selectedtargetspan = Double.Parse(RulingSpanEntry.Text);
            double result = 0;
            if (Double.TryParse(TargetSpanEntry.Text, out result))
                selectedtargetspan = result;

            // The order of the nested calls matters: the time becomes a sag first, and the sag is
            // what `CalculateTension` needs.
            CalculateTension(CalculateSagFromReturnWaveTime(installedReturnWaveTime), conductor[0].Weight, selectedtargetspan);

            MakeInstalledValueVisible("Logged Return Wave Time");

            InstalledValueEntry.Text = DisplayReturnWaveTime(installedReturnWaveTime);

        }

        /// <summary>
        /// Computes sag = weight × span² / (8 × tension). For example, a weight of 1.0, a span of
        /// 300 and a tension of 2000 give 90000 / 16000 = 5.625. A tension of 0 gives infinity
        /// under double division rather than an exception.
        /// </summary>
        public static double CalculateSagFromTension(double tension, double conductorWeight, double targetSpan)
        {
            // Tension@Temp = (Weight * (Span^2))/(8 * Sag@Temp)
            return (conductorWeight * Math.Pow(targetSpan, 2)) / (8 * tension);
        }

        /// <summary>
        /// Divides the time by twice `ReturnWavesSettings`, squares the result, multiplies by 48.3
        /// and divides by `FromFeetToInchesFactor`. For example, 6 s with a setting of 3 gives (6 /
        /// 6)² = 1, so the result is 48.3 divided by that factor.
        /// </summary>
        public static double CalculateSagFromReturnWaveTime(double returnWaveTime)
        {
            return 48.3 * Math.Pow((returnWaveTime / (2 * Settings.ReturnWavesSettings)), 2) / FromFeetToInchesFactor;
        }

        /// <summary>
        /// Uses the same relation as `CalculateSagFromTension` solved for tension, so the two
        /// methods are inverses for a fixed weight and span.
        /// </summary>
        public static double CalculateTension(double sag, double conductorWeight, double targetSpan)
        {
            // Sag@Temp = (Weight * (Span^2))/(8 * Tension@Temp)
            return (conductorWeight * Math.Pow(targetSpan, 2)) / (8 * sag);
        }

        /// <summary>
        /// The tolerance is the larger of the percent tolerance times the target and the explicit
        /// tolerance, and both ends of the band are inclusive. With a 1000 target, a 0.05 percent
        /// setting and a 30 explicit setting, the band is 950 to 1050, so 1050 passes and 1051
        /// fails.
        /// </summary>
        public static bool CheckIfTensionInsideTolerance(double targetTension, double installedTension)
        {
            double tolerance = Settings.PercentToleranceSettings * targetTension;
            if (Settings.ExplicitToleranceSettings > tolerance)
            {
                tolerance = Settings.ExplicitToleranceSettings;
            }

            double maxTensionTolerance = targetTension + tolerance;
            double minTensionTolerance = targetTension - tolerance;

            if (installedTension <= maxTensionTolerance && installedTension >= minTensionTolerance)
            {
                return true;
            }
            return false;
        }
    }
}
