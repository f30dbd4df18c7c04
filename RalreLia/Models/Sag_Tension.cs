/*
 * Holds one sag and tension record that is stored in SQLite keyed by its hash bytes. It is filled
 * either through the full constructor or from a JSON token, and written out as one CSV line.
 * DeserializeJson copies only the keys that are present with non-null values, so it can layer JSON
 * over an existing object. ToString then formats every property in a fixed column order and calls
 * ConvertByteArrayToString to turn the key into hex. The string indexer reads any public property
 * by name through reflection.
 */
using System;
using System.Globalization;
using System.Text;
using SQLite;
using Xamarin.Forms;

namespace RalreLia.Models
{
    public class Sag_Tension
    {
        /// <summary>
        /// Id is an ordinary column here; the SQLite key is HashByte, so two rows may share an Id
        /// but not the same hash bytes.
        /// </summary>
        public int Id { get; set; }
        public float ConductorReference { get; set; }
        public string LoadingZone { get; set; }
        public float RulingSpan { get; set; }
        public float Temperature { get; set; }
        public float InitialSag { get; set; }
        public float InitialTension { get; set; }
        public float FinalSag { get; set; }
        public float FinalTension { get; set; }
        /// <summary>
        /// Ice, Wind and K are the only values written to the CSV with exactly two decimals, so 0.5
        /// becomes 0.50, while the other floats keep their default invariant form.
        /// </summary>
        public float Ice { get; set; }
        public float Wind { get; set; }
        public float K { get; set; }
        public bool BeforeAttachment { get; set; }
        public bool AfterAttachment { get; set; }
        public int Standard { get; set; }
        /// <summary>
        /// Primary key for the SQLite table; ToString also renders it as hex, so it must be
        /// non-null before the record is exported.
        /// </summary>
        [PrimaryKey]
        public byte[] HashByte { get; set; }

        /// <summary>
        /// Parameterless constructor lets SQLite-net and other code create an instance first and
        /// then set its properties one by one.
        /// </summary>
        public Sag_Tension()
        {
            
        }

        /// <summary>
        /// Sets every property in one call, taking them in the same order as the CSV columns that
        /// ToString writes.
        /// </summary>
        public Sag_Tension(int id, float conductorReference, string loadingZone, float rulingSpan, float temperature, 
            float initialSag, float initialTension, float finalSag, float finalTension, float ice, float wind, float k, 
            bool beforeAttachment, bool afterAttachment, int standard, byte[] hashByte)
        {
            Id = id;
            ConductorReference = conductorReference;
            LoadingZone = loadingZone;
            RulingSpan = rulingSpan;
            Temperature = temperature;
            InitialSag = initialSag;
            InitialTension = initialTension;
            FinalSag = finalSag;
            FinalTension = finalTension;
            Ice = ice;
            Wind = wind;
            K = k;
            BeforeAttachment = beforeAttachment;
            AfterAttachment = afterAttachment;
            Standard = standard;
            HashByte = hashByte;
        }

