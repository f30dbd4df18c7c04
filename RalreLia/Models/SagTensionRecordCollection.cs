/*
 * Static helpers turn JSON replies into a BooleanMessage or into a list of SagTensionRecord
 * objects.
 */
using Microsoft.Rest;
using Microsoft.Rest.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;


namespace RalreLia.Models
{
    //==============Recorded Data ======================================================================================================
    public class SagTensionRecordCollection
    {
        /// <summary>
        /// A null or JSON-null token yields Success false with the message "Parsing Error".
        /// Otherwise Success and Message are read from the token's keys.
        /// </summary>
        public static BooleanMessage DeserializeBooleanMessage(JToken inputObject)
        {
            if (inputObject != null && inputObject.Type != JTokenType.Null)
            {
                return new BooleanMessage(inputObject.Value<bool>("Success"), inputObject.Value<string>("Message"));
            }

            return new BooleanMessage()
            {
                Success = false,
                Message = "Parsing Error"
            };
        }

        /// <summary>
        /// The token must be a JArray. Each element fills a record made by the parameterless
        /// constructor, so keys missing from the element keep NaN, empty or Settings defaults.
        /// </summary>
        public static List<SagTensionRecord> DeserializeSagTensionRecordList(JToken inputObject)
        {
            var returnList = new List<SagTensionRecord>();
            foreach (var subinput in ((JArray)inputObject))
            {
                var str = new SagTensionRecord();
                str.DeserializeJson(subinput);
                returnList.Add(str);
            }

            return returnList;
        }
    }
}
