/*
 * Maps one file uploaded for a reply mail, kept under the reply's reference code until it is sent
 * or discarded.
 */
using System;

namespace CSP.Models
{
    public class ATTACHMENTS_TEMP
    {
        public int Id { get; set; }
        public Nullable<int> IncidentId { get; set; }
        public string RefCode { get; set; }
        public string FileName { get; set; }
        public string SizeInBytes { get; set; }
        public string CreatedStaff { get; set; }
        public Nullable<System.DateTime> CreatedDate { get; set; }
        public Nullable<bool> ActiveStatus { get; set; }
    }
}