        /// <summary>
        /// Overwrites only the properties whose key is present and not JSON null, so absent keys
        /// keep their current values, and a null or JSON-null input leaves the object untouched. It
        /// is virtual so a derived type can read more keys.
        /// </summary>
        public virtual void DeserializeJson(Newtonsoft.Json.Linq.JToken inputObject)
        {
            if (inputObject ==null || inputObject.Type == Newtonsoft.Json.Linq.JTokenType.Null)
                return;

            var idVar = inputObject["Id"];
            if(idVar != null && idVar.Type != Newtonsoft.Json.Linq.JTokenType.Null)
                Id = (int)idVar;

            var conductorReferenceVar = inputObject["ConductorReference"];
            // The token is converted to int first and only then widened to float for storage.
            if (conductorReferenceVar != null && conductorReferenceVar.Type != Newtonsoft.Json.Linq.JTokenType.Null)
                ConductorReference = (int)conductorReferenceVar;

            var loadingZoneVar = inputObject["LoadingZone"];
            if (loadingZoneVar != null && loadingZoneVar.Type != Newtonsoft.Json.Linq.JTokenType.Null)
                LoadingZone = loadingZoneVar.ToString();

            var rulingSpanVar = inputObject["RulingSpan"];
            if (rulingSpanVar != null && rulingSpanVar.Type != Newtonsoft.Json.Linq.JTokenType.Null)
                RulingSpan = (float)rulingSpanVar;

            var temperatureVar = inputObject["Temperature"];
            if (temperatureVar != null && temperatureVar.Type != Newtonsoft.Json.Linq.JTokenType.Null)
                Temperature = (float)temperatureVar;

            var initialSagVar = inputObject["InitialSag"];
            if (initialSagVar != null && initialSagVar.Type != Newtonsoft.Json.Linq.JTokenType.Null)
                InitialSag = (float)initialSagVar;

            var initialTensionVar = inputObject["InitialTension"];
            if (initialTensionVar != null && initialTensionVar.Type != Newtonsoft.Json.Linq.JTokenType.Null)
                InitialTension = (float)initialTensionVar;

            var finalSagVar = inputObject["FinalSag"];
            if (finalSagVar != null && finalSagVar.Type != Newtonsoft.Json.Linq.JTokenType.Null)
                FinalSag = (float)finalSagVar;

            var finalTensionVar = inputObject["FinalTension"];
            if (finalTensionVar != null && finalTensionVar.Type != Newtonsoft.Json.Linq.JTokenType.Null)
                FinalTension= (float)finalTensionVar;

            var iceVar = inputObject["Ice"];
            if (iceVar != null && iceVar.Type != Newtonsoft.Json.Linq.JTokenType.Null)
                Ice = (float)iceVar;

            var windVar = inputObject["Wind"];
            if (windVar != null && windVar.Type != Newtonsoft.Json.Linq.JTokenType.Null)
                Wind = (float)windVar;

            var kVar = inputObject["K"];
            if (kVar != null && kVar.Type != Newtonsoft.Json.Linq.JTokenType.Null)
                K = (float)kVar;

            var beforeAttachmentVar = inputObject["BeforeAttachment"];
            if (beforeAttachmentVar != null && beforeAttachmentVar.Type != Newtonsoft.Json.Linq.JTokenType.Null)
                BeforeAttachment = (bool)beforeAttachmentVar;

            var afterAttachmentVar = inputObject["AfterAttachment"];
            if (afterAttachmentVar != null && afterAttachmentVar.Type != Newtonsoft.Json.Linq.JTokenType.Null)
                AfterAttachment = (bool)afterAttachmentVar;

            var standardVar = inputObject["Standard"];
            if(standardVar != null && standardVar.Type != Newtonsoft.Json.Linq.JTokenType.Null)
                Standard = (int)standardVar;

            var hashByteVar = inputObject["HashByte"];
            // A token that already holds bytes is taken as is, and a string token is read as
            // base64.
            if (hashByteVar != null && hashByteVar.Type != Newtonsoft.Json.Linq.JTokenType.Null)
                HashByte = (byte[])hashByteVar;
        }

        // No commas: String to be exported for CSV file
        public override string ToString()
        {
            // Every field has commas swapped for double quotes so the value cannot split the CSV
            // line; numbers are written with a '.' whatever the device culture. The line ends with
            // a trailing comma.
            return Id.ToString().Replace(",", "\"") + ","
                + ConductorReference.ToString(CultureInfo.InvariantCulture).Replace(",", "\"") + ","
                + LoadingZone.ToString().Replace(",", "\"") + ","
                + RulingSpan.ToString(CultureInfo.InvariantCulture).Replace(",", "\"") + ","
                + Temperature.ToString(CultureInfo.InvariantCulture).Replace(",", "\"") + ","
                + InitialSag.ToString(CultureInfo.InvariantCulture).Replace(",", "\"") + ","
                + InitialTension.ToString(CultureInfo.InvariantCulture).Replace(",", "\"") + ","
                + FinalSag.ToString(CultureInfo.InvariantCulture).Replace(",", "\"") + ","
                + FinalTension.ToString(CultureInfo.InvariantCulture).Replace(",", "\"") + ","
                + String.Format(CultureInfo.InvariantCulture, "{0:0.00}", Ice).Replace(",", "\"") + ","
                + String.Format(CultureInfo.InvariantCulture, "{0:0.00}", Wind).Replace(",", "\"") + ","
                + String.Format(CultureInfo.InvariantCulture, "{0:0.00}", K).Replace(",", "\"") + ","
                + BeforeAttachment.ToString().Replace(",", "\"") + ","
                + AfterAttachment.ToString().Replace(",", "\"") + ","
                + Standard.ToString().Replace(",", "\"") + ","
                + ConvertByteArrayToString(HashByte, true).Replace(",", "\"") + ",";

        }

        /// <summary>
        /// Writes each byte as two hex digits after a 0x prefix, so {10, 255} gives 0x0AFF in upper
        /// case or 0x0aff in lower case. An empty array gives just 0x, and a null array throws when
        /// its Length is read.
        /// </summary>
        public static string ConvertByteArrayToString(byte[] bytes, bool upperCase)
        {
            // The capacity is two characters per byte, the exact size of the hex digits without
            // the prefix.
            StringBuilder sb = new StringBuilder(bytes.Length * 2);
            for (int i = 0; i < bytes.Length; i++)
                sb.Append(bytes[i].ToString(upperCase ? "X2" : "x2"));
            return "0x" + sb.ToString();
        }

        /// <summary>
        /// Looks up a public instance property by its exact name and returns its value boxed, so
        /// this["Temperature"] gives a float as object. An unknown name makes GetProperty return
        /// null, so the following GetValue call throws.
        /// </summary>
        public object this[String propertyName]
        {
            get
            {
                return typeof(Sag_Tension).GetProperty(propertyName).GetValue(this, null);
            }
        }
    }
}
