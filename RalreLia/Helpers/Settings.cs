/*
 * Stores app-wide preferences and last-used values as static typed properties over the
 * Plugin.Settings key-value store. Each getter asks the store for the value under its key and
 * returns a fallback from the defaults region when nothing has been saved. Each setter writes
 * straight through with AddOrUpdateValue, and the class keeps no copy of its own. Keys come from
 * nameof, so they are identifier names: usually the property's own, and for a few properties the
 * name of a constant or a default field. The constants region mostly mirrors the defaults, and its
 * text-scale and text-size entries are the fallbacks the text getters read.
 */
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RalreLia.Helpers
{
  /// <summary>
  /// This is the Settings static class that can be used in your Core solution or in any
  /// of your client applications. All settings are laid out the same exact way with getters
  /// and setters. 
  /// </summary>
  public static class Settings
  {
  	/// <summary>
  	/// Resolved from CrossSettings.Current on each access instead of being held in a field, so
  	/// every property reads and writes whatever store the plugin exposes at that moment.
  	/// </summary>
  	private static ISettings AppSettings
  	{
  		get
  		{
  			return CrossSettings.Current;
  		}
  	}

  	#region Setting Constants
    /// <summary>
    /// Compile-time values that largely repeat the defaults further down. TextScaleIndex and the
    /// TextSize entries serve as getter fallbacks. LocalSettingsUnits, ReadingLiveData, Version and
    /// RecordVersion give their identifiers to nameof as storage keys, so renaming one of those
    /// four moves its key and leaves any saved value unreachable.
    /// </summary>
    private const int AutoConversionInches = 120;
    private const bool ChangePassword = false;
    private const string CompanyName = "";
    private const string ConductorHashByte = "";
    private const bool CustomRulingSpans = false;
    /// <summary>
    /// Four pipe-separated fields in one string; it matches the default field read by
    /// DatabaseUnitsSettings.
    /// </summary>
    private const string DatabaseUnits = "Feet|Pounds|Fahrenheit|Standard";
    private const string DateOfCheckIn = "01/01/2000";
    private const string DeviceProperties = "";
    private const double DisplayScreenHeight = 0.0;
    private const double DisplayScreenWidth = 0.0;
    private const string Email = "";
    private const long HighestRecordId = 0;
    private const string LastConductor = "";
    private const string LastRulingSpan = "";
    private const string LastTargetSpan = "";
    private const string LastTemperature = "";
    private const string LastWorkPoint = "";
    private const string LastUsedDateFrom = "01/01/2000";
    private const string LastUsedDateTo = "01/01/2000";
    private const bool UsedDateRange = true;
    private const double LastUsedLatitude = 0.0;
    private const double LastUsedLongitude = 0.0;
    private const double LastUsedRadius = 10.0;
    private const bool UsedLocation = true;
    private const string LastUsedUserEmail = "";
    private const bool UsedUserEmail = false;
    private const bool UsedToleranceLimit = false;
    private const string LastUsedNotes = "";
    private const bool UsedNotes = false;
    private const string LastOpenPage = "";
    private const bool LineFilterAerialCable = true;
    private const bool LineFilterNeutral = true;
    private const bool LineFilterPrimary = true;
    private const bool LineFilterSecondary = true;
    private const bool LineFilterService = true;
    private const bool LineFilterShield = true;
    private const bool LineFilterSpacerMessenger = true;
    private const bool LineFilterSpacerPhase = true;
    /// <summary>
    /// Its identifier, not its value, is the storage key for LocalUnitsSettings.
    /// </summary>
    private const string LocalSettingsUnits = "US";
    private const bool Manager = false;
    private const int ReturnWaves = 0;
    private const string Records = "";
    /// <summary>
    /// Its identifier is the storage key for ReadingLiveDataSettings.
    /// </summary>
    private const bool ReadingLiveData = false;
    private const int SagCondition = 0;
    private const int SagTensionDecimalPlaces = 0;
    private const string SagTensionHashByte = "";
    private const bool SignedIn = false;
    private const bool StandardsChecked = false;
    private const int StandardsCode = 0;
    private const bool VersionCheck = true;
    private const bool WeakSignal = false;
    private const bool SoundPreference = false;
    /// <summary>
    /// Fallback for TextScaleIndexSettings, read directly rather than through a Default field, so a
    /// fresh install reads 1.
    /// </summary>
    private const int TextScaleIndex = 1;
    /// <summary>
    /// Point-size fallbacks for the nine read-only TextSize getters, rising from 15 to 35 in steps
    /// of two or three (15, 17, 20, 23, 25, 27, 30, 33, 35). Editing a number changes only what is
    /// returned while nothing is stored under that getter's key.
    /// </summary>
    private const int TextSizeXXSmall = 15;
    private const int TextSizeXSmall = 17;
    private const int TextSizeSmall = 20;
    private const int TextSizeSMedium = 23;
    private const int TextSizeMedium = 25;
    private const int TextSizeLMedium = 27;
    private const int TextSizeLarge = 30;
    private const int TextSizeXLarge = 33;
    private const int TextSizeXXLarge = 35;
    private const double PercentTolerance = 0.05;
    private const double ExplicitTolerance = 10.0;
    /// <summary>
    /// Its identifier is the storage key for RecordVersionSettings.
    /// </summary>
    private const double RecordVersion = 8.0;
    /// <summary>
    /// Its identifier is the storage key for VersionSettings.
    /// </summary>
    private const string Version = "2.2.3.3";
    private const string LogFile = "";
    private const int ZoneIndex = 0;

/// <summary>
/// Keyed by nameof(API_URLDefault), so the stored key is "API_URLDefault", not the property name.
/// Renaming that field moves the key and leaves any saved address behind.
/// </summary>
public static string API_URLSettings
  	{
  		get
  		{
  			return AppSettings.GetValueOrDefault(nameof(API_URLDefault), API_URLDefault);
  		}
  		set
  		{
  			AppSettings.AddOrUpdateValue(nameof(API_URLDefault), value);
  		}
  	}

    /// <summary>
    /// Reads the stored integer, or 120 from AutoConversionInchesDefault when none exists. Setting
    /// it to 96 makes later reads return 96 until it is overwritten.
    /// </summary>
    public static int AutoConversionInchesSettings
    {
        get
        {
          return AppSettings.GetValueOrDefault(nameof(AutoConversionInchesSettings), AutoConversionInchesDefault);
        }
        set
        {
            AppSettings.AddOrUpdateValue(nameof(AutoConversionInchesSettings), value);
        }
    }

    /// <summary>
    /// False until a value is saved; the setter stores whatever bool it is given without any other
    /// check.
    /// </summary>
    public static bool ChangePasswordSettings
    {
        get
        {
            return AppSettings.GetValueOrDefault(nameof(ChangePasswordSettings), ChangePasswordDefault);
        }
        set
        {
            AppSettings.AddOrUpdateValue(nameof(ChangePasswordSettings), value);
        }
    }

    /// <summary>
    /// Starts as an empty string; the setter stores any text as is, including an empty or
    /// whitespace value.
    /// </summary>
    public static string CompanyNameSettings
    {
        get
        {
            return AppSettings.GetValueOrDefault(nameof(CompanyNameSettings), CompanyNameDefault);
        }
        set
        {
            AppSettings.AddOrUpdateValue(nameof(CompanyNameSettings), value);
        }
    }

    /// <summary>
    /// Empty until a value is saved. The getter returns the stored text unchanged, so any
    /// comparison against it sees exactly what was last written.
    /// </summary>
    public static string ConductorHashByteSettings
    {
        get
        {
            return AppSettings.GetValueOrDefault(nameof(ConductorHashByteSettings), ConductorHashByteDefault);
        }
        set
        {
            AppSettings.AddOrUpdateValue(nameof(ConductorHashByteSettings), value);
        }
    }

    /// <summary>
    /// False on a fresh install; any saved value replaces it.
    /// </summary>
    public static bool CustomRulingSpansSettings
    {
        get
        {
          return AppSettings.GetValueOrDefault(nameof(CustomRulingSpansSettings), CustomRulingSpansDefault);
        }
        set
        {
            AppSettings.AddOrUpdateValue(nameof(CustomRulingSpansSettings), value);
        }
    }

    /// <summary>
    /// One pipe-separated string rather than four separate settings. The default has four fields,
    /// but splitting or validating the text is left to readers, since the setter writes any string
    /// as is.
    /// </summary>
    public static string DatabaseUnitsSettings
    {
        get
        {
          return AppSettings.GetValueOrDefault(nameof(DatabaseUnitsSettings), DatabaseUnitsDefault);
        }
        set
        {
            AppSettings.AddOrUpdateValue(nameof(DatabaseUnitsSettings), value);
        }
    }

    /// <summary>
    /// Kept as text, not a DateTime. Nothing here parses or checks the format, so readers must
    /// parse it and handle whatever was written.
    /// </summary>
    public static string DateOfCheckInSettings
    {
        get
        {
          return AppSettings.GetValueOrDefault(nameof(DateOfCheckInSettings), DateOfCheckInDefault);
        }
        set
        {
            AppSettings.AddOrUpdateValue(nameof(DateOfCheckInSettings), value);
        }
    }

    /// <summary>
    /// Free-form text, empty until saved; this class imposes no structure on it.
    /// </summary>
    public static string DevicePropertiesSettings
    {
        get
        {
            return AppSettings.GetValueOrDefault(nameof(DevicePropertiesSettings), DevicePropertiesDefault);
        }
        set
        {
            AppSettings.AddOrUpdateValue(nameof(DevicePropertiesSettings), value);
        }
    }

    /// <summary>
    /// Falls back to 0.0, so code that sizes or divides by this value must handle the case where
    /// nothing has been saved yet.
    /// </summary>
    public static double DisplayScreenHeightSettings
    {
        get
        {
            return AppSettings.GetValueOrDefault(nameof(DisplayScreenHeightSettings), DisplayScreenHeightDefault);
        }
        set
        {
            AppSettings.AddOrUpdateValue(nameof(DisplayScreenHeightSettings), value);
        }
    }

    /// <summary>
    /// Same fallback of 0.0 as the height; each dimension is stored under its own key and can be
    /// set independently.
    /// </summary>
    public static double DisplayScreenWidthSettings
    {
        get
        {
            return AppSettings.GetValueOrDefault(nameof(DisplayScreenWidthSettings), DisplayScreenWidthDefault);
        }
        set
        {
            AppSettings.AddOrUpdateValue(nameof(DisplayScreenWidthSettings), value);
        }
    }

    /// <summary>
    /// Empty string until saved; the setter writes the address without format checks.
    /// </summary>
    public static string EmailSettings
    {
        get
        {
            return AppSettings.GetValueOrDefault(nameof(EmailSettings), EmailDefault);
        }
        set
        {
            AppSettings.AddOrUpdateValue(nameof(EmailSettings), value);
        }
    }

    /// <summary>
    /// Stored as a long, so values past the int range round-trip. Before any save it reads 0.
    /// </summary>
    public static long HighestRecordIdSettings
    {
        get
        {
            return AppSettings.GetValueOrDefault(nameof(HighestRecordIdSettings), HighestRecordIdDefault);
        }
        set
        {
            AppSettings.AddOrUpdateValue(nameof(HighestRecordIdSettings), value);
        }
    }

    /// <summary>
    /// Starts empty and holds free text. Nothing here parses it, so any numeric content is kept
    /// exactly as the caller formatted it.
    /// </summary>
    public static string LastConductorSettings
    {
        get
        {
            return AppSettings.GetValueOrDefault(nameof(LastConductorSettings), LastConductorDefault);
        }
        set
        {
            AppSettings.AddOrUpdateValue(nameof(LastConductorSettings), value);
        }
    }

    /// <summary>
    /// Empty by default; stored as text like the other last-used entries.
    /// </summary>
    public static string LastRulingSpanSettings
    {
        get
        {
            return AppSettings.GetValueOrDefault(nameof(LastRulingSpanSettings), LastRulingSpanDefault);
        }
        set
        {
            AppSettings.AddOrUpdateValue(nameof(LastRulingSpanSettings), value);
        }
    }

    /// <summary>
    /// Empty by default and independent of LastRulingSpanSettings; each has its own key.
    /// </summary>
    public static string LastTargetSpanSettings
    {
        get
        {
            return AppSettings.GetValueOrDefault(nameof(LastTargetSpanSettings), LastTargetSpanDefault);
        }
        set
        {
            AppSettings.AddOrUpdateValue(nameof(LastTargetSpanSettings), value);
        }
    }

    /// <summary>
    /// Held as a string, so units and number format are whatever the caller wrote.
    /// </summary>
    public static string LastTemperatureSettings
    {
        get
        {
            return AppSettings.GetValueOrDefault(nameof(LastTemperatureSettings), LastTemperatureDefault);
        }
        set
        {
            AppSettings.AddOrUpdateValue(nameof(LastTemperatureSettings), value);
        }
    }

    /// <summary>
    /// Empty string until a value is saved.
    /// </summary>
    public static string LastWorkPointSettings
    {
        get
        {
            return AppSettings.GetValueOrDefault(nameof(LastWorkPointSettings), LastWorkPointDefault);
        }
        set
        {
            AppSettings.AddOrUpdateValue(nameof(LastWorkPointSettings), value);
        }
    }

    /// <summary>
    /// Text, not a date; the fallback is a fixed placeholder string.
    /// </summary>
    public static string LastUsedDateFromSettings
    {
        get
        {
          return AppSettings.GetValueOrDefault(nameof(LastUsedDateFromSettings), LastUsedDateFromDefault);
        }
        set
        {
            AppSettings.AddOrUpdateValue(nameof(LastUsedDateFromSettings), value);
        }
    }

    /// <summary>
    /// Stored separately from the start value, and nothing here checks that the start comes before
    /// the end. Readers must handle a reversed or unparseable pair.
    /// </summary>
    public static string LastUsedDateToSettings
    {
        get
        {
          return AppSettings.GetValueOrDefault(nameof(LastUsedDateToSettings), LastUsedDateToDefault);
        }
        set
        {
            AppSettings.AddOrUpdateValue(nameof(LastUsedDateToSettings), value);
        }
    }

    /// <summary>
    /// False by default; the setter stores whatever bool it is given.
    /// </summary>
    public static bool ManagerSettings
    {
        get
        {
          return AppSettings.GetValueOrDefault(nameof(ManagerSettings), ManagerDefault);
        }
        set
        {
            AppSettings.AddOrUpdateValue(nameof(ManagerSettings), value);
        }
    }

    /// <summary>
    /// True on a fresh install, unlike most other flags here, which start false.
    /// </summary>
    public static bool UsedDateRangeSettings
    {
        get
        {
          return AppSettings.GetValueOrDefault(nameof(UsedDateRangeSettings), UsedDateRangeDefault);
        }
        set
        {
            AppSettings.AddOrUpdateValue(nameof(UsedDateRangeSettings), value);
        }
    }

    /// <summary>
    /// The fallback is default(double), which is 0.0.
    /// </summary>
    public static double LastUsedLatitudeSettings
    {
        get
        {
          return AppSettings.GetValueOrDefault(nameof(LastUsedLatitudeSettings), LastUsedLatitudeDefault);
        }
        set
        {
            AppSettings.AddOrUpdateValue(nameof(LastUsedLatitudeSettings), value);
        }
    }

    /// <summary>
    /// Also falls back to 0.0. Because 0,0 is a real coordinate, the value alone cannot tell an
    /// unsaved position from a saved one at that point.
    /// </summary>
    public static double LastUsedLongitudeSettings
    {
        get
        {
          return AppSettings.GetValueOrDefault(nameof(LastUsedLongitudeSettings), LastUsedLongitudeDefault);
        }
        set
        {
            AppSettings.AddOrUpdateValue(nameof(LastUsedLongitudeSettings), value);
        }
    }

    /// <summary>
    /// Falls back to 10.0; any double, including zero or a negative number, is stored as given.
    /// </summary>
    public static double LastUsedRadiusSettings
    {
        get
        {
          return AppSettings.GetValueOrDefault(nameof(LastUsedRadiusSettings), LastUsedRadiusDefault);
        }
        set
        {
            AppSettings.AddOrUpdateValue(nameof(LastUsedRadiusSettings), value);
        }
    }

    /// <summary>
    /// False until a value is saved.
    /// </summary>
    public static bool StandardsCheckedSettings
    {
        get
        {
            return AppSettings.GetValueOrDefault(nameof(StandardsCheckedSettings), StandardsCheckedDefault);
        }
        set
        {
            AppSettings.AddOrUpdateValue(nameof(StandardsCheckedSettings), value);
        }
    }

    /// <summary>
    /// Falls back to 0; no range is enforced, so any int round-trips.
    /// </summary>
    public static int StandardsCodeSettings
    {
        get
        {
            return AppSettings.GetValueOrDefault(nameof(StandardsCodeSettings), StandardsCodeDefault);
        }
        set
        {
            AppSettings.AddOrUpdateValue(nameof(StandardsCodeSettings), value);
        }
    }

    /// <summary>
    /// True by default, like UsedDateRangeSettings.
    /// </summary>
    public static bool UsedLocationSettings
    {
        get
        {
          return AppSettings.GetValueOrDefault(nameof(UsedLocationSettings), UsedLocationDefault);
        }
        set
        {
            AppSettings.AddOrUpdateValue(nameof(UsedLocationSettings), value);
        }
    }

    /// <summary>
    /// Empty string by default; kept separately from EmailSettings under its own key.
    /// </summary>
    public static string LastUsedUserEmailSettings
    {
        get
        {
          return AppSettings.GetValueOrDefault(nameof(LastUsedUserEmailSettings), LastUsedUserEmailDefault);
        }
        set
        {
            AppSettings.AddOrUpdateValue(nameof(LastUsedUserEmailSettings), value);
        }
    }

    /// <summary>
    /// False by default.
    /// </summary>
    public static bool UsedUserEmailSettings
    {
        get
        {
          return AppSettings.GetValueOrDefault(nameof(UsedUserEmailSettings), UsedUserEmailDefault);
        }
        set
        {
            AppSettings.AddOrUpdateValue(nameof(UsedUserEmailSettings), value);
        }
    }

    /// <summary>
    /// False by default; it is stored separately from the two tolerance values below.
    /// </summary>
    public static bool UsedToleranceLimitSettings
    {
        get
        {
          return AppSettings.GetValueOrDefault(nameof(UsedToleranceLimitSettings), UsedToleranceLimitDefault);
        }
        set
        {
            AppSettings.AddOrUpdateValue(nameof(UsedToleranceLimitSettings), value);
        }
    }

    /// <summary>
    /// Free text, empty until saved.
    /// </summary>
    public static string LastUsedNotesSettings
    {
        get
        {
          return AppSettings.GetValueOrDefault(nameof(LastUsedNotesSettings), LastUsedNotesDefault);
        }
        set
        {
            AppSettings.AddOrUpdateValue(nameof(LastUsedNotesSettings), value);
        }
    }

    /// <summary>
    /// False by default.
    /// </summary>
    public static bool UsedNotesSettings
    {
        get
        {
          return AppSettings.GetValueOrDefault(nameof(UsedNotesSettings), UsedNotesDefault);
        }
        set
        {
            AppSettings.AddOrUpdateValue(nameof(UsedNotesSettings), value);
        }
    }

    /// <summary>
    /// Empty until a value is saved; the getter returns the text unchanged.
    /// </summary>
    public static string LastOpenPageSettings
    {
        get
        {
            return AppSettings.GetValueOrDefault(nameof(LastOpenPageSettings), LastOpenPageDefault);
        }
        set
        {
            AppSettings.AddOrUpdateValue(nameof(LastOpenPageSettings), value);
        }
    }

    /// <summary>
    /// All eight LineFilter flags default to true and are stored under separate keys, so each one
    /// can be toggled without touching the others.
    /// </summary>
    public static bool LineFilterAerialCableSettings
    {
        get
        {
            return AppSettings.GetValueOrDefault(nameof(LineFilterAerialCableSettings), LineFilterAerialCableDefault);
        }
        set
        {
            AppSettings.AddOrUpdateValue(nameof(LineFilterAerialCableSettings), value);
        }
    }

    public static bool LineFilterNeutralSettings
    {
        get
        {
            return AppSettings.GetValueOrDefault(nameof(LineFilterNeutralSettings), LineFilterNeutralDefault);
        }
        set
        {
            AppSettings.AddOrUpdateValue(nameof(LineFilterNeutralSettings), value);
        }
    }

    public static bool LineFilterPrimarySettings
    {
        get
        {
            return AppSettings.GetValueOrDefault(nameof(LineFilterPrimarySettings), LineFilterPrimaryDefault);
        }
        set
        {
            AppSettings.AddOrUpdateValue(nameof(LineFilterPrimarySettings), value);
        }
    }

    public static bool LineFilterSecondarySettings
    {
        get
        {
            return AppSettings.GetValueOrDefault(nameof(LineFilterSecondarySettings), LineFilterSecondaryDefault);
        }
        set
        {
            AppSettings.AddOrUpdateValue(nameof(LineFilterSecondarySettings), value);
        }
    }

    public static bool LineFilterServiceSettings
    {
        get
        {
            return AppSettings.GetValueOrDefault(nameof(LineFilterServiceSettings), LineFilterServiceDefault);
        }
        set
        {
            AppSettings.AddOrUpdateValue(nameof(LineFilterServiceSettings), value);
        }
    }

    public static bool LineFilterShieldSettings
    {
        get
        {
            return AppSettings.GetValueOrDefault(nameof(LineFilterShieldSettings), LineFilterShieldDefault);
        }
        set
        {
            AppSettings.AddOrUpdateValue(nameof(LineFilterShieldSettings), value);
        }
    }

    public static bool LineFilterSpacerMessengerSettings
    {
        get
        {
            return AppSettings.GetValueOrDefault(nameof(LineFilterSpacerMessengerSettings), LineFilterSpacerMessengerDefault);
        }
        set
        {
            AppSettings.AddOrUpdateValue(nameof(LineFilterSpacerMessengerSettings), value);
        }
    }

    public static bool LineFilterSpacerPhaseSettings
    {
        get
        {
            return AppSettings.GetValueOrDefault(nameof(LineFilterSpacerPhaseSettings), LineFilterSpacerPhaseDefault);
        }
        set
        {
            AppSettings.AddOrUpdateValue(nameof(LineFilterSpacerPhaseSettings), value);
        }
    }

    /// <summary>
    /// The key comes from the constant LocalSettingsUnits, not this property's name, so the stored
    /// key is "LocalSettingsUnits". The fallback is "US".
    /// </summary>
    public static string LocalUnitsSettings
    {
        get
        {
          return AppSettings.GetValueOrDefault(nameof(LocalSettingsUnits), LocalSettingsUnitsDefault);
        }
        set
        {
            AppSettings.AddOrUpdateValue(nameof(LocalSettingsUnits), value);
        }
    }

    /// <summary>
    /// The key is "ReadingLiveData", taken from the constant's identifier; it falls back to false.
    /// </summary>
    public static bool ReadingLiveDataSettings
    {
        get
        {
            return AppSettings.GetValueOrDefault(nameof(ReadingLiveData), ReadingLiveDataDefault);
        }
        set
        {
            AppSettings.AddOrUpdateValue(nameof(ReadingLiveData), value);
        }
    }

    /// <summary>
    /// Falls back to 0; there are no bounds checks.
    /// </summary>
    public static int ReturnWavesSettings
    {
        get
        {
            return AppSettings.GetValueOrDefault(nameof(ReturnWavesSettings), ReturnWavesDefault);
        }
        set
        {
            AppSettings.AddOrUpdateValue(nameof(ReturnWavesSettings), value);
        }
    }

    /// <summary>
    /// Falls back to 0; any int is stored as given.
    /// </summary>
    public static int SagConditionSettings
    {
        get
        {
            return AppSettings.GetValueOrDefault(nameof(SagConditionSettings), SagConditionDefault);
        }
        set
        {
            AppSettings.AddOrUpdateValue(nameof(SagConditionSettings), value);
        }
    }

    /// <summary>
    /// Falls back to 0. Nothing here limits the value, so negative or very large counts are stored
    /// unchanged.
    /// </summary>
    public static int SagTensionDecimalPlacesSettings
    {
        get
        {
            return AppSettings.GetValueOrDefault(nameof(SagTensionDecimalPlacesSettings), SagTensionDecimalPlacesDefault);
        }
        set
        {
            AppSettings.AddOrUpdateValue(nameof(SagTensionDecimalPlacesSettings), value);
        }
    }

    /// <summary>
    /// Empty until saved and kept under its own key, separate from the conductor value.
    /// </summary>
    public static string SagTensionHashByteSettings
    {
        get
        {
            return AppSettings.GetValueOrDefault(nameof(SagTensionHashByteSettings), SagTensionHashByteDefault);
        }
        set
        {
            AppSettings.AddOrUpdateValue(nameof(SagTensionHashByteSettings), value);
        }
    }

    /// <summary>
    /// The host and port that NetworkTools.CheckInternetStrength connects to, to tell whether the
    /// network reaches the outside.
    /// </summary>
    public static string ReachabilityHostSettings
    {
        get
        {
            return AppSettings.GetValueOrDefault(nameof(ReachabilityHostSettings), ReachabilityHostDefault);
        }
        set
        {
            AppSettings.AddOrUpdateValue(nameof(ReachabilityHostSettings), value);
        }
    }

    /// <summary>
    /// Falls back to 80. The setter accepts any int, including values outside the valid TCP port
    /// range.
    /// </summary>
    public static int ReachabilityPortSettings
    {
        get
        {
            return AppSettings.GetValueOrDefault(nameof(ReachabilityPortSettings), ReachabilityPortDefault);
        }
        set
        {
            AppSettings.AddOrUpdateValue(nameof(ReachabilityPortSettings), value);
        }
    }

    /// <summary>
    /// The weather service's current-weather address; the query string is added by the caller.
    /// </summary>
    public static string WeatherUrlSettings
    {
        // A saved value replaces the fallback address entirely rather than being combined with it.
        get
        {
            return AppSettings.GetValueOrDefault(nameof(WeatherUrlSettings), WeatherUrlDefault);
        }
        set
        {
            AppSettings.AddOrUpdateValue(nameof(WeatherUrlSettings), value);
        }
    }

    /// <summary>
    /// False by default.
    /// </summary>
    public static bool SignedInSettings
    {
        get
        {
          return AppSettings.GetValueOrDefault(nameof(SignedInSettings), SignedInDefault);
        }
        set
        {
            AppSettings.AddOrUpdateValue(nameof(SignedInSettings), value);
        }
    }

    /// <summary>
    /// False by default.
    /// </summary>
    public static bool SoundPreferenceSettings
    {
        get
        {
          return AppSettings.GetValueOrDefault(nameof(SoundPreferenceSettings), SoundPreferenceDefault);
        }
        set
        {
            AppSettings.AddOrUpdateValue(nameof(SoundPreferenceSettings), value);
        }
    }

    /// <summary>
    /// Uses the constant TextScaleIndex directly as its fallback, so a fresh install reads 1.
    /// </summary>
    public static int TextScaleIndexSettings
    {
        get
        {
            return AppSettings.GetValueOrDefault(nameof(TextScaleIndexSettings), TextScaleIndex);
          
        }
        set
        {
            AppSettings.AddOrUpdateValue(nameof(TextScaleIndexSettings), value);
        }
    }

    /// <summary>
    /// Read-only in this class: it returns whatever is stored under "TextSizeXXSmallSettings", or
    /// 15 when nothing is.
    /// </summary>
    public static int TextSizeXXSmallSettings
    {
        get
        {
            return AppSettings.GetValueOrDefault(nameof(TextSizeXXSmallSettings), TextSizeXXSmall);
        }
    }

    /// <summary>
    /// Read-only: the stored value or 17.
    /// </summary>
    public static int TextSizeXSmallSettings
    {
        get
        {
            return AppSettings.GetValueOrDefault(nameof(TextSizeXSmallSettings), TextSizeXSmall);
        }
    }

    /// <summary>
    /// Read-only: the stored value or 20.
    /// </summary>
    public static int TextSizeSmallSettings
    {
        get
        {
            return AppSettings.GetValueOrDefault(nameof(TextSizeSmallSettings), TextSizeSmall);
        }
    }

    /// <summary>
    /// Read-only: the stored value or 23.
    /// </summary>
    public static int TextSizeSMediumSettings
    {
        get
        {
            return AppSettings.GetValueOrDefault(nameof(TextSizeSMediumSettings), TextSizeSMedium);
        }
    }

    /// <summary>
    /// Read-only: the stored value or 25.
    /// </summary>
    public static int TextSizeMediumSettings
    {
        get
        {
            return AppSettings.GetValueOrDefault(nameof(TextSizeMediumSettings), TextSizeMedium);
        }
    }

    /// <summary>
    /// Read-only: the stored value or 27.
    /// </summary>
    public static int TextSizeLMediumSettings
    {
        get
        {
            return AppSettings.GetValueOrDefault(nameof(TextSizeLMediumSettings), TextSizeLMedium);
        }
    }

    /// <summary>
    /// Read-only: the stored value or 30.
    /// </summary>
    public static int TextSizeLargeSettings
    {
        get
        {
            return AppSettings.GetValueOrDefault(nameof(TextSizeLargeSettings), TextSizeLarge);
        }
    }

    /// <summary>
    /// Read-only: the stored value or 33.
    /// </summary>
    public static int TextSizeXLargeSettings
    {
        get
        {
            return AppSettings.GetValueOrDefault(nameof(TextSizeXLargeSettings), TextSizeXLarge);
        }
    }

    /// <summary>
    /// Read-only: the stored value or 35.
    /// </summary>
    public static int TextSizeXXLargeSettings
    {
        get
        {
            return AppSettings.GetValueOrDefault(nameof(TextSizeXXLargeSettings), TextSizeXXLarge);
        }
    }

    /// <summary>
    /// Falls back to 10.0 from ExplicitToleranceDefault; stored as a double with no range check.
    /// </summary>
    public static double ExplicitToleranceSettings
    {
        get
        {
            return AppSettings.GetValueOrDefault(nameof(ExplicitToleranceSettings), ExplicitToleranceDefault);
        }
        set
        {
            AppSettings.AddOrUpdateValue(nameof(ExplicitToleranceSettings), value);
        }
    }

    /// <summary>
    /// Falls back to 0.05. It is kept separately from the explicit tolerance, and nothing here
    /// combines the two.
    /// </summary>
    public static double PercentToleranceSettings
    {
        get
        {
            return AppSettings.GetValueOrDefault(nameof(PercentToleranceSettings), PercentToleranceDefault);
        }
        set
        {
            AppSettings.AddOrUpdateValue(nameof(PercentToleranceSettings), value);
        }
    }

    /// <summary>
    /// The key is "Version", taken from the constant's identifier rather than this property's name.
    /// </summary>
    public static string VersionSettings
    {
        get
        {
            return AppSettings.GetValueOrDefault(nameof(Version), VersionDefault);
        }
        set
        {
            AppSettings.AddOrUpdateValue(nameof(Version), value);
        }
    }

    /// <summary>
    /// The key is "RecordVersion" and the fallback is 8.0. A saved value is returned as is, even if
    /// it is lower than the fallback.
    /// </summary>
    public static double RecordVersionSettings
    {
        get
        {
            return AppSettings.GetValueOrDefault(nameof(RecordVersion), RecordVersionDefault);
        }
        set
        {
            AppSettings.AddOrUpdateValue(nameof(RecordVersion), value);
        }
    }

    /// <summary>
    /// True by default.
    /// </summary>
    public static bool VersionCheckSettings
    {
        get
        {
          return AppSettings.GetValueOrDefault(nameof(VersionCheckSettings), VersionCheckDefault);
        }
        set
        {
            AppSettings.AddOrUpdateValue(nameof(VersionCheckSettings), value);
        }
    }

    /// <summary>
    /// False by default.
    /// </summary>
    public static bool WeakSignalSettings
    {
        get
        {
            return AppSettings.GetValueOrDefault(nameof(WeakSignalSettings), WeakSignalDefault);
        }
        set
        {
            AppSettings.AddOrUpdateValue(nameof(WeakSignalSettings), value);
        }
    }

    /// <summary>
    /// Falls back to 0; any int is stored.
    /// </summary>
    public static int ZoneIndexSettings
    {
        get
        {
            return AppSettings.GetValueOrDefault(nameof(ZoneIndexSettings), ZoneIndexDefault);
        }
        set
        {
            AppSettings.AddOrUpdateValue(nameof(ZoneIndexSettings), value);
        }
    }

    /// <summary>
    /// The only property whose behaviour depends on the platform: on UWP it neither reads from nor
    /// writes to the store.
    /// </summary>
    public static string LogFileSettings
    {
        get
        {
            // The runtime platform name is compared with "UWP" using case-sensitive string
            // equality. On a match, the getter returns an empty string without consulting the
            // store.
            if (Device.RuntimePlatform.Equals("UWP")) return string.Empty;
            return AppSettings.GetValueOrDefault(nameof(LogFileSettings), LogFileDefault);
        }
        set
        {
            // On UWP the value is discarded, so a value set there always reads back as an empty
            // string.
            if (Device.RuntimePlatform.Equals("UWP")) return;
            AppSettings.AddOrUpdateValue(nameof(LogFileSettings), value);
        }
    }


    #endregion

    #region Settings Defaults
    /// <summary>
    /// The fallback for API_URLSettings. Unlike the other defaults it is not readonly, so assigning
    /// it at runtime changes what the getter returns while nothing is stored.
    /// </summary>
    private static string API_URLDefault = "http://backend.example";

    /// <summary>
    /// Fallbacks passed to GetValueOrDefault. They are returned only while no value exists under
    /// the matching key, and the getters never write them into the store.
    /// </summary>
    private static readonly int AutoConversionInchesDefault = 120;

    private static readonly bool ChangePasswordDefault = false;

    private static readonly string CompanyNameDefault = string.Empty;

    private static readonly string ConductorHashByteDefault = string.Empty;

    private static readonly bool CustomRulingSpansDefault = false;

    /// <summary>
    /// Matches the DatabaseUnits constant; both are four pipe-separated fields.
    /// </summary>
    private static readonly string DatabaseUnitsDefault = "Feet|Pounds|Fahrenheit|Standard";

    private static readonly string DateOfCheckInDefault = "01/01/2000";

    private static readonly string DevicePropertiesDefault = "";

    private static readonly double DisplayScreenHeightDefault = 0.0;

    private static readonly double DisplayScreenWidthDefault = 0.0;

    private static readonly string EmailDefault = "";

    private static readonly long HighestRecordIdDefault = 0;

    private static readonly string LastConductorDefault = string.Empty;

    private static readonly string LastRulingSpanDefault = string.Empty;

    private static readonly string LastTargetSpanDefault = string.Empty;

    private static readonly string LastTemperatureDefault = string.Empty;

    private static readonly string LastWorkPointDefault = string.Empty;

    private static readonly string LastUsedDateFromDefault = "01/01/2000";

    private static readonly string LastUsedDateToDefault = "01/01/2000";

    private static readonly bool UsedDateRangeDefault = true;

    /// <summary>
    /// default(double) evaluates to 0.0, the same value the constant LastUsedLatitude holds.
    /// </summary>
    private static readonly double LastUsedLatitudeDefault = default(double);

    private static readonly double LastUsedLongitudeDefault = default(double);

    private static readonly double LastUsedRadiusDefault = 10.0;

    private static readonly bool UsedLocationDefault = true;

    private static readonly string LastUsedUserEmailDefault = string.Empty;

    private static readonly bool UsedUserEmailDefault = false;

    private static readonly bool UsedToleranceLimitDefault = false;

    private static readonly string LastUsedNotesDefault = string.Empty;

    private static readonly bool UsedNotesDefault = false;

    private static readonly string LastOpenPageDefault = string.Empty;

    private static readonly bool LineFilterAerialCableDefault = true;

    private static readonly bool LineFilterNeutralDefault = true;

    private static readonly bool LineFilterPrimaryDefault = true;

    private static readonly bool LineFilterSecondaryDefault = true;

    private static readonly bool LineFilterServiceDefault = true;

    private static readonly bool LineFilterShieldDefault = true;

    private static readonly bool LineFilterSpacerMessengerDefault = true;

    private static readonly bool LineFilterSpacerPhaseDefault = true;

    /// <summary>
    /// Returned by LocalUnitsSettings when nothing is stored under "LocalSettingsUnits".
    /// </summary>
    private static readonly string LocalSettingsUnitsDefault = "US";

    private static readonly bool ManagerDefault = false;

    private static readonly int ReturnWavesDefault = 0;

    private static readonly string RecordsDefault = string.Empty;

    private static readonly bool ReadingLiveDataDefault = false;

    private static readonly int SagConditionDefault = 0;

    private static readonly int SagTensionDecimalPlacesDefault = 0;

    private static readonly string SagTensionHashByteDefault = string.Empty;

    private static readonly bool SignedInDefault = false;

    /// <summary>
    /// Paired with ReachabilityPortDefault; host and port are stored under separate keys and can
    /// change independently.
    /// </summary>
    private static readonly string ReachabilityHostDefault = "reachability-check.example";

    private static readonly int ReachabilityPortDefault = 80;

    private static readonly string WeatherUrlDefault = "http://api.openweathermap.org/data/2.5/weather";

    private static readonly bool StandardsCheckedDefault = false;

    private static readonly int StandardsCodeDefault = 0;

    private static readonly bool VersionCheckDefault = true;

    private static readonly bool WeakSignalDefault = false;

    private static readonly bool SoundPreferenceDefault = false;

    /// <summary>
    /// Returned by PercentToleranceSettings until a value is saved.
    /// </summary>
    private static readonly double PercentToleranceDefault = 0.05;

    private static readonly double ExplicitToleranceDefault = 10.0;

    private static readonly double RecordVersionDefault = 8.0;

    private static readonly string VersionDefault = "2.2.3.3";

    private static readonly string LogFileDefault = "";

    private static readonly int ZoneIndexDefault = 0;

    #endregion

}
}
