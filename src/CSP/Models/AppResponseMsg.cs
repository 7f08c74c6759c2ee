/*
 * Carries the result of a mail operation back to its caller: a status code and message, plus the
 * mail's file path, sender, recipient lists, HTML body, direction and linked incident.
 */
using System.Web;

namespace CSP.Models
{
    public class AppResponseMsg
    {
        public string responseString { get; set; }
        public int responseCode { get; set; }
        public string filePath { get; set; }
        public string mailSubject { get; set; }
        /// <summary>
        /// Only code in this assembly can set senderName; other assemblies can only read it.
        /// </summary>
        public string senderName { get; internal set; }
        public string SenderEmailAddress { get; set; }
        public int incidentId { get; set; }
        public string toList { get; set; }
        public string ccList { get; set; }
        public string bccList { get; set; }
        public string CreatedStaffId { get; set; }
        public string htmlBody { get; set; }
        public string emailDirection { get; set; }
    }
}
