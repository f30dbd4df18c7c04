/*
 * Carries two flags, ChangePassword and Manager, and can fill them from a Json.NET token.
 * DeserializeJson leaves a flag unchanged when its key is missing or holds null, so constructor or
 * default values survive partial input.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RalreLia.Models
{
    public class ChangePassword_Manager
    {
        public bool ChangePassword { get; set; }
        public bool Manager { get; set; }
        public ChangePassword_Manager() { }
        public ChangePassword_Manager(bool changePassword, bool manager)
        {
            this.ChangePassword = changePassword;
            this.Manager = manager;
        }
        public virtual void DeserializeJson(JToken inputObject)
        {
            if ((inputObject != null) && !(inputObject.Type == JTokenType.Null))
            {
                JToken changePasswordValue = inputObject["ChangePassword"];
                if ((changePasswordValue != null) && !(changePasswordValue.Type == JTokenType.Null))
                {
                    // The explicit bool cast throws when the token holds a value Json.NET cannot
                    // convert to bool, such as a nested object.
                    this.ChangePassword = ((bool)changePasswordValue);
                }
                JToken managerValue = inputObject["Manager"];
                if ((managerValue != null) && !(managerValue.Type == JTokenType.Null))
                {
                    this.Manager = ((bool)managerValue);
                }
            }
        }
    }
}
