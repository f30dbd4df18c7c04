using Newtonsoft.Json.Linq;
using SQLite;
using System;
using System.Globalization;


namespace RalreLia.Models
{
    /// <summary>
    /// Rows of this type are stored by SQLite-net as the Conductor table, keyed by Reference, and
    /// are filled from the web service through DeserializeJson.
    /// </summary>
    public class Conductor
    {
        /// <summary>
        /// A cayble or conductor with properties in English Units
        /// </summary>
        /******* This is the primary key.  It is used for sorting by default. **********/
        [PrimaryKey]
        public float Reference { get; set; } = 0;
        /***************************************************************************/

        /// <summary>
        /// The name of the conductor or cable, as it would appear in a parts catalog
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// The mass, in pounds, of a 1000' length of conductor or cable.
        /// </summary>
        public float Weight { get; set; }

        /// <summary>
        /// The outer diameter, in inches of a conductor or cable.
        /// </summary>
        public float Diameter { get; set; }

        /// <summary>
        /// True if this cable qualifies as a primary conductor (Class A, B, or C)
        /// </summary>
        public bool PrimaryLine { get; set; }

        /// <summary>
        /// True if this cable qualifies as a service conductor
        /// </summary>
        public bool SecondaryLine { get; set; }

        /// <summary>
        /// True if this cable qualifies as a neutral conductor
        /// </summary>
        public bool Neutral { get; set; }

        /// <summary>
        /// True if this cable qualifies as a service conductor
        /// </summary>
        public bool Service { get; set; }

        /// <summary>
        /// True if this cable qualifies as a shield
        /// </summary>
        public bool Shield { get; set; } = false;

        /// <summary>
        /// Sort order is maintained with an index number, this is where the ISort interface stores that data
        /// </summary>
        public float Sort { get; set; } = 0;

        /// <summary>
        /// PSR Maximum Operating Tension for Primary Power Conductors
        /// </summary>
        public float PRIMAXOT { get; set; } = 0;

        /// <summary>
        /// PSR Maximum Operating Tension for Concentric Neutral Conductors
        /// </summary>
        public float SECMAXOT { get; set; } = 0;

        /// <summary>
        /// PSR Maximum Operating Tension for Neutral Conductors
        /// </summary>
        public float NEUMAXOT { get; set; } = 0;

        /// <summary>
        /// PSR Maximum Operating Tension for Service Conductors
        /// </summary>
        public float SERMAXOT { get; set; } = 0;

        /// <summary>
        /// PSR Maximum Operating Tension for Static Wires
        /// </summary>
        public float SHIMAXOT { get; set; } = 0;

        /// <summary>
        /// RTS or Rated Tensile Strength or points to RBS (Rated Breaking Strength)
        /// </summary>
        public float RBS { get; set; } = 0;

        /// <summary>
        /// As requested by customers... this allows for us to choose who made the conductor so that it can appear under
        /// that company in each of our apps.
        /// </summary>
        public string Company { get; set; }

        /// <summary>
        /// Used to determine which NESC loading districts this cable can use
        /// </summary>
        public bool Multiplex { get; set; } = false;

        /// <summary>
        /// Allows for the storage of cables that are members of a spacer-cable
        /// </summary>
        public bool SpacerCable { get; set; } = false;

        /// <summary>
        /// Allows for the storage of cables that are a messenger in spacer-cables
        /// </summary>
        public bool SpacerMessenger { get; set; } = false;

        /// <summary>
        /// Allows for the storage of cables that are a aerial-cable
        /// </summary>
        public bool AerialCable { get; set; } = false;

        /// <summary>
        /// Saves the PSR-MOT for spacer-cable members
        /// </summary>
        public float SpacerPhaseMAXOT { get; set; } = 0;

        /// <summary>
        /// Saves the PSR-MOT for spacer-cable messengers
        /// </summary>
        public float SpacerMessengerMAXOT { get; set; } = 0;

        /// <summary>
        /// Saves the PSR-MOT for aerial-cable
        /// </summary>
        public float AerialMAXOT { get; set; } = 0;

