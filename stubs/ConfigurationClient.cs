// Stand-in for the remote configuration service and its client: serves the settings of the
// configuration.json that lies beside the running program.
using System;
using System.IO;
using Newtonsoft.Json.Linq;

namespace SaciReferences.ConfigurationServices
{
    public class ConfigurationClient
    {
        /// <summary>
        /// The value at application › section › key as its plain .NET value (text gives string, a
        /// whole number long), or null where any level is missing.
        /// </summary>
        public object GetValue(string application, string section, string key)
        {
            JObject settings = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "configuration.json")));
            return (settings[application]?[section]?[key] as JValue)?.Value;
        }
    }
}
