/*
 * Returns a message preview as both a plain body and an HTML body.
 */
using System.Web;

namespace CSP.Models
{
    public class PreviewMsgResponse
    {
        public string body { get; set; }
        public string htmlBody { get; set; }
    }
}
