/*
 * A reply to send for an incident: its recipients, subject, body and the reference code of its
 * uploaded attachments.
 */
namespace CSP.Models
{
    public class MailReply
    {
        public string incidentId { get; set; }
        public string refCode { get; set; }
        public string subject { get; set; }
        public string to { get; set; }
        public string cc { get; set; }
        public string bcc { get; set; }
        public string body { get; set; }
    }
}
