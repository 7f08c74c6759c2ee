/*
 * Holds incident counts for all time and for a week, each split into closed, queued and hold.
 */
namespace CSP.Models
{
    /// <summary>
    /// The counts are plain ints that default to zero, so an unset figure reads as no incidents.
    /// </summary>
    public class IncStat
    {
        public int CountAll { get; set; }
        public int CountAllClosed { get; set; }
        public int CountAllQueued { get; set; }
        public int CountAllHold { get; set; }
        public int CountWeek { get; set; }
        public int CountWeekClosed { get; set; }
        public int CountWeekQueued { get; set; }
        public int CountWeekHold { get; set; }
    }
}
