/*
 * Converts raw sag, tension, temperature and return-wave values into display strings, parses those
 * strings back into numbers, and shows or hides the page's live-tension and installed-value
 * controls. Sag values are first scaled from the stored database length unit into inches, then
 * formatted by ConvertInchesAutoThreshold as either plain inches or feet and inches, depending on
 * the configured threshold and decimal places. Tension values are scaled to pounds and shown in
 * pounds or newtons according to the local-units setting. Every conversion reads the static
 * Settings on each call, so changing a setting changes the next string produced. The visibility
 * helpers share SaveButton, so whichever of them runs last decides whether saving is offered, and
 * MakeLiveTensionVisible and SpeakerButton_Clicked both keep the muted flag and audioPlayer in
 * step with the saved sound preference.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Essentials;

using RalreLia.Helpers;
using Plugin.BluetoothLE;
using RalreLia.Models;
using Acr.UserDialogs;
using Plugin.SimpleAudioPlayer;
using Plugin.SimpleAudioPlayer.Abstractions;
using Plugin.ExternalMaps;

namespace RalreLia.Views
{
    public partial class CalculatePage : ContentPage
    {
        #region Temperature Conversion

        /// <summary>
        /// Rounds to the nearest whole degree, so 212 gives 100 and 0 gives -17.78, which becomes
        /// -18.
        /// </summary>
        public static int ConvertFahrenheitToCelsius(int temperature)
        {
            double convertedTemperature = (temperature - 32) * 5.0 / 9.0;
            convertedTemperature = Math.Round(convertedTemperature, 0);
            return Convert.ToInt32(convertedTemperature);
        }

        /// <summary>
        /// Multiplies by 1.8 and adds 32, then rounds to a whole degree, so 37 gives 98.6, which
        /// becomes 99, and -40 stays -40.
        /// </summary>
        public static int ConvertCelsiusToFahrenheit(int temperature)
        {
            double convertedTemperature = temperature * 1.8 + 32;
            convertedTemperature = Math.Round(convertedTemperature, 0);
            return Convert.ToInt32(convertedTemperature);
        }

        #endregion

        #region Sag Conversion

        /// <summary>
        /// Takes a sag in the stored database length unit and returns the text to display, or an
        /// empty string when the value is NaN or at or below -1 inch after conversion.
        /// </summary>
        public static string DisplaySagResult(double input)
        {
            if (Double.IsNaN(input))
            {
                return "";
            }

            double convertedInput = input;

            // The first '|'-separated field of DatabaseUnitsSettings names the stored length unit.
            // Any value other than these three leaves the input unchanged, so it is treated as
            // inches.
            if (Settings.DatabaseUnitsSettings.Split('|')[0].Equals("Feet"))
            {
                convertedInput *= FromFeetToInchesFactor;
            }
            else if (Settings.DatabaseUnitsSettings.Split('|')[0].Equals("Centimeters"))
            {
                convertedInput *= FromCentimetersToInchesFactor;
            }
            else if (Settings.DatabaseUnitsSettings.Split('|')[0].Equals("Meters"))
            {
                convertedInput *= FromMetersToInchesFactor;
            }

            // With US local units and a threshold of 0, the sag is shown in feet with a single
            // foot mark, for example "12.50'".
            if (Settings.LocalUnitsSettings.Contains("US"))
            {
                // The comparison uses the rounded value. With a threshold of 120 and 0 places,
                // 119.6 rounds to 120, which is not above 120, so it takes the inches-only path.
                if (Math.Round(convertedInput, Settings.SagTensionDecimalPlacesSettings) > Settings.AutoConversionInchesSettings)
                {
                    if (Settings.AutoConversionInchesSettings == 0)
                    {
                        // The value is rounded to the configured places but always printed with
                        // two decimals, so a whole number of feet still shows as, for example,
                        // 13.00'.
                        return string.Format("{0:0.00}", Math.Round(convertedInput / FromFeetToInchesFactor, Settings.SagTensionDecimalPlacesSettings)) + "'";
                    }
                    else if (convertedInput > -1.0)
                    {
                        return ConvertInchesAutoThreshold(convertedInput);
                    }
                    else
                    {
                        return "";
                    }
                }
                else if (convertedInput > -1.0)
                {
                    return ConvertInchesAutoThreshold(convertedInput);
                }
                else
                {
                    return "";
                }
            }
            else if (convertedInput > -1.0)
            {
                return ConvertInchesAutoThreshold(convertedInput);
            }
            else
            {
                return "";
            }
        }

        //with specific numberOfDecimalPlaces
        public static string DisplaySagResult(double input, int numberOfDecimalPlaces)
        {
            // Same flow as the single-argument version. The given number of places replaces the
            // setting in the threshold check and in the feet rounding, and it is passed on to
            // ConvertInchesAutoThreshold. The feet-only string is still printed with two decimals.
            if (Double.IsNaN(input))
            {
                return "";
            }

            double convertedInput = input;

            if (Settings.DatabaseUnitsSettings.Split('|')[0].Equals("Feet"))
            {
                convertedInput *= FromFeetToInchesFactor;
            }
            else if (Settings.DatabaseUnitsSettings.Split('|')[0].Equals("Centimeters"))
            {
                convertedInput *= FromCentimetersToInchesFactor;
            }
            else if (Settings.DatabaseUnitsSettings.Split('|')[0].Equals("Meters"))
            {
                convertedInput *= FromMetersToInchesFactor;
            }

            if (Settings.LocalUnitsSettings.Contains("US"))
            {
                if (Math.Round(convertedInput, numberOfDecimalPlaces) > Settings.AutoConversionInchesSettings)
                {
                    if (Settings.AutoConversionInchesSettings == 0)
                    {
                        return string.Format("{0:0.00}", Math.Round(convertedInput / FromFeetToInchesFactor, numberOfDecimalPlaces)) + "'";
                    }
                    else if (convertedInput > -1.0)
                    {
                        return ConvertInchesAutoThreshold(convertedInput, numberOfDecimalPlaces);
                    }
                    else
                    {
                        return "";
                    }
                }
                else if (convertedInput > -1.0)
                {
                    return ConvertInchesAutoThreshold(convertedInput, numberOfDecimalPlaces);
                }
                else
                {
                    return "";
                }
            }
            else if (convertedInput > -1.0)
            {
                return ConvertInchesAutoThreshold(convertedInput, numberOfDecimalPlaces);
            }
            else
            {
                return "";
            }
        }

        //bool used to allow returning a 0 value
        public static string DisplaySagResult(double input, bool acceptZero)
        {
            // Same flow as the single-argument version, but acceptZero is passed to
            // ConvertInchesAutoThreshold so that a rounded zero can show as 0 instead of 1. The
            // feet-only branch does not use the flag.
            if (Double.IsNaN(input))
            {
                return "";
            }

            double convertedInput = input;

            if (Settings.DatabaseUnitsSettings.Split('|')[0].Equals("Feet"))
            {
                convertedInput *= FromFeetToInchesFactor;
            }
            else if (Settings.DatabaseUnitsSettings.Split('|')[0].Equals("Centimeters"))
            {
                convertedInput *= FromCentimetersToInchesFactor;
            }
            else if (Settings.DatabaseUnitsSettings.Split('|')[0].Equals("Meters"))
            {
                convertedInput *= FromMetersToInchesFactor;
            }

            if (Settings.LocalUnitsSettings.Contains("US"))
            {
                if (Math.Round(convertedInput, Settings.SagTensionDecimalPlacesSettings) > Settings.AutoConversionInchesSettings)
                {
                    if (Settings.AutoConversionInchesSettings == 0)
                    {
                        return string.Format("{0:0.00}", Math.Round(convertedInput / FromFeetToInchesFactor, Settings.SagTensionDecimalPlacesSettings)) + "'";
                    }
                    else if (convertedInput > -1.0)
                    {
                        return ConvertInchesAutoThreshold(convertedInput, acceptZero);
                    }
                    else
                    {
                        return "";
                    }
                }
                else if (convertedInput > -1.0)
                {
                    return ConvertInchesAutoThreshold(convertedInput, acceptZero);
                }
                else
                {
                    return "";
                }
            }
            else if (convertedInput > -1.0)
            {
                return ConvertInchesAutoThreshold(convertedInput, acceptZero);
            }
            else
            {
                return "";
            }
        }

        #endregion

        #region Tension Conversion
        /// <summary>
        /// Formats a stored tension. Newtons are first converted to pounds, then the value is shown
        /// as pounds with an " lbs" suffix for US units, or converted back to newtons with no
        /// suffix.
        /// </summary>
        public static string DisplayTensionResult(double value)
        {
            if (Double.IsNaN(value))
            {
                return "";
            }

            // The second '|'-separated field names the tension unit, so the setting must contain a
            // '|' or this index throws IndexOutOfRangeException.
            if (Settings.DatabaseUnitsSettings.Split('|')[1].Equals("Newtons"))
            {
                value *= FromNewtonsToPounds;
            }

            // This is an exact match, while the sag methods use Contains, so a local-units value
            // that only contains "US" gets US sag formatting but newton tension output.
            if (Settings.LocalUnitsSettings.Equals("US"))
            {
                if (value > 0)
                {
                    // Math.Round uses round-half-to-even by default, so 1234.6 gives "1235 lbs"
                    // but 1234.5 gives "1234 lbs".
                    double poundsValue = Math.Round(value, 0);
                    return poundsValue.ToString() + " lbs";
                }
                else
                {
                    // A zero or negative tension in US units is shown as the floor value "1 lbs",
                    // not as blank.
                    return "1 lbs";
                }
            }
            else if (value > 0)
            {
                // The pounds value is converted back with FromPoundsToNewtons and rounded. No unit
                // suffix is added, so ConvertTensionStringToPounds parses this text as a bare
                // number.
                double newtonsValue = Math.Round(value * FromPoundsToNewtons, 0);
                return newtonsValue.ToString();
            }
            else
            {
                return "";
            }
        }

        //Automatically converts result given to the string needed for display (does not require passing r_inches or units)
        public static string ConvertInchesAutoThreshold(double inchesInput)
        {
            // Takes a length in inches and formats it with the settings' decimal places and
            // auto-conversion threshold. Inputs above int.MaxValue return an empty string, which
            // keeps the later Convert.ToInt32 of the feet count in range. NaN is not caught here,
            // so callers such as DisplaySagResult filter it out first.
            if (inchesInput > int.MaxValue)
            {
                return "";
            }

            // A setting of 1 gives one decimal and 0 gives whole numbers. Any other setting,
            // including 3 or more, falls back to two decimals in the printed text, even though the
            // rounding uses the full setting.
            string decimalPlaces = "{0:0.00}";
            if (Settings.SagTensionDecimalPlacesSettings == 1)
            {
                decimalPlaces = "{0:0.0}";
            }
            else if (Settings.SagTensionDecimalPlacesSettings == 0)
            {
                decimalPlaces = "{0:0}";
            }

            // Values above the threshold, or any value when the threshold is 0, are split into
            // feet and inches. Otherwise only inches are shown.
            if (Math.Round(inchesInput, Settings.SagTensionDecimalPlacesSettings) > Settings.AutoConversionInchesSettings || Settings.AutoConversionInchesSettings == 0)
            {
                inchesInput = Math.Round(inchesInput, Settings.SagTensionDecimalPlacesSettings);

                // The value is rounded before this floor is applied, so anything that rounds below
                // 1 is shown as 1 inch.
                if (inchesInput < 1)
                    inchesInput = 1;

                int feetResult = Convert.ToInt32(Math.Floor(inchesInput / FromFeetToInchesFactor));

                // This check uses the literal 12 rather than the factor: any rounded value below
                // 12 inches reports zero feet.
                if (inchesInput < 12)
                    feetResult = 0;

                // The remainder after whole feet is rounded again to the configured places before
                // it is printed as the inches part.
                double inchesResult = Math.Round(inchesInput % FromFeetToInchesFactor, Settings.SagTensionDecimalPlacesSettings);

                // Produces text such as "5' - 3''". ConvertStringSagToInches and
                // ConvertSagStringToFeet parse exactly this shape back.
                return String.Format("{0}' - {1}''", feetResult, String.Format(decimalPlaces, inchesResult));
            }
            else
            {
                // Below the threshold the whole value stays in inches, for example "30''", with
                // the same floor of 1.
                double roundedInput = Math.Round(inchesInput, Settings.SagTensionDecimalPlacesSettings);

                if(roundedInput < 1)
                    roundedInput = 1;

                return String.Format("{0}''", String.Format(decimalPlaces, roundedInput));
            }
        }

        //with specific numberOfDecimalPlaces
        public static string ConvertInchesAutoThreshold(double inchesInput, int numberOfDecimalPlaces)
        {
            // Same as the settings-driven version, with the given number of places in place of
            // SagTensionDecimalPlacesSettings. A call with an int second argument binds here, so a
            // whole-number threshold meant for the double overload must be passed as a double.
            if (inchesInput > int.MaxValue)
            {
                return "";
            }

            string decimalPlaces = "{0:0.00}";
            if (numberOfDecimalPlaces == 1)
            {
                decimalPlaces = "{0:0.0}";
            }
            else if (numberOfDecimalPlaces == 0)
            {
                decimalPlaces = "{0:0}";
            }

            if (Math.Round(inchesInput, numberOfDecimalPlaces) > Settings.AutoConversionInchesSettings || Settings.AutoConversionInchesSettings == 0)
            {
                inchesInput = Math.Round(inchesInput, numberOfDecimalPlaces);

                if (inchesInput < 1)
                    inchesInput = 1;

                int feetResult = Convert.ToInt32(Math.Floor(inchesInput / FromFeetToInchesFactor));

                if (inchesInput < 12)
                    feetResult = 0;

                double inchesResult = Math.Round(inchesInput % FromFeetToInchesFactor, numberOfDecimalPlaces);

                return String.Format("{0}' - {1}''", feetResult, String.Format(decimalPlaces, inchesResult));
            }
            else
            {
                double roundedInput = Math.Round(inchesInput, numberOfDecimalPlaces);

                if (roundedInput < 1)
                    roundedInput = 1;

                return String.Format("{0}''", String.Format(decimalPlaces, roundedInput));
            }
        }

        //bool used to allow returning a 0 value
        public static string ConvertInchesAutoThreshold(double inchesInput, bool acceptZero)
        {
            // With acceptZero true, values that round below 1 keep their value instead of being
            // raised to 1, so 0.3 at 0 places prints as "0''" and, above the threshold, "0' -
            // 0''".
            if (inchesInput > int.MaxValue)
            {
                return "";
            }

            string decimalPlaces = "{0:0.00}";
            if (Settings.SagTensionDecimalPlacesSettings == 1)
            {
                decimalPlaces = "{0:0.0}";
            }
            else if (Settings.SagTensionDecimalPlacesSettings == 0)
            {
                decimalPlaces = "{0:0}";
            }

            if (Math.Round(inchesInput, Settings.SagTensionDecimalPlacesSettings) > Settings.AutoConversionInchesSettings || Settings.AutoConversionInchesSettings == 0)
            {
                inchesInput = Math.Round(inchesInput, Settings.SagTensionDecimalPlacesSettings);

                if (inchesInput < 1 && !acceptZero)
                    inchesInput = 1;

                int feetResult = Convert.ToInt32(Math.Floor(inchesInput / FromFeetToInchesFactor));

                if (inchesInput < 12)
                    feetResult = 0;

                double inchesResult = Math.Round(inchesInput % FromFeetToInchesFactor, Settings.SagTensionDecimalPlacesSettings);

                return String.Format("{0}' - {1}''", feetResult, String.Format(decimalPlaces, inchesResult));
            }
            else
            {
                double roundedInput = Math.Round(inchesInput, Settings.SagTensionDecimalPlacesSettings);

                if (roundedInput < 1 && !acceptZero)
                    roundedInput = 1;

                return String.Format("{0}''", String.Format(decimalPlaces, roundedInput));
            }
        }

        //Uses custom automatic rounding threshold
        public static string ConvertInchesAutoThreshold(double inchesInput, double autoConversionThreshold)
        {
            // The caller's threshold replaces AutoConversionInchesSettings in both the comparison
            // and the zero test. With a threshold of 24, an input of 30 takes the feet-and-inches
            // path, while 20 prints as "20''".
            if (inchesInput > int.MaxValue)
            {
                return "";
            }

            string decimalPlaces = "{0:0.00}";
            if (Settings.SagTensionDecimalPlacesSettings == 1)
            {
                decimalPlaces = "{0:0.0}";
            }
            else if (Settings.SagTensionDecimalPlacesSettings == 0)
            {
                decimalPlaces = "{0:0}";
            }

            if (Math.Round(inchesInput, Settings.SagTensionDecimalPlacesSettings) > autoConversionThreshold || autoConversionThreshold == 0)
            {
                inchesInput = Math.Round(inchesInput, Settings.SagTensionDecimalPlacesSettings);

                if (inchesInput < 1)
                    inchesInput = 1;

                int feetResult = Convert.ToInt32(Math.Floor(inchesInput / FromFeetToInchesFactor));

                if (inchesInput < 12)
                    feetResult = 0;

                double inchesResult = Math.Round(inchesInput % FromFeetToInchesFactor, Settings.SagTensionDecimalPlacesSettings);

                return String.Format("{0}' - {1}''", feetResult, String.Format(decimalPlaces, inchesResult));
            }
            else
            {
                double roundedInput = Math.Round(inchesInput, Settings.SagTensionDecimalPlacesSettings);

                if (roundedInput < 1)
                    roundedInput = 1;

                return String.Format("{0}''", String.Format(decimalPlaces, roundedInput));
            }
        }

        //helper function for real time sag entry
        public static double ConvertStringSagToInches(string feetAndInches)
        {
            // Reads the number of apostrophes. "5' - 3''" splits into four parts, "30''" into
            // three (inches) and "2.5'" into two (feet). Checking the largest count first keeps
            // the double inch mark from being read as a foot mark.
            if (feetAndInches.Split('\'').Length > 3)
            {
                if (feetAndInches.Split('-').Length > 1)
                {
                    string[] splitResultArray = feetAndInches.Split('-');
                    // The feet part must be a whole number and each part must be numeric, or
                    // Convert throws FormatException instead of returning NaN. A leading '-' adds
                    // an empty first part and throws as well.
                    int resultFeet = Convert.ToInt32(splitResultArray[0].Split('\'')[0]);
                    double resultInches = Convert.ToDouble(splitResultArray[1].Split('\'')[0]);

                    // Feet are multiplied by the literal 12 here, so "5' - 3''" gives 63.
                    return resultFeet * 12 + resultInches;
                }
                else
                {
                    // Four or more apostrophes with no '-' separator, such as "5' 3''", cannot be
                    // split into feet and inches and give NaN.
                    return Double.NaN;
                }
            }
            else if (feetAndInches.Split('\'').Length > 2)
            {
                // A single double-apostrophe mark means the number is already in inches.
                return Convert.ToDouble(feetAndInches.Split('\'')[0]);
            }
            else if (feetAndInches.Split('\'').Length > 1)
            {
                // A single apostrophe means feet, which are scaled to inches by
                // FromFeetToInchesFactor.
                return Convert.ToDouble(feetAndInches.Split('\'')[0]) * FromFeetToInchesFactor;
            }
            // Text with no apostrophe, such as a bare "30", is not treated as a sag and gives NaN.
            return Double.NaN;
        }

        /// <summary>
        /// Uses the same shape rules as ConvertStringSagToInches but returns feet: inches are
        /// divided by FromFeetToInchesFactor, and a lone foot value is returned as is.
        /// </summary>
        public static double ConvertSagStringToFeet(string feetAndInches)
        {
            if (feetAndInches.Split('\'').Length > 3)
            {
                if (feetAndInches.Split('-').Length > 1)
                {
                    string[] splitResultArray = feetAndInches.Split('-');
                    int resultFeet = Convert.ToInt32(splitResultArray[0].Split('\'')[0]);
                    double resultInches = Convert.ToDouble(splitResultArray[1].Split('\'')[0]);

                    return resultFeet + (resultInches / FromFeetToInchesFactor);
                }
                else
                {
                    return Double.NaN;
                }
            }
            else if (feetAndInches.Split('\'').Length > 2)
            {
                return Convert.ToDouble(feetAndInches.Split('\'')[0]) / FromFeetToInchesFactor;
            }
            else if (feetAndInches.Split('\'').Length > 1)
            {
                return Convert.ToDouble(feetAndInches.Split('\'')[0]);
            }
            return Double.NaN;
        }
        /// <summary>
        /// Removes a trailing " lbs" when present and parses the rest with the current culture,
        /// returning NaN on failure. No unit conversion is applied, so the suffix-free newton text
        /// from DisplayTensionResult comes back in newtons.
        /// </summary>
        public double ConvertTensionStringToPounds(string tensionString)
        {
            double decimalValue;

            if (tensionString.IndexOf(" lbs") > -1)
            {
                if (double.TryParse(tensionString.Substring(0, tensionString.IndexOf(" lbs")), out decimalValue))
                {
                    return decimalValue;
                }
                else
                {
                    return Double.NaN;
                }
            }
            else
            {
                if (double.TryParse(tensionString, out decimalValue))
                {
                    return decimalValue;
                }
                else
                {
                    return Double.NaN;
                }
            }
        }


        //Included for updated Return Wave functionality
        public double ConvertReturnWaveTimeStringToTime(string returnWaveString)
        {
            // Mirrors ConvertTensionStringToPounds for the " s" suffix written by
            // DisplayReturnWaveTime, so "1.23 s" parses to 1.23. Text that does not parse gives
            // NaN.
            double decimalValue;

            if (returnWaveString.IndexOf(" s") > -1)
            {
                if (double.TryParse(returnWaveString.Substring(0, returnWaveString.IndexOf(" s")), out decimalValue))
                {
                    return decimalValue;
                }
                else
                {
                    return Double.NaN;
                }
            }
            else
            {
                if (double.TryParse(returnWaveString, out decimalValue))
                {
                    return decimalValue;
                }
                else
                {
                    return Double.NaN;
                }
            }
        }

        //rounds to two decimals but returns a string
        public static string DisplayReturnWaveTime(double time)
        {
            // NaN shows as blank. Otherwise the time is rounded to two decimals and given an " s"
            // suffix, so 1.234 becomes "1.23 s".
            if (Double.IsNaN(time))
            {
                return "";
            }

            return String.Format("{0:0.00}", Math.Round(time, 2)) + " s";
        }

        #endregion

        #region Trend Calculations
        //time equation: t = sqrt(d * 12 [inches] / 48.3[in/s2]) * 2 [waves there and back]
        public double CalculateReturnWaveTime(double targetSag)
        {            
            // The result scales linearly with ReturnWavesSettings, so a setting of 0 gives 0. A
            // negative sag makes Math.Sqrt return NaN, which DisplayReturnWaveTime shows as blank.
            return Math.Sqrt((targetSag * FromFeetToInchesFactor) / 48.3) * 2 * (Settings.ReturnWavesSettings);
        }
        #endregion        

        //gets the number with added subscript to the end (st, nd, rd, th)
        public static string DisplayNumberWithSubscript(int number)
        {
            // Only the last two digits decide the suffix, so 111 gives "111th", 22 gives "22nd"
            // and 103 gives "103rd". For negative numbers the remainder keeps its sign, so -1
            // gives "-1st".
            int lastTwo = number % 100;
            string numberString = lastTwo.ToString();
            string lastDigit = numberString.Substring(numberString.Length - 1);

            if (lastDigit.Equals("1") && lastTwo != 11) //1 but not 11
            {
                return string.Format("{0}st", number);
            }
            else if (lastDigit.Equals("2") && lastTwo != 12) //2 but not 12
            {
                return string.Format("{0}nd", number);
            }
            else if (lastDigit.Equals("3") && lastTwo != 13) //3 but not 13
            {
                return string.Format("{0}rd", number);
            }
            else
            {
                return string.Format("{0}th", number);
            }
        }

        #region Reset Settings
        /// <summary>
        /// Writes fixed defaults into the static Settings. It does not touch the unit, sound,
        /// return-wave or email settings, so the conversions above keep using the current units
        /// after a reset.
        /// </summary>
        public static void ResetSettingsToDefault()
        {
            Settings.SignedInSettings = false;
            Settings.CompanyNameSettings = "";
            Settings.ConductorHashByteSettings = "";

            Settings.SagTensionHashByteSettings = "";

            Settings.ZoneIndexSettings = 0;
            Settings.SagConditionSettings = 0;
            Settings.LastConductorSettings = "";
            Settings.LastRulingSpanSettings = "";
            Settings.LastTargetSpanSettings = "";
            Settings.LastTemperatureSettings = "";
            Settings.LastWorkPointSettings = "";
            // With these two defaults, sag is printed as whole inches up to 120 and as feet and
            // inches above that.
            Settings.AutoConversionInchesSettings = 120;
            Settings.SagTensionDecimalPlacesSettings = 0;
            Settings.CustomRulingSpansSettings = false;
            Settings.ChangePasswordSettings = false;

            Settings.ExplicitToleranceSettings = 10;
            Settings.PercentToleranceSettings = 0.1;

            Settings.LastUsedDateFromSettings = "01/01/2000";
            Settings.LastUsedDateToSettings = "01/01/2000";
            Settings.UsedDateRangeSettings = true;

            Settings.LastUsedLatitudeSettings = 0;
            Settings.LastUsedLongitudeSettings = 0;
            Settings.LastUsedRadiusSettings = 10;
            Settings.UsedLocationSettings = true;

            Settings.LastUsedUserEmailSettings = "";
            Settings.UsedUserEmailSettings = false;

            Settings.UsedToleranceLimitSettings = false;

            Settings.StandardsCodeSettings = 0;
            Settings.StandardsCheckedSettings = false;
        }
        #endregion

        /// <summary>
        /// Shows one label and entry pair per connected BLE device, up to four, on the main thread,
        /// and positions them in the grid. Because the method is async void, exceptions after the
        /// await cannot be observed by the caller.
        /// </summary>
        private async void MakeLiveTensionVisible()
        {
            var connDevs = _bleAdapter.GetConnectedDevices();

            int conDevsCount = await DevicesPage.CountEnumerator(connDevs);


            // With no connected device, all live-tension controls and the save button are hidden
            // and nothing else changes.
            if (conDevsCount < 1)
            {
                this.MakeLiveTensionInvisible();
                return;
            }
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                // Each threshold reveals one more pair, so five or more devices still show only
                // four pairs.
                if(conDevsCount > 0)
                {
                    Device1LiveTensionLabel.IsVisible = true;
                    Device1LiveTensionEntry.IsVisible = true;
                }
                if(conDevsCount > 1)
                {
                    Device2LiveTensionLabel.IsVisible = true;
                    Device2LiveTensionEntry.IsVisible = true;
                }
                if(conDevsCount > 2)
                {
                    Device3LiveTensionLabel.IsVisible = true;
                    Device3LiveTensionEntry.IsVisible = true;
                }
                if(conDevsCount > 3)
                {
                    Device4LiveTensionLabel.IsVisible = true;
                    Device4LiveTensionEntry.IsVisible = true;
                }

                // Re-syncs the speaker icon and the muted flag with the saved preference, and
                // stops any looping audio when muted, matching what SpeakerButton_Clicked writes.
                if (Settings.SoundPreferenceSettings)
                {
                    SpeakerButton.Image = "sound_speaker.png";
                    muted = false;
                }
                else
                {
                    SpeakerButton.Image = "mute_speaker.png";
                    muted = true;
                    audioPlayer.Loop = false;
                    audioPlayer.Stop();
                }
                SpeakerButton.BackgroundColor = Color.Transparent;

                // Saving is offered only once a target tension result has been shown.
                if (Device1LiveTensionEntry.IsVisible && TargetTensionResult.Text != null && !string.IsNullOrEmpty(TargetTensionResult.Text))
                {
                    SaveButton.IsEnabled = true;
                    SaveButton.IsVisible = true;
                }

                // When return waves are enabled, the pairs start one row below the return-wave
                // row. Otherwise the first pair takes over that row. The speaker button always
                // sits on the first device's row.
                if(Settings.ReturnWavesSettings > 0)
                {
                    Device1LiveTensionLabel.SetValue(Grid.RowProperty, (int)ReturnWavesLabel.GetValue(Grid.RowProperty) + 1);
                    Device1LiveTensionEntry.SetValue(Grid.RowProperty, (int)ReturnWavesResult.GetValue(Grid.RowProperty) + 1);
                    Device2LiveTensionLabel.SetValue(Grid.RowProperty, (int)ReturnWavesLabel.GetValue(Grid.RowProperty) + 2);
                    Device2LiveTensionEntry.SetValue(Grid.RowProperty, (int)ReturnWavesResult.GetValue(Grid.RowProperty) + 2);
                    Device3LiveTensionLabel.SetValue(Grid.RowProperty, (int)ReturnWavesLabel.GetValue(Grid.RowProperty) + 3);
                    Device3LiveTensionEntry.SetValue(Grid.RowProperty, (int)ReturnWavesResult.GetValue(Grid.RowProperty) + 3);
                    Device4LiveTensionLabel.SetValue(Grid.RowProperty, (int)ReturnWavesLabel.GetValue(Grid.RowProperty) + 4);
                    Device4LiveTensionEntry.SetValue(Grid.RowProperty, (int)ReturnWavesResult.GetValue(Grid.RowProperty) + 4);
                    SpeakerButton.SetValue(Grid.RowProperty, (int)ReturnWavesResult.GetValue(Grid.RowProperty) + 1);
                }
                else
                {
                    Device1LiveTensionLabel.SetValue(Grid.RowProperty, (int)ReturnWavesLabel.GetValue(Grid.RowProperty));
                    Device1LiveTensionEntry.SetValue(Grid.RowProperty, (int)ReturnWavesResult.GetValue(Grid.RowProperty));
                    Device2LiveTensionLabel.SetValue(Grid.RowProperty, (int)ReturnWavesLabel.GetValue(Grid.RowProperty) + 1);
                    Device2LiveTensionEntry.SetValue(Grid.RowProperty, (int)ReturnWavesResult.GetValue(Grid.RowProperty) + 1);
                    Device3LiveTensionLabel.SetValue(Grid.RowProperty, (int)ReturnWavesLabel.GetValue(Grid.RowProperty) + 2);
                    Device3LiveTensionEntry.SetValue(Grid.RowProperty, (int)ReturnWavesResult.GetValue(Grid.RowProperty) + 2);
                    Device4LiveTensionLabel.SetValue(Grid.RowProperty, (int)ReturnWavesLabel.GetValue(Grid.RowProperty) + 3);
                    Device4LiveTensionEntry.SetValue(Grid.RowProperty, (int)ReturnWavesResult.GetValue(Grid.RowProperty) + 3);
                    SpeakerButton.SetValue(Grid.RowProperty, (int)ReturnWavesResult.GetValue(Grid.RowProperty));
                }
            });            
        }

        /// <summary>
        /// Hides all four live-tension pairs and withdraws the shared save button, which also
        /// disables saving an installed value shown by MakeInstalledValueVisible.
        /// </summary>
        private void MakeLiveTensionInvisible()
        {
            Device1LiveTensionLabel.IsVisible = false;
            Device1LiveTensionEntry.IsVisible = false;
            Device2LiveTensionLabel.IsVisible = false;
            Device2LiveTensionEntry.IsVisible = false;
            Device3LiveTensionLabel.IsVisible = false;
            Device3LiveTensionEntry.IsVisible = false;
            Device4LiveTensionLabel.IsVisible = false;
            Device4LiveTensionEntry.IsVisible = false;

            SaveButton.IsEnabled = false;
            SaveButton.IsVisible = false;
        }

        /// <summary>
        /// Shows the installed-value entry with the given caption and offers saving through the
        /// same SaveButton used by the live-tension controls.
        /// </summary>
        private void MakeInstalledValueVisible(string label)
        {
            InstalledValueLabel.IsVisible = true;
            InstalledValueLabel.Text = label;

            SaveButton.IsEnabled = true;
            SaveButton.IsVisible = true;

            InstalledValueEntry.IsVisible = true;
        }

        /// <summary>
        /// Hides the installed-value controls and the shared save button, even if live-tension
        /// entries are still visible.
        /// </summary>
        private void MakeInstalledValueInvisible()
        {
            InstalledValueLabel.IsVisible = false;
            InstalledValueEntry.IsVisible = false;

            SaveButton.IsEnabled = false;
            SaveButton.IsVisible = false;

        }

        /// <summary>
        /// Toggles muting and saves the choice to SoundPreferenceSettings so that
        /// MakeLiveTensionVisible restores it later. Muting also turns off looping and stops
        /// playback.
        /// </summary>
        private void SpeakerButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (muted)
                {
                    SpeakerButton.Image = "sound_speaker.png";
                    muted = false;
                    Settings.SoundPreferenceSettings = true;
                }
                else
                {
                    SpeakerButton.Image = "mute_speaker.png";
                    muted = true;
                    audioPlayer.Loop = false;
                    audioPlayer.Stop();
                    Settings.SoundPreferenceSettings = false;
                }
            }
            catch (Exception ex)
            {
                // Errors are reported only when a connection is available. Otherwise they are
                // dropped and the click has no further effect.
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, AppVersion, "CalculatePage SpeakerButton_Clicked", 4495);
                }
            }
        }
    }
}