        /// <summary>
        /// True if this cable was added after the DBase was originally output
        /// </summary>
        public bool BeforeAndAfter { get; set; } = false;

        /// <summary>
        /// initiates an empty instance of a conductor
        /// </summary>
        public Conductor() { }

        /// <summary>
        /// Initiates a fully populated instance of a conductor.
        /// </summary>
        /// <param name="reference"></param>
        /// <param name="desc"></param>
        /// <param name="weight"></param>
        /// <param name="diameter"></param>
        /// <param name="primaryLine"></param>
        /// <param name="secondaryLine"></param>
        /// <param name="neutral"></param>
        /// <param name="service"></param>
        /// <param name="shield"></param>
        /// <param name="sort"></param>
        /// <param name="primaxot"></param>
        /// <param name="secmaxot"></param>
        /// <param name="neumaxot"></param>
        /// <param name="sermaxot"></param>
        /// <param name="shimaxot"></param>
        /// <param name="rbs"></param>
        /// <param name="company"></param>
        /// <param name="multiplex"></param>
        /// <param name="spacerCable"></param>
        /// <param name="spacerMessenger"></param>
        /// <param name="aerialCable"></param>
        /// <param name="spacerPhaseMaxot"></param>
        /// <param name="spacerMessengerMaxot"></param>
        /// <param name="aerialMaxot"></param>
        /// <param name="beforeAndAfter"></param>
        public Conductor(float reference, string desc, float weight, float diameter, bool primaryLine, bool secondaryLine, bool neutral, bool service, bool shield, float sort, float primaxot, float secmaxot, float neumaxot, float sermaxot, float shimaxot, float rbs, string company, bool multiplex, bool spacerCable, bool spacerMessenger, bool aerialCable, float spacerPhaseMaxot, float spacerMessengerMaxot, float aerialMaxot, bool beforeAndAfter)
        {
            Reference = reference;
            Description = desc;
            Weight = weight;
            Diameter = diameter;
            PrimaryLine = primaryLine;
            SecondaryLine = secondaryLine;
            Neutral = neutral;
            Service = service;
            Shield = shield;
            Sort = sort;
            PRIMAXOT = primaxot;
            SECMAXOT = secmaxot;
            NEUMAXOT = neumaxot;
            SERMAXOT = sermaxot;
            SHIMAXOT = shimaxot;
            RBS = rbs;
            Company = company;
            Multiplex = multiplex;
            SpacerCable = spacerCable;
            SpacerMessenger = spacerMessenger;
            AerialCable = aerialCable;
            SpacerPhaseMAXOT = spacerPhaseMaxot;
            SpacerMessengerMAXOT = spacerMessengerMaxot;
            AerialMAXOT = aerialMaxot;
            BeforeAndAfter = beforeAndAfter;
        }

