/*
 * Holds one sag tension measurement, with its targets, installed readings, units, position and
 * dynamometer details, and moves it between delimited text, JSON and database rows. The
 * parameterless constructor marks each number as NaN and takes user email, app version and record
 * version from Helpers.Settings. The string constructor reverses ConvertToSettingsString by
 * splitting on ***, and it accepts strings of 34 or more fields, placing later fields by the field
 * count. DeserializeJson overwrites only the keys present in a JSON object, so the rest keep
 * whatever a constructor set. For upload, the list form of ConvertToSettingsString ends each
 * record with %%% and SendStoredRecords cuts that text into batches for DotNetQuickStart.
 */
using Microsoft.Rest;
using Microsoft.Rest.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace RalreLia.Models
{
    //==============Recorded Data ======================================================================================================
    public class SagTensionRecord
    {
        //Basic Information
        public long IDNumber { get; set; }
        /// <summary>
        /// ID is the SQLite primary key, so stored rows are keyed by this string. IDNumber is a
        /// separate plain column, and no setter keeps it in step with ID.
        /// </summary>
        [SQLite.PrimaryKey]
        public string ID { get; set; }
        /// <summary>
        /// Time and Date are kept as free text. Nothing here parses or checks them, and JSON
        /// supplies them under the InstallationTime and InstallationDate keys.
        /// </summary>
        public string Time { get; set; }
        public string Date { get; set; }

        //Measurement Parameters
        public string Conductor { get; set; }       //Conductor ACSR/A472
        public string ConductorCategory { get; set; }
        public double RulingSpan { get; set; }          //Ruling span in feet
        public double TargetSpan { get; set; }          //Target span in feet
        public string SpanUnits { get; set; }       //Feet
        public string NESCLoadingDistrict { get; set; } //Loading district Ex: "Heavy Loading"
        public string LoadingDistrictStandard { get; set; } //Loading district standard Ex: "NESC Rule 250"
        public string SagCondition { get; set; }    //"Max Sag"/"Initial Sag"

        /// <summary>
        /// DesignTemp and InstalledTemp hold NaN until set. TempUnits names their scale, but no
        /// conversion happens in this class.
        /// </summary>
        public double DesignTemp { get; set; }

        public double InstalledTemp { get; set; }        //Temperature at installation
        public string TempUnits { get; set; }       //Fahrenheit
        public string WorkPoint { get; set; }       //Enter work point

        //Tension 
        public double TargetTension { get; set; }
        public double InstalledTension { get; set; }

        public string TensionUnits { get; set; }    //Lbs

        //Sag
        public double TargetSag { get; set; }
        public double InstalledSag { get; set; }

        public string SagUnits { get; set; }        //Ft

        //Wave Time 
        public double TargetWaveTime { get; set; }
        public double ReturnWaveCount { get; set; }
        public double InstalledWaveTime { get; set; }

        public string WaveTimeUnits { get; set; }   //Seconds

        public string InstalledValue { get; set; }    //Stores the installed tension, sag, or time depending on what setting is chosen

        public string InstalledValueSource { get; set; }    //Stores the source of the stored installed value, (Bluetooth or Manual)

        /// <summary>
        /// Latitude and Longitude are the only readings that DeserializeJson casts straight to
        /// double.
        /// </summary>
        public double Latitude { get; set; } //Latitude of measured sag tension
        public double Longitude { get; set; } //Longitude of measured sag tension
        public string UserEmail { get; set; } //Stores the email address of the user which took the measurements
        public string UIDeviceId { get; set; }
        public string DeviceName { get; set; }

        public string DynoSerialNumber { get; set; }    //Stores the serial number of the sag tension dynamometer used in the measurements

        public string FirmwareVersion { get; set; }    //Stores the firmware version of the sag tension dynamometer used in the measurements

        public double DynoLoadLimit { get; set; }    //Stores the load limit of the sag tension dynamometer used in the measurements

        public string CalibrationDueDate { get; set; }    //Stores the calibration due date of the sag tension dynamometer used in the measurements

        public string AppVersion { get; set; } //Stores the app version which was used to take the measurements

        /// <summary>
        /// ConvertToSettingsString never writes this property; it writes the current Settings value
        /// in its place. The string constructor sets it to 5 for strings under 36 fields.
        /// </summary>
        public double RecordVersion { get; set; } //Stores the record version which was used to take the measurements

        /// <summary>
        /// Numbers start as NaN rather than 0, so an unset reading stays apart from a real zero.
        /// Units start as Feet, Fahrenheit, Pounds, Feet and Seconds.
        /// </summary>
        public SagTensionRecord()
        {
            IDNumber = 0;
            // ID is computed only here, from App.UUID and IDNumber 0, so every new record's ID
            // ends in -0. Assigning IDNumber afterwards leaves ID unchanged.
            ID = App.UUID + "-" + IDNumber.ToString();
            Time = "";
            Date = "";
            Conductor = "";
            ConductorCategory = "";
            RulingSpan = double.NaN;
            TargetSpan = double.NaN;
            SpanUnits = "Feet";
            NESCLoadingDistrict = "";
            LoadingDistrictStandard = "";
            SagCondition = "";
            DesignTemp = double.NaN;
            InstalledTemp = double.NaN;
            TempUnits = "Fahrenheit";
            WorkPoint = "";
            TargetTension = double.NaN;
            InstalledTension = double.NaN;
            TensionUnits = "Pounds";
            TargetSag = double.NaN;
            InstalledSag = double.NaN;
            SagUnits = "Feet";
            TargetWaveTime = double.NaN;
            ReturnWaveCount = double.NaN;
            InstalledWaveTime = double.NaN;
            WaveTimeUnits = "Seconds";
            InstalledValue = "";
            InstalledValueSource = "";
            Latitude = double.NaN;
            Longitude = double.NaN;
            // UserEmail, AppVersion and RecordVersion reflect Settings at construction time, not
            // at save time.
            UserEmail = Helpers.Settings.EmailSettings;
            UIDeviceId = "";
            DeviceName = "";
            DynoSerialNumber = "";
            FirmwareVersion = "";
            DynoLoadLimit = double.NaN;
            CalibrationDueDate = "";
            AppVersion = Helpers.Settings.VersionSettings;
            RecordVersion = Helpers.Settings.RecordVersionSettings;
            
        }



        //Creates a sag tension record from an input string
        public SagTensionRecord(string configRecord)
        {
            // This constructor does not call the parameterless one. On any early return below,
            // strings stay null and numbers stay 0, not the empty and NaN defaults.
            // StringSplitOptions.None keeps empty fields, so an empty text field between two
            // separators still holds its index.
            string[] values = configRecord.Split(new string[] { "***" }, StringSplitOptions.None);
            if (values.Length == 0)
                return;

            // An empty input string splits into one empty element and returns here.
            if (values.Length == 1 && string.IsNullOrEmpty(values[0]))
                return;

            // Fewer than 34 fields is treated as unreadable, and the record is returned with
            // default property values.
            if (values.Length < 34)
                return;

            // Indexes 0 to 26 are the same in every accepted layout. Parsing uses the current
            // culture, matching the ToString calls that wrote the string, and the NaN written for
            // an unset number parses back to NaN. An empty or malformed number field throws
            // FormatException out of the constructor.
            IDNumber = long.Parse(values[0]);
            ID = values[1];
            Time = values[2];
            Date = values[3];
            Conductor = values[4];
            ConductorCategory = values[5];
            RulingSpan = double.Parse(values[6]);
            TargetSpan = double.Parse(values[7]);
            SpanUnits = values[8];
            NESCLoadingDistrict = values[9];
            LoadingDistrictStandard = values[10];
            SagCondition = values[11];
            DesignTemp = double.Parse(values[12]);
            InstalledTemp = double.Parse(values[13]);
            TempUnits = values[14];
            WorkPoint = values[15];
            TargetTension = double.Parse(values[16]);
            InstalledTension = double.Parse(values[17]);
            TensionUnits = values[18];
            TargetSag = double.Parse(values[19]);
            InstalledSag = double.Parse(values[20]);
            SagUnits = values[21];
            TargetWaveTime = double.Parse(values[22]);
            ReturnWaveCount = double.Parse(values[23]);
            InstalledWaveTime = double.Parse(values[24]);
            WaveTimeUnits = values[25];
            InstalledValue = values[26];
            // From here i is the running index, because later positions shift with the optional
            // fields. With 39 fields: InstalledValueSource 27, Latitude 28, DynoSerialNumber 33,
            // FirmwareVersion 34, DynoLoadLimit 35, CalibrationDueDate 36, AppVersion 37,
            // RecordVersion 38. With 34 fields: Latitude 27, DynoSerialNumber 32, AppVersion 33.
            int i = 27;
            // At 35 or more fields, index 27 is read as InstalledValueSource. With 34 fields,
            // index 27 is Latitude.
            if (values.Length >= 35)
            {
                InstalledValueSource = values[i];
                i++;
            }
            else
                InstalledValueSource = "";
            Latitude = double.Parse(values[i]); i++;
            Longitude = double.Parse(values[i]); i++;
            UserEmail = values[i]; i++;
            UIDeviceId = values[i]; i++;
            DeviceName = values[i]; i++;
            DynoSerialNumber = values[i]; i++;
            // At 39 or more fields, three dynamometer fields (firmware, load limit, calibration
            // date) come before AppVersion. With fewer, they get the same empty or NaN values as
            // the parameterless constructor.
            if (values.Length >= 39)
            {
                FirmwareVersion = values[i]; i++;
                DynoLoadLimit = double.Parse(values[i]); i++;
                CalibrationDueDate = values[i]; i++;
            }
            else
            {
                FirmwareVersion = "";
                DynoLoadLimit = double.NaN;
                CalibrationDueDate = "";
            }
            // Strings of 36 to 38 fields have InstalledValueSource but not the dynamometer trio.
            // There AppVersion sits at 34 and RecordVersion at 35.
            AppVersion = values[i]; i++;
            // With 36 or more fields, a trailing RecordVersion is read at i. Shorter strings are
            // given record version 5.
            if (values.Length >= 36)
                RecordVersion = double.Parse(values[i]);
            else
                RecordVersion = 5;
        }


        /// <summary>
        /// Joins every property with "; " and leaves a trailing separator. Conductor and
        /// ConductorCategory come before Time and Date here, unlike the settings string, so this
        /// line cannot be read by the string constructor. Numbers use current-culture ToString, so
        /// an unset one prints as the culture's NaN symbol.
        /// </summary>
        public string ToTextFileString()
        {
            var separator = "; ";
            var returnString = "";
            returnString += IDNumber.ToString() + separator;
            returnString += ID + separator;
            returnString += Conductor + separator;
            returnString += ConductorCategory + separator;
            returnString += Time + separator;
            returnString += Date + separator;
            returnString += RulingSpan.ToString() + separator;
            returnString += TargetSpan.ToString() + separator;
            returnString += SpanUnits + separator;
            returnString += NESCLoadingDistrict + separator;
            returnString += LoadingDistrictStandard + separator;
            returnString += SagCondition + separator;
            returnString += DesignTemp.ToString() + separator;
            returnString += InstalledTemp.ToString() + separator;
            returnString += TempUnits + separator;
            returnString += WorkPoint + separator;
            returnString += TargetTension.ToString() + separator;
            returnString += InstalledTension.ToString() + separator;
            returnString += TensionUnits + separator;
            returnString += TargetSag.ToString() + separator;
            returnString += InstalledSag.ToString() + separator;
            returnString += SagUnits + separator;
            returnString += TargetWaveTime.ToString() + separator;
            returnString += ReturnWaveCount.ToString() + separator;
            returnString += InstalledWaveTime.ToString() + separator;
            returnString += WaveTimeUnits + separator;
            returnString += InstalledValue + separator;
            returnString += InstalledValueSource + separator;
            returnString += Latitude.ToString() + separator;
            returnString += Longitude.ToString() + separator;
            returnString += UserEmail + separator;
            returnString += UIDeviceId + separator;
            returnString += DeviceName + separator;
            returnString += DynoSerialNumber + separator;
            returnString += FirmwareVersion + separator;
            returnString += DynoLoadLimit.ToString() + separator;
            returnString += CalibrationDueDate + separator;
            returnString += AppVersion + separator;
            returnString += RecordVersion.ToString() + separator;
            return returnString;
        }

        /// <summary>
        /// Writes labelled values separated by one space, with a trailing space. It leaves out
        /// IDNumber, ID, the five unit strings, LoadingDistrictStandard, InstalledValue and
        /// InstalledValueSource, and it labels WorkPoint as Notes.
        /// </summary>
        public string ToEmailString()
        {
            var separator = " ";
            var returnString = "";
            returnString += "Conductor: " + Conductor + separator;
            returnString += "Conductor Category: " + ConductorCategory + separator;
            returnString += "Time: " + Time + separator;
            returnString += "Date: " + Date + separator;
            returnString += "Ruling Span: " + RulingSpan.ToString() + separator;
            returnString += "Target Span: " + TargetSpan.ToString() + separator;
            returnString += "NESC Loading District: " + NESCLoadingDistrict + separator;
            returnString += "Sag Condition: " + SagCondition + separator;
            returnString += "Design Temp: " + DesignTemp.ToString() + separator;
            returnString += "Installed Temp: " + InstalledTemp.ToString() + separator;
            returnString += "Notes: " + WorkPoint + separator;
            returnString += "Target Tension: " + TargetTension.ToString() + separator;
            returnString += "Installed Tension: " + InstalledTension.ToString() + separator;
            returnString += "Target Sag: " + TargetSag.ToString() + separator;
            returnString += "Installed Sag: " + InstalledSag.ToString() + separator;
            returnString += "Target Wave Time: " + TargetWaveTime.ToString() + separator;
            returnString += "Return Wave Count: " + ReturnWaveCount.ToString() + separator;
            returnString += "Installed Wave Time: " + InstalledWaveTime.ToString() + separator;
            returnString += "Latitude: " + Latitude.ToString() + separator;
            returnString += "Longitude: " + Longitude.ToString() + separator;
            returnString += "User Email: " + UserEmail + separator;
            returnString += "Device Id: " + UIDeviceId + separator;
            returnString += "Device Name: " + DeviceName + separator;
            returnString += "Dynamometer Serial Number: " + DynoSerialNumber + separator;
            returnString += "Dynamometer Firmware Version: " + FirmwareVersion + separator;
            returnString += "Dynamometer Load Limit: " + DynoLoadLimit.ToString() + separator;
            returnString += "Dynamometer Calibration Due Date: " + CalibrationDueDate + separator;
            returnString += "RalreLia Version: " + AppVersion + separator;
            returnString += "Record Version: " + RecordVersion.ToString() + separator;
            return returnString;
        }

        /// <summary>
        /// Each key is copied only when present and not JSON null, so absent keys keep the values
        /// already on the object. A null or JSON-null input changes nothing.
        /// </summary>
        public virtual void DeserializeJson(JToken inputObject)
        {
            if (inputObject != null && inputObject.Type != JTokenType.Null)
            {
                // The JSON key is "Id", not "ID".
                JToken idValue = inputObject["Id"];
                if (idValue != null && idValue.Type != JTokenType.Null)
                {
                    ID = idValue.ToString();
                }
                JToken idNumberValue = inputObject["IDNumber"];
                if (idNumberValue != null && idNumberValue.Type != JTokenType.Null)
                {
                    // The explicit JToken casts throw when a token cannot be converted, for
                    // example a non-numeric string under IDNumber. Fields assigned before that
                    // point keep their new values.
                    IDNumber = ((long)idNumberValue);
                }

                // Time and Date are read from InstallationTime and InstallationDate, not from keys
                // named after the properties.
                JToken timeValue = inputObject["InstallationTime"];
                if (timeValue != null && timeValue.Type != JTokenType.Null)
                {
                    Time = timeValue.ToString();
                }

                JToken dateValue = inputObject["InstallationDate"];
                if (dateValue != null && dateValue.Type != JTokenType.Null)
                {
                    Date = dateValue.ToString();
                }

                JToken conductorValue = inputObject["Conductor"];
                if (conductorValue != null && conductorValue.Type != JTokenType.Null)
                {
                    Conductor = conductorValue.ToString();
                }

                JToken conductorCategoryValue = inputObject["ConductorCategory"];
                if (conductorCategoryValue != null && conductorCategoryValue.Type != JTokenType.Null)
                {
                    ConductorCategory = conductorCategoryValue.ToString();
                }

                JToken rulingSpanValue = inputObject["RulingSpan"];
                if (rulingSpanValue != null && rulingSpanValue.Type != JTokenType.Null)
                {
                    // Numeric readings other than the position are cast through float before being
                    // stored as double, so they keep only about 7 significant digits. For example,
                    // a target tension of 1234.5678 comes back close to 1234.568.
                    RulingSpan = ((float)rulingSpanValue);
                }

                JToken targetSpanValue = inputObject["TargetSpan"];
                if (targetSpanValue != null && targetSpanValue.Type != JTokenType.Null)
                {
                    TargetSpan = ((float)targetSpanValue);
                }

                JToken spanUnitsValue = inputObject["SpanUnits"];
                if (spanUnitsValue != null && spanUnitsValue.Type != JTokenType.Null)
                {
                    SpanUnits = spanUnitsValue.ToString();
                }

                JToken NESCLoadingDistrictValue = inputObject["NESCLoadingDistrict"];
                if (NESCLoadingDistrictValue != null && NESCLoadingDistrictValue.Type != JTokenType.Null)
                {
                    NESCLoadingDistrict = NESCLoadingDistrictValue.ToString();
                }

                JToken loadingDistrictStandardValue = inputObject["LoadingDistrictStandard"];
                if (loadingDistrictStandardValue != null && loadingDistrictStandardValue.Type != JTokenType.Null)
                {
                    LoadingDistrictStandard = loadingDistrictStandardValue.ToString();
                }

                JToken sagConditionValue = inputObject["SagCondition"];
                if (sagConditionValue != null && sagConditionValue.Type != JTokenType.Null)
                {
                    SagCondition = sagConditionValue.ToString();
                }

                JToken designTempValue = inputObject["DesignTemp"];
                if (designTempValue != null && designTempValue.Type != JTokenType.Null)
                {
                    DesignTemp = ((float)designTempValue);
                }

                JToken installedTempValue = inputObject["InstalledTemp"];
                if (installedTempValue != null && installedTempValue.Type != JTokenType.Null)
                {
                    InstalledTemp = ((float)installedTempValue);
                }

                JToken TempUnitsValue = inputObject["TempUnits"];
                if (TempUnitsValue != null && TempUnitsValue.Type != JTokenType.Null)
                {
                    TempUnits = TempUnitsValue.ToString();
                }

                // The WorkPoint key fills WorkPoint, the field ToEmailString prints as Notes.
                JToken notesValue = inputObject["WorkPoint"];
                if (notesValue != null && notesValue.Type != JTokenType.Null)
                {
                    WorkPoint = notesValue.ToString();
                }

                JToken targetTensionValue = inputObject["TargetTension"];
                if (targetTensionValue != null && targetTensionValue.Type != JTokenType.Null)
                {
                    TargetTension = ((float)targetTensionValue);
                }

                JToken installedTensionValue = inputObject["InstalledTension"];
                if (installedTensionValue != null && installedTensionValue.Type != JTokenType.Null)
                {
                    InstalledTension = ((float)installedTensionValue);
                }

                JToken tensionUnitsValue = inputObject["TensionUnits"];
                if (tensionUnitsValue != null && tensionUnitsValue.Type != JTokenType.Null)
                {
                    TensionUnits = tensionUnitsValue.ToString();
                }

                JToken targetSagValue = inputObject["TargetSag"];
                if (targetSagValue != null && targetSagValue.Type != JTokenType.Null)
                {
                    TargetSag = ((float)targetSagValue);
                }

                JToken installedSagValue = inputObject["InstalledSag"];
                if (installedSagValue != null && installedSagValue.Type != JTokenType.Null)
                {
                    InstalledSag = ((float)installedSagValue);
                }

                JToken sagUnitsValue = inputObject["SagUnits"];
                if (sagUnitsValue != null && sagUnitsValue.Type != JTokenType.Null)
                {
                    SagUnits= sagUnitsValue.ToString();
                }

                JToken targetWaveTimeValue = inputObject["TargetWaveTime"];
                if (targetWaveTimeValue != null && targetWaveTimeValue.Type != JTokenType.Null)
                {
                    TargetWaveTime = ((float)targetWaveTimeValue);
                }

                JToken returnWaveCountValue = inputObject["ReturnWaveCount"];
                if (returnWaveCountValue != null && returnWaveCountValue.Type != JTokenType.Null)
                {
                    ReturnWaveCount = ((float)returnWaveCountValue);
                }

                JToken installedWaveTimeValue = inputObject["InstalledWaveTime"];
                if (installedWaveTimeValue != null && installedWaveTimeValue.Type != JTokenType.Null)
                {
                    InstalledWaveTime = ((float)installedWaveTimeValue);
                }

                JToken waveTimeUnitsValue = inputObject["WaveTimeUnits"];
                if (waveTimeUnitsValue != null && waveTimeUnitsValue.Type != JTokenType.Null)
                {
                    WaveTimeUnits = waveTimeUnitsValue.ToString();
                }

                JToken installedValueValue = inputObject["InstalledValue"];
                if (installedValueValue != null && installedValueValue.Type != JTokenType.Null)
                {
                    InstalledValue = installedValueValue.ToString();
                }

                JToken installedValueSourceValue = inputObject["InstalledValueSource"];
                if (installedValueSourceValue != null && installedValueSourceValue.Type != JTokenType.Null)
                {
                    InstalledValueSource = installedValueSourceValue.ToString();
                }

                JToken latitudeValue = inputObject["Latitude"];
                if (latitudeValue != null && latitudeValue.Type != JTokenType.Null)
                {
                    Latitude = ((double)latitudeValue);
                }

                JToken longitudeValue = inputObject["Longitude"];
                if (longitudeValue != null && longitudeValue.Type != JTokenType.Null)
                {
                    Longitude = ((double)longitudeValue);
                }

                JToken userEmailValue = inputObject["UserEmail"];
                if (userEmailValue != null && userEmailValue.Type != JTokenType.Null)
                {
                    UserEmail = userEmailValue.ToString();
                }

                JToken uIDeviceIdValue = inputObject["UIDeviceId"];
                if (uIDeviceIdValue != null && uIDeviceIdValue.Type != JTokenType.Null)
                {
                    UIDeviceId = uIDeviceIdValue.ToString();
                }

                JToken deviceNameValue = inputObject["DeviceName"];
                if (deviceNameValue != null && deviceNameValue.Type != JTokenType.Null)
                {
                    DeviceName = deviceNameValue.ToString();
                }

                JToken dynoSerialNumberValue = inputObject["DynoSerialNumber"];
                if (dynoSerialNumberValue != null && dynoSerialNumberValue.Type != JTokenType.Null)
                {
                    DynoSerialNumber = dynoSerialNumberValue.ToString();
                }

                JToken firmwareVersionValue = inputObject["FirmwareVersion"];
                if (firmwareVersionValue != null && firmwareVersionValue.Type != JTokenType.Null)
                {
                    FirmwareVersion = firmwareVersionValue.ToString();
                }

                JToken dynoLoadLimitValue = inputObject["DynoLoadLimit"];
                if (dynoLoadLimitValue != null && dynoLoadLimitValue.Type != JTokenType.Null)
                {
                    DynoLoadLimit = ((float)dynoLoadLimitValue);
                }

                JToken calibrationDueDateValue = inputObject["CalibrationDueDate"];
                if (calibrationDueDateValue != null && calibrationDueDateValue.Type != JTokenType.Null)
                {
                    CalibrationDueDate = calibrationDueDateValue.ToString();
                }

                JToken appVersionValue = inputObject["AppVersion"];
                if (appVersionValue != null && appVersionValue.Type != JTokenType.Null)
                {
                    AppVersion = appVersionValue.ToString();
                }

                JToken recordVersionValue = inputObject["RecordVersion"];
                if (recordVersionValue != null && recordVersionValue.Type != JTokenType.Null)
                {
                    // RecordVersion also passes through float. A value such as 5 or 6.5 stays
                    // exact, but 6.1 comes back as about 6.0999999.
                    RecordVersion = ((float)recordVersionValue);
                }
            }
        }

        /// <summary>
        /// Runs a select over the whole SagTensionRecord table with no filter or ORDER BY, through
        /// the caller's connection. Row order is whatever the database returns.
        /// </summary>
        public static IList<SagTensionRecord> GetSagTenRecordList(DatabaseCommands connection)
        {
            var sagTenQuery = "Select * From SagTensionRecord";
            return connection.ExecuteSqlStatementOnSagTensionRecord(sagTenQuery);
        }

        /// <summary>
        /// Creates its own DatabaseCommands instead of taking one. It calls ClearSagTensionRecords
        /// before any save, then saves the records one call at a time in list order. An empty list
        /// still runs the clear.
        /// </summary>
        public static void SaveSagTensionList(IList<SagTensionRecord> records)
        {
            DatabaseCommands dbCom = new DatabaseCommands();
            dbCom.ClearSagTensionRecords();
            foreach (var sagr in records)
            {
                dbCom.SaveSagTensionRecord(sagr);
            }
        }

        /// <summary>
        /// Writes 39 fields in the index order the string constructor reads, joined by *** with no
        /// trailing separator, so the result parses through the full 39-field layout. The last
        /// field is Helpers.Settings.RecordVersionSettings, not this record's RecordVersion, so a
        /// record read back takes the app's current record version. A text field containing ***
        /// adds a field and shifts every later index.
        /// </summary>
        public string ConvertToSettingsString()
        {
            var separator = @"***";
            return string.Format("{0}{1}{2}{3}{4}{5}{6}{7}{8}{9}{10}{11}{12}{13}{14}{15}{16}{17}{18}{19}{20}{21}{22}{23}{24}{25}{26}{27}{28}{29}{30}{31}{32}{33}{34}{35}{36}{37}{38}{39}{40}{41}{42}{43}{44}{45}{46}{47}{48}{49}{50}{51}{52}{53}{54}{55}{56}{57}{58}{59}{60}{61}{62}{63}{64}{65}{66}{67}{68}{69}{70}{71}{72}{73}{74}{75}{76}", IDNumber.ToString(), separator, ID, separator, Time, separator, Date, separator, Conductor, separator, ConductorCategory, separator, RulingSpan.ToString(), separator, TargetSpan.ToString(), separator, SpanUnits, separator, NESCLoadingDistrict, separator, LoadingDistrictStandard, separator, SagCondition, separator, DesignTemp.ToString(), separator, InstalledTemp.ToString(), separator, TempUnits, separator, WorkPoint, separator, TargetTension.ToString(), separator, InstalledTension.ToString(), separator, TensionUnits, separator, TargetSag.ToString(), separator, InstalledSag.ToString(), separator, SagUnits, separator, TargetWaveTime.ToString(), separator, ReturnWaveCount.ToString(), separator, InstalledWaveTime.ToString(), separator, WaveTimeUnits, separator, InstalledValue, separator, InstalledValueSource, separator, Latitude.ToString(), separator, Longitude.ToString(), separator, UserEmail, separator, UIDeviceId, separator, DeviceName, separator, DynoSerialNumber, separator, FirmwareVersion, separator, DynoLoadLimit.ToString(), separator, CalibrationDueDate, separator, AppVersion, separator, RalreLia.Helpers.Settings.RecordVersionSettings);
        }

        /// <summary>
        /// Builds the same 39-field line for each record and ends each line with %%%. The result
        /// ends with %%% unless the list is empty, which gives an empty string. DynoLoadLimit is
        /// formatted by string.Format rather than ToString, which gives the same current-culture
        /// text.
        /// </summary>
        public static string ConvertToSettingsString(IList<SagTensionRecord> records)
        {
            var returnString = "";
            var separator = @"***";
            var lineEnd = @"%%%";
            foreach (var r in records)
            {
                var recordLine = string.Format("{0}{1}{2}{3}{4}{5}{6}{7}{8}{9}{10}{11}{12}{13}{14}{15}{16}{17}{18}{19}{20}{21}{22}{23}{24}{25}{26}{27}{28}{29}{30}{31}{32}{33}{34}{35}{36}{37}{38}{39}{40}{41}{42}{43}{44}{45}{46}{47}{48}{49}{50}{51}{52}{53}{54}{55}{56}{57}{58}{59}{60}{61}{62}{63}{64}{65}{66}{67}{68}{69}{70}{71}{72}{73}{74}{75}{76}", r.IDNumber.ToString(), separator, r.ID, separator, r.Time, separator, r.Date, separator, r.Conductor, separator, r.ConductorCategory, separator, r.RulingSpan.ToString(), separator, r.TargetSpan.ToString(), separator, r.SpanUnits, separator, r.NESCLoadingDistrict, separator, r.LoadingDistrictStandard, separator, r.SagCondition, separator, r.DesignTemp.ToString(), separator, r.InstalledTemp.ToString(), separator, r.TempUnits, separator, r.WorkPoint, separator, r.TargetTension.ToString(), separator, r.InstalledTension.ToString(), separator, r.TensionUnits, separator, r.TargetSag.ToString(), separator, r.InstalledSag.ToString(), separator, r.SagUnits, separator, r.TargetWaveTime.ToString(), separator, r.ReturnWaveCount.ToString(), separator, r.InstalledWaveTime.ToString(), separator, r.WaveTimeUnits, separator, r.InstalledValue, separator, r.InstalledValueSource, separator, r.Latitude.ToString(), separator, r.Longitude.ToString(), separator, r.UserEmail, separator, r.UIDeviceId, separator, r.DeviceName, separator, r.DynoSerialNumber, separator, r.FirmwareVersion, separator, r.DynoLoadLimit, separator, r.CalibrationDueDate, separator, r.AppVersion, separator, RalreLia.Helpers.Settings.RecordVersionSettings);
                returnString += recordLine + lineEnd;
            }

            return returnString;
        }

        /// <summary>
        /// Sends the records in batches of recordsPerSend, one StoreRecords call per batch. It
        /// carries on after a failed batch and returns false if any call returned null or Success
        /// false. For example, 5 records with recordsPerSend 2 send after i = 1, 3 and 4, with
        /// counts 2, 2 and 1. An empty list sends nothing and returns true, while recordsPerSend 0
        /// with any records makes the modulo throw DivideByZeroException.
        /// </summary>
        public static bool SendStoredRecords(IList<SagTensionRecord> records, DotNetQuickStart dNetClient, int recordsPerSend)
        {
            var strAllRecords = ConvertToSettingsString(records);
            var success = true;
            var strRecordsToSend = "";
            // Empty entries are dropped, so recordLines[i] lines up with records[i] only while no
            // record turns into an empty line. The loop bound is records.Count, not
            // recordLines.Length.
            var recordLines = strAllRecords.Split(new string[] { "%%%" }, StringSplitOptions.RemoveEmptyEntries);
            // recordCounter counts the lines in the current batch and is passed to StoreRecords as
            // the batch size.
            var recordCounter = 0;
            for (var i = 0; i < records.Count; i++)
            {
                // The %%% removed by Split is added back, so each line in a batch, the last
                // included, keeps its terminator.
                strRecordsToSend += recordLines[i] + "%%%";
                recordCounter++;
                // A batch closes when it holds recordsPerSend lines or when the last record has
                // been added, so the final batch can be smaller.
                if ((i + 1) % recordsPerSend == 0 || (i + 1) >= records.Count)
                {
                    // Before sending, each %%% line end becomes ___ and each *** field separator
                    // becomes !!!. The lines keep their layout but use different delimiters.
                    var recordsToSend = strRecordsToSend.Replace("%%%", "___").Replace("***", "!!!");

                    // The company name from Settings and App.UUID go with every batch.
                    var results = dNetClient.DotNetSagTensionRecord.StoreRecords(RalreLia.Helpers.Settings.CompanyNameSettings, App.UUID, recordsToSend, recordCounter);

                    if (results == null || !results.Success)
                    {
                        success = false;
                    }
                    // Both accumulators reset after each send, whatever the result, so a failed
                    // batch's lines are not carried into the next one.
                    recordCounter = 0;
                    strRecordsToSend = "";
                }
            }

            return success;
        }
    }
}
