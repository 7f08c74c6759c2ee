// CSP's e-mail jobs through HTTP as the browser calls them, on a .msg made with MsgKit and an .eml
// written by hand; the SMTP stand-in prints what it receives to .run/smtp.log.
using MsgKit;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace CSP.Tests
{
    /// <summary>
    /// Each test signs in and builds its own incident from a fresh message with a GUID subject,
    /// then follows files on disk and rows in the database back to that incident.
    /// </summary>
    public class MailTests
    {
        /// <summary>
        /// Saved messages land in this folder; one test also writes an .eml into it directly to
        /// preview it.
        /// </summary>
        const string MsgFolder = "/tmp/csp/msg/";

        /// <summary>
        /// Builds an Outlook .msg in memory with MsgKit, with one To, one Cc, one Bcc and both text
        /// and HTML bodies, each carrying the subject.
        /// </summary>
        static byte[] Msg(string subject)
        {
            Email email = new Email(new Sender("ann@example.com", "Ann Sender"), subject);
            email.Recipients.AddTo("to@example.com", "To");
            email.Recipients.AddCc("cc@example.com", "Cc");
            email.Recipients.AddBcc("bcc@example.com", "Bcc");
            email.BodyText = "text " + subject;
            email.BodyHtml = "<p>html " + subject + "</p>";
            using (MemoryStream stream = new MemoryStream())
            {
                email.Save(stream);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Writes an .eml by hand: CRLF-separated headers, a blank line, then an HTML body only. It
        /// has no Bcc header and no text part, so the eml checks leave those out.
        /// </summary>
        static byte[] Eml(string subject)
        {
            return Encoding.UTF8.GetBytes("From: Ann Sender <ann@example.com>\r\nTo: To <to@example.com>\r\nCc: Cc <cc@example.com>\r\nSubject: " +
                subject + "\r\nMIME-Version: 1.0\r\nContent-Type: text/html\r\n\r\n<p>html " + subject + "</p>\r\n");
        }

        static byte[] Mail(string file, string subject)
        {
            // Only names ending in .eml give an .eml; any other name gives a .msg.
            return file.EndsWith(".eml") ? Eml(subject) : Msg(subject);
        }

        /// <summary>
        /// Returns the pattern's first capture as an int. If nothing matches, the assertion fails
        /// first and shows the whole answer.
        /// </summary>
        static int Number(string pattern, string answer)
        {
            Match match = Regex.Match(answer, pattern);
            Assert.True(match.Success, answer);
            return int.Parse(match.Groups[1].Value);
        }

        // Signs in and makes an incident from a dragged .msg or .eml, as the browser does.
        static Site Incident(string subject, out JObject mail, out int id, string file = "mail.msg")
        {
            Site site = Site.SignedIn();
            // SaveOutlookMsg answers the parsed mail fields as JSON. SaveNewIncident is then sent
            // only Status and direction, yet the incident gets the mail's sender and subject, so
            // the upload must come first and in the same session.
            mail = JObject.Parse(site.PostFile("IncidentServices/SaveOutlookMsg", file, Mail(file, subject)));
            id = Number(@"^Incident ID: (\d+) Saved !$", site.Post("IncidentServices/SaveNewIncident",
                new Dictionary<string, string> { { "Status", "Open" }, { "direction", "in" } }));
            return site;
        }

        // Logs an incoming .msg or .eml against the session's incident, the one just made; answers the log's file.
        static string Log(Site site, string subject, string file = "reply.msg")
        {
            // The log's id is parsed from the answer and used to look up the file path stored for
            // it.
            int log = Number(@"^IncidentLogID: (\d+) Saved !$", site.PostFile("IncidentServices/SaveOutlookMsgForLogging",
                file, Mail(file, subject), new Dictionary<string, string> { { "EmailDirection", "in" } }));
            return (string)Site.Scalar("SELECT MSGFilePath FROM INCIDENT_LOGS WHERE ID = @p0", log);
        }

        [Fact]
        public void NewIncidentFromOutlookMessage()
        {
            string subject = "new " + Guid.NewGuid();
            Incident(subject, out JObject mail, out int id);
            Assert.Equal(subject, (string)mail["mailSubject"]);
            Assert.Equal("ann@example.com", (string)mail["SenderEmailAddress"]);
            Assert.Equal("Ann Sender", (string)mail["senderName"]);
            // Addresses are listed as "Name <address>", one per field here.
            Assert.Equal("To <to@example.com>|Cc <cc@example.com>|Bcc <bcc@example.com>", mail["toList"] + "|" + mail["ccList"] + "|" + mail["bccList"]);
            Assert.Equal("<p>html " + subject + "</p>", (string)mail["htmlBody"]);
            string file = (string)mail["filePath"];
            Assert.StartsWith(MsgFolder, file);
            Assert.True(File.Exists(file));
            // CONCAT puts both columns in one comparison, and the subject condition ties the row
            // to this test.
            Assert.Equal("ann@example.com|Ann Sender", Site.Scalar("SELECT CONCAT(BaseEmail, '|', BaseEmailSender) FROM INCIDENTS WHERE Id = @p0 AND BaseEmailSubject = @p1", id, subject));
            // Making the incident also logs the first mail as incoming, with the same file path
            // the upload answered.
            Assert.Equal(file, Site.Scalar("SELECT MSGFilePath FROM INCIDENT_LOGS WHERE IncidentId = @p0 AND EmailDirection = 'in'", id));
        }

        [Fact]
        public void LogsMessageAndAnswersReplyInfo()
        {
            Site site = Incident("first " + Guid.NewGuid(), out JObject mail, out int id);
            string subject = "later " + Guid.NewGuid();
            string file = Log(site, subject);
            Assert.Equal(id, Site.Scalar("SELECT IncidentId FROM INCIDENT_LOGS WHERE MSGFilePath = @p0 AND BaseEmailSubject = @p1", file, subject));
            // The reply goes to the first sender's bare address, and its body greets that sender
            // by name. The subject is the later log's, so the reply follows the latest logged
            // mail.
            JObject reply = JObject.Parse(site.Get("IncidentServices/GetMailReplyInfoToReplyByIncidentId?incidentId=" + id));
            Assert.Equal("ann@example.com|Cc <cc@example.com>|Bcc <bcc@example.com>|" + subject + "|Dear Ann Sender, ",
                string.Join("|", reply["to"], reply["cc"], reply["bcc"], reply["subject"], reply["body"]));
        }

        [Fact]
        public void IncidentAndLogFromEml()
        {
            string subject = "eml " + Guid.NewGuid();
            Site site = Incident(subject, out JObject mail, out int id, "mail.eml");
            // The HTML body is trimmed, so surrounding whitespace is not part of the comparison.
            Assert.Equal(subject + "|ann@example.com|Ann Sender|To <to@example.com>|Cc <cc@example.com>|<p>html " + subject + "</p>",
                string.Join("|", mail["mailSubject"], mail["SenderEmailAddress"], mail["senderName"], mail["toList"], mail["ccList"], ((string)mail["htmlBody"]).Trim()));
            Assert.EndsWith(".eml", (string)mail["filePath"]);
            string file = Log(site, "later " + subject, "reply.eml");
            // For an eml log, EmailTo is stored in the "Name <address>" form.
            Assert.Equal(id + "|ann@example.com|To <to@example.com>", Site.Scalar("SELECT CONCAT(IncidentId, '|', EmailSender, '|', EmailTo) FROM INCIDENT_LOGS WHERE MSGFilePath = @p0 AND BaseEmailSubject = @p1", file, "later " + subject));
            // The preview is asked for by the stored file path.
            Assert.Contains("<p>html later " + subject + "</p>", (string)JObject.Parse(site.Get("IncidentServices/PreviewIncidentLogMsg?path=" + file))["htmlBody"]);
        }

        [Fact]
        public void PreviewsLoggedMsgAndEml()
        {
            string subject = "preview " + Guid.NewGuid();
            Site site = Incident(subject, out JObject mail, out int id);
            JObject msg = JObject.Parse(site.Get("IncidentServices/PreviewIncidentLogMsg?path=" + Log(site, subject)));
            // The text body is trimmed before comparing; the HTML body is compared as it comes.
            Assert.Equal("text " + subject, ((string)msg["body"]).Trim());
            Assert.Equal("<p>html " + subject + "</p>", (string)msg["htmlBody"]);
            string eml = MsgFolder + Guid.NewGuid() + ".eml";
            // A multipart/alternative eml with a plain part and an HTML part, written straight
            // into the folder without an upload. The preview must split its two parts into body
            // and htmlBody.
            File.WriteAllText(eml, "From: Bob <bob@example.com>\r\nTo: csp@localhost\r\nSubject: eml\r\nMIME-Version: 1.0\r\n" +
                "Content-Type: multipart/alternative; boundary=b\r\n\r\n--b\r\nContent-Type: text/plain\r\n\r\nplain eml\r\n" +
                "--b\r\nContent-Type: text/html\r\n\r\n<p>html eml</p>\r\n--b--\r\n");
            JObject preview = JObject.Parse(site.Get("IncidentServices/PreviewIncidentLogMsg?path=" + eml));
            Assert.Equal("plain eml|<p>html eml</p>", preview["body"] + "|" + preview["htmlBody"]);
        }

        [Fact]
        public void OpensCopyOfLoggedMessage()
        {
            Site site = Incident("open " + Guid.NewGuid(), out JObject mail, out int id);
            string file = (string)mail["filePath"];
            Assert.Equal("Opened", site.Get("IncidentServices/OpenIncidentLogMsg?IncidentId=" + id + "&path=" + file));
            // The copy goes to /tmp/csp/temp/ under the current month number, for example 3 for
            // March, named after the original with "_" and a suffix. Single expects exactly one
            // such copy.
            Assert.Single(Directory.GetFiles("/tmp/csp/temp/" + DateTime.Now.Month, Path.GetFileNameWithoutExtension(file) + "_*.msg"));
        }

        [Fact]
        public void SendsReplyWithAttachment()
        {
            Site site = Incident("send " + Guid.NewGuid(), out JObject mail, out int id);
            // The ref code is read from the view page's script variable. "RE: " plus that code
            // gives a subject that can be found in the SMTP log.
            string refCode = Regex.Match(site.Get("App/IncidentView/" + id), @"var refCode = '(\d+)'").Groups[1].Value, subject = "RE: " + refCode;
            byte[] note = Encoding.ASCII.GetBytes("attached " + refCode);
            // The attachment is uploaded under the ref code before sending, so the send picks it
            // up by that code.
            Assert.Equal("ok", site.PostFile("TestServices/UploadMailAttachments", "note.txt", note,
                new Dictionary<string, string> { { "IncidentId", id.ToString() }, { "AttachmentRef", refCode } }));
            // These property names are posted as a JSON body, not as form fields.
            JObject item = new JObject { ["incidentId"] = id.ToString(), ["refCode"] = refCode, ["to"] = "ann@example.com",
                ["cc"] = "Cc <cc@example.com>", ["bcc"] = "", ["subject"] = subject, ["body"] = "<p>Dear Ann Sender, </p>" };
            HttpResponseMessage answer = site.Send(HttpMethod.Post, "IncidentServices/SendMailViaApp", new StringContent(item.ToString(), Encoding.UTF8, "application/json"));
            int log = Number(@"^Mail Sent ! IncidentLogID: (\d+) Saved !$", answer.Content.ReadAsStringAsync().Result);
            // The sent copy is stored as an .eml in a folder named by incident, ref code and staff
            // 10001, and exactly one is expected there.
            string copy = Assert.Single(Directory.GetFiles(MsgFolder + id + "_" + refCode + "_10001", "*.eml"));
            // The note is short, so its base64 text can be matched whole in the saved copy.
            Assert.Contains(Convert.ToBase64String(note), File.ReadAllText(copy));
            Assert.Equal(copy, Site.Scalar("SELECT MSGFilePath FROM INCIDENT_LOGS WHERE ID = @p0 AND IncidentId = @p1 AND EmailDirection = 'out'", log, id));
            // The SMTP log is found five folders above the test binary's folder.
            string smtp = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../.run/smtp.log"));
            Assert.Contains("Subject: " + subject, smtp);
            // Only the text from the subject onward is searched, so the attachment must belong to
            // this message and not to an earlier one in the log.
            Assert.Contains(Convert.ToBase64String(note), smtp.Substring(smtp.IndexOf(subject)));
        }

        [Fact]
        public void RefusesOtherFileTypes()
        {
            Site site = Site.SignedIn();
            // The refusal comes back as JSON in responseString rather than as an error status.
            Assert.Equal("Unsupported file type", (string)JObject.Parse(site.PostFile("IncidentServices/SaveOutlookMsg", "note.txt", new byte[] { 1 }))["responseString"]);
            string sql = "SELECT COUNT(*) FROM LOG_ERROR WHERE ErrorInfo LIKE 'System.Exception: UnSupported File%'";
            // COUNT(*) comes back as a long, hence the cast; the count before lets the check look
            // only at the new row.
            long before = (long)Site.Scalar(sql);
            Assert.Equal(HttpStatusCode.InternalServerError, site.Send(HttpMethod.Get, "IncidentServices/PreviewIncidentLogMsg?path=/tmp/csp/msg/note.txt").StatusCode);
            // The failed preview adds exactly one LOG_ERROR row with this exception text.
            Assert.Equal(before + 1, (long)Site.Scalar(sql));
        }
    }
}