        /// <summary>
        /// Fields absent from the JSON or set to null keep their current value, so defaults from
        /// the property initializers survive a partial object. A null or JSON-null input leaves
        /// every field untouched.
        /// </summary>
        public virtual void DeserializeJson(JToken inputObject)
        {
            if (!(inputObject == null) && inputObject.Type != JTokenType.Null)
            {
                // Reference is read as an int and widened to float, so a fractional reference in
                // the JSON is truncated, e.g. 12.7 becomes 12. Sag_Tension rows are later matched
                // by this whole-number reference.
                JToken referenceValue = inputObject["Reference"];
                if (!(referenceValue == null) && referenceValue.Type != JTokenType.Null)
                {
                    Reference = ((int)referenceValue);
                }
                JToken descriptionValue = inputObject["Description"];
                if (!(descriptionValue == null) && descriptionValue.Type != JTokenType.Null)
                {
                    // ToString on a string token yields the raw text. Any other token type yields
                    // its JSON text instead.
                    Description = descriptionValue.ToString();
                }
                JToken weightValue = inputObject["Weight"];
                if (!(weightValue == null) && weightValue.Type != JTokenType.Null)
                {
                    // An explicit float cast throws if the token holds text that cannot be parsed
                    // as a number, which aborts the whole catalog load.
                    Weight = ((float)weightValue);
                }
                JToken diameterValue = inputObject["Diameter"];
                if (!(diameterValue == null) && diameterValue.Type != JTokenType.Null)
                {
                    Diameter = ((float)diameterValue);
                }
                JToken primaryLineValue = inputObject["PrimaryLine"];
                if (!(primaryLineValue == null) && primaryLineValue.Type != JTokenType.Null)
                {
                    // An explicit bool cast throws if the token cannot be converted to a boolean,
                    // for example a non-boolean string.
                    PrimaryLine = ((bool)primaryLineValue);
                }
                JToken secondaryLineValue = inputObject["SecondaryLine"];
                if (!(secondaryLineValue == null) && secondaryLineValue.Type != JTokenType.Null)
                {
                    SecondaryLine = ((bool)secondaryLineValue);
                }
                JToken neutralValue = inputObject["Neutral"];
                if (!(neutralValue == null) && neutralValue.Type != JTokenType.Null)
                {
                    Neutral = ((bool)neutralValue);
                }
                JToken serviceValue = inputObject["Service"];
                if (!(serviceValue == null) && serviceValue.Type != JTokenType.Null)
                {
                    Service = ((bool)serviceValue);
                }
                JToken shieldValue = inputObject["Shield"];
                if (!(shieldValue == null) && shieldValue.Type != JTokenType.Null)
                {
                    Shield = ((bool)shieldValue);
                }
                JToken sortValue = inputObject["Sort"];
                if (!(sortValue == null) && sortValue.Type != JTokenType.Null)
                {
                    Sort = ((float)sortValue);
                }
                JToken primaxotValue = inputObject["PRIMAXOT"];
                if (!(primaxotValue == null) && primaxotValue.Type != JTokenType.Null)
                {
                    PRIMAXOT = ((float)primaxotValue);
                }
                JToken secmaxotValue = inputObject["SECMAXOT"];
                if (!(secmaxotValue == null) && secmaxotValue.Type != JTokenType.Null)
                {
                    SECMAXOT = ((float)secmaxotValue);
                }
                JToken neumaxotValue = inputObject["NEUMAXOT"];
                if (!(neumaxotValue == null) && neumaxotValue.Type != JTokenType.Null)
                {
                    NEUMAXOT = ((float)neumaxotValue);
                }
                JToken sermaxotValue = inputObject["SERMAXOT"];
                if (!(sermaxotValue == null) && sermaxotValue.Type != JTokenType.Null)
                {
                    SERMAXOT = ((float)sermaxotValue);
                }
                JToken shimaxotValue = inputObject["SHIMAXOT"];
                if (!(shimaxotValue == null) && shimaxotValue.Type != JTokenType.Null)
                {
                    SHIMAXOT = ((float)shimaxotValue);
                }
                JToken rbsValue = inputObject["RBS"];
                if (!(rbsValue == null) && rbsValue.Type != JTokenType.Null)
                {
                    RBS = ((float)rbsValue);
                }
                JToken companyValue = inputObject["Company"];
                if (!(companyValue == null) && companyValue.Type != JTokenType.Null)
                {
                    // Company stays null when the JSON omits it, and ToString below writes it empty.
                    Company = companyValue.ToString();
                }
                JToken multiplexValue = inputObject["Multiplex"];
                if (!(multiplexValue == null) && multiplexValue.Type != JTokenType.Null)
                {
                    Multiplex = ((bool)multiplexValue);
                }
                JToken spacerCableValue = inputObject["SpacerCable"];
                if (!(spacerCableValue == null) && spacerCableValue.Type != JTokenType.Null)
                {
                    SpacerCable = ((bool)spacerCableValue);
                }
                JToken spacerMessengerValue = inputObject["SpacerMessenger"];
                if (!(spacerMessengerValue == null) && spacerMessengerValue.Type != JTokenType.Null)
                {
                    SpacerMessenger = ((bool)spacerMessengerValue);
                }
                JToken aerialCableValue = inputObject["AerialCable"];
                if (!(aerialCableValue == null) && aerialCableValue.Type != JTokenType.Null)
                {
                    AerialCable = ((bool)aerialCableValue);
                }
                JToken spacerPhaseMaxotValue = inputObject["SpacerPhaseMAXOT"];
                if (!(spacerPhaseMaxotValue == null) && spacerPhaseMaxotValue.Type != JTokenType.Null)
                {
                    SpacerPhaseMAXOT = ((float)spacerPhaseMaxotValue);
                }
                JToken spacerMessengerMaxotValue = inputObject["SpacerMessengerMAXOT"];
                if (!(spacerMessengerMaxotValue == null) && spacerMessengerMaxotValue.Type != JTokenType.Null)
                {
                    SpacerMessengerMAXOT = ((float)spacerMessengerMaxotValue);
                }
                JToken aerialMaxotValue = inputObject["AerialMAXOT"];
                if (!(aerialMaxotValue == null) && aerialMaxotValue.Type != JTokenType.Null)
                {
                    AerialMAXOT = ((float)aerialMaxotValue);
                }
                JToken beforeAndAfterValue = inputObject["BeforeAndAfter"];
                if (!(beforeAndAfterValue == null) && beforeAndAfterValue.Type != JTokenType.Null)
                {
                    BeforeAndAfter = ((bool)beforeAndAfterValue);
                }
            }
        }

