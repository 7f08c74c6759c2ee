/*
 * Maps one support incident opened from a base e-mail. It holds the incident's status, type,
 * category, remarks and creator, plus the original sender and subject.
 */
using System;

namespace CSP.Models
{
    public class INCIDENT
    {
        public int Id { get; set; }
        public string BaseEmail { get; set; }
        public string Status { get; set; }
        public string Type { get; set; }
        public string Category { get; set; }
        public string Remarks { get; set; }
        /// <summary>
        /// Nullable, so readers must handle rows where it is unset as well as true and false.
        /// </summary>
        public Nullable<bool> HasAttachments { get; set; }
        public string CreatedStaff { get; set; }
        public Nullable<System.DateTime> CreatedDate { get; set; }
        public string BaseEmailSender { get; set; }
        public string BaseEmailSubject { get; set; }
    }
}
