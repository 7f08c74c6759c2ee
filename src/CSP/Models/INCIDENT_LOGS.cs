/*
 * Maps one e-mail logged against an incident. It holds the sender, recipient lists, subject,
 * direction, stored message file path, creating staff and active flag.
 */
using System;

namespace CSP.Models
{
    public class INCIDENT_LOGS
    {
        public int ID { get; set; }
        /// <summary>
        /// Links to an INCIDENT Id with no navigation property, so joins must be written
        /// explicitly.
        /// </summary>
        public Nullable<int> IncidentId { get; set; }
        public string EmailSender { get; set; }
        public string EmailTo { get; set; }
        public string EmailCC { get; set; }
        public string EmailBCC { get; set; }
        public Nullable<System.DateTime> CreatedDate { get; set; }
        public string CreatedStaffId { get; set; }
        public string MSGFilePath { get; set; }
        public string BaseEmailSubject { get; set; }
        public string EmailSenderName { get; set; }
        public string EmailDirection { get; set; }
        public Nullable<bool> ActiveStatus { get; set; }
    }
}
