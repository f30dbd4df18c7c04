/*
 * Turns a JSON array into a list of Conductor objects in array order, filling each one through
 * Conductor.DeserializeJson; a token that is not a JArray makes the cast throw.
 */
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace RalreLia.Models
{
    public static class ConductorCollection
    {
        public static IList<Conductor> DeserializeJson(JToken inputObject)
        {
            IList<Conductor> conductorsArrayList = new List<Conductor>();

            foreach (JToken conductorObject in ((JArray)inputObject))
            {
                Conductor conductor = new Conductor();
                conductor.DeserializeJson(conductorObject);

                conductorsArrayList.Add(conductor);
            }

            return conductorsArrayList;
        }
    }
}