        /// <summary>
        /// Builds one comma-terminated line per conductor in the same field order as the
        /// constructor. Commas inside a value are replaced with a double quote so they cannot split
        /// a field, e.g. a description "2/0, ACSR" is written as 2/0" ACSR. Numbers are written with
        /// a '.' whatever the device culture; a null Description or Company is written empty.
        /// </summary>
        public override string ToString()
        {
            return Reference.ToString(CultureInfo.InvariantCulture).Replace(",", "\"") + ","
                + Description?.ToString().Replace(",", "\"") + ","
                + Weight.ToString(CultureInfo.InvariantCulture).Replace(",", "\"") + ","
                + Diameter.ToString(CultureInfo.InvariantCulture).Replace(",", "\"") + ","
                + PrimaryLine.ToString().Replace(",", "\"") + ","
                + SecondaryLine.ToString().Replace(",", "\"") + ","
                + Neutral.ToString().Replace(",", "\"") + ","
                + Service.ToString().Replace(",", "\"") + ","
                + Shield.ToString().Replace(",", "\"") + ","
                + Sort.ToString(CultureInfo.InvariantCulture).Replace(",", "\"") + ","
                + PRIMAXOT.ToString(CultureInfo.InvariantCulture).Replace(",", "\"") + ","
                + SECMAXOT.ToString(CultureInfo.InvariantCulture).Replace(",", "\"") + ","
                + NEUMAXOT.ToString(CultureInfo.InvariantCulture).Replace(",", "\"") + ","
                + SERMAXOT.ToString(CultureInfo.InvariantCulture).Replace(",", "\"") + ","
                + SHIMAXOT.ToString(CultureInfo.InvariantCulture).Replace(",", "\"") + ","
                + RBS.ToString(CultureInfo.InvariantCulture).Replace(",", "\"") + ","
                + Company?.ToString().Replace(",", "\"") + ","
                + Multiplex.ToString().Replace(",", "\"") + ","
                + SpacerCable.ToString().Replace(",", "\"") + ","
                + SpacerMessenger.ToString().Replace(",", "\"") + ","
                + AerialCable.ToString().Replace(",", "\"") + ","
                + SpacerPhaseMAXOT.ToString(CultureInfo.InvariantCulture).Replace(",", "\"") + ","
                + SpacerMessengerMAXOT.ToString(CultureInfo.InvariantCulture).Replace(",", "\"") + ","
                + AerialMAXOT.ToString(CultureInfo.InvariantCulture).Replace(",", "\"") + ","
                + BeforeAndAfter.ToString().Replace(",", "\"") + ",";
        }
    }
}
