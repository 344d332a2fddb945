/*
 * Holds plain data about installed updates: a format version string that defaults to "1.0.0", and
 * a dictionary of HistoryItem entries, each with an Id, a version string and an install time.
 */
namespace DRAVEVIO.Robotics.Tpu.Shell.Update
{
    using System;
    using System.Collections.Generic;

    public class UpdateHistory
    {
        public UpdateHistory()
        {
            Version = "1.0.0";
            // The dictionary starts empty, so it is non-null unless the setter replaces it.
            History = new Dictionary<string, HistoryItem>();
        }

        public string Version { get; set; }
        public Dictionary<string, HistoryItem> History { get; set; }
    }

    public class HistoryItem
    {
        public string Id { get; set; }
        public string Version { get; set; }
        public DateTime InstallDate { get; set; }
    }
}
