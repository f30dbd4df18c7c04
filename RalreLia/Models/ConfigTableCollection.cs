/*
 * Builds a Tolerances value from a JSON object's percentTolerance (read as double) and
 * explicitTolerance (read as int) fields; a missing or JSON-null token instead gives Tolerances
 * from its parameterless constructor.
 */
using System;
using Newtonsoft.Json.Linq;

namespace RalreLia.Models
{
    public class ConfigTableCollection
    {
        public static Tolerances DeserializeTolerances(JToken inputObject)
        {
            if (!(inputObject == null) && inputObject.Type != JTokenType.Null)
            {
                JToken input = inputObject;
                return new Tolerances(input.Value<double>("percentTolerance"), input.Value<int>("explicitTolerance"));
            }
            else
            {
                return new Tolerances();
            }
        }
    }
}
