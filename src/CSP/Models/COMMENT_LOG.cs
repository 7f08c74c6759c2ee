/*
 * Maps one staff comment on an incident, with its text, extra info and active flag. The nullable
 * columns let a row exist without an incident, a date or a status.
 */
using System;

namespace CSP.Models
{
    public class COMMENT_LOG
    {
        public int ID { get; set; }
        public Nullable<int> IncidentId { get; set; }
        public string StaffId { get; set; }
        public Nullable<System.DateTime> CreatedDate { get; set; }
        public Nullable<bool> ActiveStatus { get; set; }
        public string Comment { get; set; }
        public string OtherInfo { get; set; }
    }
}
