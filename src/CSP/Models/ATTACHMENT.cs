/*
 * Maps one file attached to an incident: where it was saved, its size, type, creator and active flag.
 */
using System;

namespace CSP.Models
{
    public class ATTACHMENT
    {
        public int Id { get; set; }
        public Nullable<int> IncidentId { get; set; }
        public string FileName { get; set; }
        public string SizeInBytes { get; set; }
        public string Type { get; set; }
        public string CreatedStaff { get; set; }
        public Nullable<System.DateTime> CreatedDate { get; set; }
        public Nullable<bool> ActiveStatus { get; set; }
    }
}
