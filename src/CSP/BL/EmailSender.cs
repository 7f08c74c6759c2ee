/*
 * Sends an incident's reply mail through the SMTP server of the mailSettings, with its uploaded
 * attachments, and keeps a copy of the sent message as an .eml file.
 */
using CSP.Models;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net.Configuration;
using System.Net.Mail;

namespace CSP.BL
{
    /// <summary>
    /// Sends the reply over SMTP, then writes it again into folder through the pickup directory,
    /// and returns the path of the .eml copy that the second send created.
    /// </summary>
    public static class EmailSender
    {
        public static string SendMessage(MailReply item, string staffId, string folder, List<ATTACHMENTS_TEMP> attachments)
        {
            using (SmtpClient client = new SmtpClient())
            using (MailMessage mail = new MailMessage())
            {
                mail.From = new MailAddress(((SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp")).From);
                AddAddresses(mail.To, item.to);
                AddAddresses(mail.CC, item.cc);
                AddAddresses(mail.Bcc, item.bcc);
                mail.Subject = item.subject;
                mail.Body = item.body;
                mail.IsBodyHtml = true;
                foreach (ATTACHMENTS_TEMP attachment in attachments)
                {
                    mail.Attachments.Add(new Attachment(attachment.FileName));
                }
                client.Send(mail);

                // The .eml files listed before the second send let the new copy be found by
                // difference. Single throws if no new file appears, or if more than one appears
                // because another send wrote to the same folder at the same time.
                string[] before = Directory.GetFiles(folder, "*.eml");
                // The first Send read each attachment stream to its end, so each stream is rewound
                // before the copy is written.
                foreach (Attachment attachment in mail.Attachments)
                {
                    attachment.ContentStream.Position = 0;
                }
                client.DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory;
                client.PickupDirectoryLocation = folder;
                client.Send(mail);
                return Directory.GetFiles(folder, "*.eml").Except(before).Single();
            }
        }

        private static void AddAddresses(MailAddressCollection list, string addresses)
        {
            foreach (string address in (addresses ?? "").Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (address.Trim() != "")
                    list.Add(address.Trim());
            }
        }
    }
}
