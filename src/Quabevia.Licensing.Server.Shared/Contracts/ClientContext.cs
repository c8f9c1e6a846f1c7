/*
 * Carries a client's entitlement key/value pairs plus the names of the two keys whose values
 * identify the user and the machine. The identifier getters return values only while IsValid
 * holds, so callers get null instead of a KeyNotFoundException. JsonIgnore keeps these derived
 * members out of Json.NET output.
 */
using System;
using System.Collections.Generic;

namespace Quabevia.Licensing.Server.Shared.Contracts
{
    public class ClientContext
    {
        public IDictionary<string, string> EntitlementContext { get; set; }

        public string UserIdentifierKey { get; set; }

        public string MachineIdentifierKey { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public string UserIdentifier
        {
            get
            {
                if (IsValid != true)
                {
                    return null;
                }

                return EntitlementContext[UserIdentifierKey];
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public string MachineIdentifier
        {
            get
            {
                if (IsValid != true)
                {
                    return null;
                }

                return EntitlementContext[MachineIdentifierKey];
            }
        }

        /// <summary>
        /// Leaves every property null, so IsValid stays false until the dictionary and both keys
        /// are set.
        /// </summary>
        public ClientContext()
        {
        }

        public ClientContext(string userIdentifierKey, string userIdentifierValue, string machineIdentifierKey, string machineIdentifierValue)
        {
            this.UserIdentifierKey = userIdentifierKey;
            this.MachineIdentifierKey = machineIdentifierKey;
            // The initializer calls Add, so equal keys throw ArgumentException and a null key
            // throws ArgumentNullException.
            this.EntitlementContext = new Dictionary<string, string>() { { userIdentifierKey, userIdentifierValue }, { machineIdentifierKey, machineIdentifierValue } };
        }

        public ClientContext(string userIdentifierKey, string machineIdentifierKey, IDictionary<string, string> keyValues)
        {
            this.UserIdentifierKey = userIdentifierKey;
            this.MachineIdentifierKey = machineIdentifierKey;
            // Copies keyValues into a case-sensitive dictionary, so later edits to the caller's
            // dictionary do not reach this context.
            this.EntitlementContext = new Dictionary<string, string>(keyValues);
        }

        /// <summary>
        /// The two key names are compared ignoring case, so "User" and "user" make the context
        /// invalid even though the dictionary can hold both.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool IsValid => EntitlementContext != null
            && EntitlementContext.Count > 0
            && string.IsNullOrWhiteSpace(UserIdentifierKey) == false
            && string.IsNullOrWhiteSpace(MachineIdentifierKey) == false
            && string.Compare(UserIdentifierKey, MachineIdentifierKey, StringComparison.OrdinalIgnoreCase) != 0
            && EntitlementContext.TryGetValue(UserIdentifierKey, out var userIdentifierValue)
            && string.IsNullOrWhiteSpace(userIdentifierValue) == false
            && EntitlementContext.TryGetValue(MachineIdentifierKey, out var machineIdentifierValue)
            && string.IsNullOrWhiteSpace(machineIdentifierValue) == false;
    }
}
