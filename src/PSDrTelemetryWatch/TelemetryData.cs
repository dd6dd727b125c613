/*
 * One tracked device entry as stored in the registry JSON: its name, when it was last updated, and
 * how many updates it has had.
 */
using System;

namespace PSDrTelemetryWatch
{
    [Serializable]
    public class TelemetryData
    {
        public string DeviceName { get; set; }
        public DateTime LastUpdatedTime { get; set; }
        public int NoOfUpdates { get; set; }
    }
}
