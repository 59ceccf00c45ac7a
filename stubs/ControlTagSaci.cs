// Stand-in for the session tag that the outside platform hands to the storage.
using System;

namespace SaciEntities.Sessions.Etc
{
    public class ControlTagSaci
    {
        public Guid GuidDSL { get; set; }
        /// <summary>
        /// The DSL's time zone, an id that TimeZoneInfo.FindSystemTimeZoneById takes.
        /// </summary>
        public string timeZone { get; set; }
    }
}
