/*
 * Stand-in for Outlook's interop (Outlook is a host program and can't be had here): only the
 * members CSP calls. OpenSharedItem reads a .msg or .eml file with MsgReader; Display has no
 * window to open and only records that it was asked, on standard error.
 */
using System;
using System.IO;

namespace Microsoft.Office.Interop.Outlook
{
    public class Application
    {
        public NameSpace Session { get; } = new NameSpace();

        /// <summary>
        /// The type argument is ignored here. Outlook supports only "MAPI".
        /// </summary>
        public NameSpace GetNamespace(string type)
        {
            return Session;
        }
    }

    public class NameSpace
    {
        /// <summary>
        /// The profile, password and dialog arguments are ignored here. Outlook would log on to the
        /// given profile, possibly showing its dialog.
        /// </summary>
        public void Logon(object profile, object password, object showDialog, object newSession)
        {
        }

        public object OpenSharedItem(string path)
        {
            MailItem item = new MailItem();
            if (Path.GetExtension(path) == ".eml")
            {
                MsgReader.Mime.Message eml = MsgReader.Mime.Message.Load(new FileInfo(path));
                item.Subject = eml.Headers.Subject;
                item.SenderEmailAddress = eml.Headers.From?.Address;
                item.SenderName = eml.Headers.From?.DisplayName;
                item.To = string.Join("; ", eml.Headers.To.ConvertAll(a => a.Address));
                item.CC = string.Join("; ", eml.Headers.Cc.ConvertAll(a => a.Address));
                item.BCC = string.Join("; ", eml.Headers.Bcc.ConvertAll(a => a.Address));
                return item;
            }
            using (MsgReader.Outlook.Storage.Message msg = new MsgReader.Outlook.Storage.Message(path, FileAccess.Read))
            {
                item.Subject = msg.Subject;
                item.SenderEmailAddress = msg.Sender?.Email;
                item.SenderName = msg.Sender?.DisplayName;
                item.To = msg.GetEmailRecipients(MsgReader.Outlook.RecipientType.To, false, false);
                item.CC = msg.GetEmailRecipients(MsgReader.Outlook.RecipientType.Cc, false, false);
                item.BCC = msg.GetEmailRecipients(MsgReader.Outlook.RecipientType.Bcc, false, false);
            }
            return item;
        }
    }

    public class MailItem
    {
        public string Subject { get; set; }
        public string SenderEmailAddress { get; set; }
        public string SenderName { get; set; }
        public string To { get; set; }
        public string CC { get; set; }
        public string BCC { get; set; }

        public void Display()
        {
            Console.Error.WriteLine("Outlook stand-in: Display " + Subject);
        }
    }
}
