/*
 * Business layer between the web code and DataProcessor: it stamps dates, active flags and staff
 * ids onto incidents, comments, to-do notes, incident logs and attachments before passing them on,
 * and it reads Outlook .msg and MIME .eml files. Uploaded mail files are saved under the
 * MsgFilePath setting and parsed with MsgReader, or opened through Outlook interop. Their subject,
 * sender and recipients are written into a shared AppResponseMsg. SaveNewIncident copies sender
 * and subject from that object and writes incidentId back into it. SaveNewIncidentLog(incidentLog,
 * response) then reads that id, so the mail must be processed and the incident saved before its
 * log. File work on shares runs inside ImpersonationHelper.Impersonate with credentials from app
 * settings, or is retried there after a direct attempt fails.
 */
using CSP.Data;
using CSP.Models;
using MsgReader.Outlook;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;


namespace CSP.BL
{
    public class BLProcessor
    {

        /// <summary>
        /// Single data-access object, created in the constructor and used by every persistence call
        /// in this class.
        /// </summary>
        DataProcessor DataProc;
        public BLProcessor()
        {
            DataProc = new DataProcessor();
        }
        /// <summary>
        /// Copies sender address, subject and sender name from the parsed mail into the incident,
        /// saves it, and writes the new id back into response.incidentId for the log that follows.
        /// Returns a text message rather than the id. On any failure it returns the exception
        /// message instead, so callers can only tell success by the text.
        /// </summary>
        public string SaveNewIncident(INCIDENT incident,AppResponseMsg response)
        {
            try
            {
                incident.CreatedDate = DateTime.Now;
                incident.BaseEmail = response.SenderEmailAddress;
                incident.BaseEmailSubject = response.mailSubject;
                incident.BaseEmailSender = response.senderName;

                // The id stored here is what SaveNewIncidentLog(incidentLog, response) later
                // copies into the log's IncidentId.
                response.incidentId = DataProc.SaveNewIncident(incident);
                Logger.Info($"Incident ID: { response.incidentId } Saved !");
                return $"Incident ID: { response.incidentId } Saved !";

            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }


        /// <summary>
        /// Marks the comment active and stamps it with the current time and the acting staff id,
        /// then returns the integer DataProcessor reports. Errors are logged and rethrown, unlike
        /// the string-returning methods here.
        /// </summary>
        internal int SaveNewComment(COMMENT_LOG commentItem, string staffId)
        {
            try
            {
                commentItem.ActiveStatus = true;
                commentItem.CreatedDate = DateTime.Now;
                commentItem.StaffId = staffId;
                int res = DataProc.SaveNewComment(commentItem);
                return res;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                throw;
            }

        }


        /// <summary>
        /// Passes the incident straight through with no stamping. A failure comes back as the
        /// exception message in place of DataProcessor's result.
        /// </summary>
        internal string UpdateIncident(INCIDENT incident)
        {
            try
            {
                
                string res = DataProc.UpdateIncident(incident);
                return res;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }


        


        /// <summary>
        /// Both the note id and the staff id go to DataProcessor. Any exception text is returned as
        /// the result string.
        /// </summary>
        internal string DeleteToDoNote(int id, string staffId)
        {
            try
            {                
                string res = DataProc.DeleteToDoNote(id, staffId);
                return res;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }


        /// <summary>
        /// Marks a new note active and dated before saving. It returns DataProcessor's string, or
        /// the exception message on failure.
        /// </summary>
        internal string AddNewToDoNote(TODO_NOTES note)
        {
            try
            {
                note.ActiveStatus = true;
                // Only the date part is kept, with the time at midnight, unlike the full
                // timestamps stored on incidents, comments and logs.
                note.CreatedDate = DateTime.Now.Date;
                string res = DataProc.AddNewToDoNote(note);
                return res;
            }
            catch (Exception ex)
            {
               return ex.Message;
            }


        }


        /// <summary>
        /// Pass-through update with no stamping. Exception text is returned as the result.
        /// </summary>
        internal string UpdateToDoNote(TODO_NOTES note)
        {
            try
            {

                string res = DataProc.UpdateToDoNote(note);
                return res;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Loads comments for one incident and fills OtherInfo with a display form of CreatedDate:
        /// abbreviated weekday, two-digit day, abbreviated month, four-digit year, '@', then
        /// 12-hour time with AM/PM. Failures are logged and rethrown.
        /// </summary>
        internal List<COMMENT_LOG> GetCommentListByIncidentId(int incidentId)
        {
            try
            {
                List<COMMENT_LOG> list = DataProc.GetCommentListByIncidentId(incidentId);
                foreach (var item in list)
                {
                    // Weekday and month names follow the current thread culture.
                    item.OtherInfo = Convert.ToDateTime(item.CreatedDate).ToString("ddd, dd MMM yyyy @ hh:mm tt");
                }
                return list;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                throw;

            }



        }

        /// <summary>
        /// Fills a log for a received mail. The incident id comes from response.incidentId, set by
        /// SaveNewIncident. Sender, subject, stored file path, recipients and direction come from
        /// the same response. Returns 'IncidentLogID: n Saved !' or the exception message.
        /// </summary>
        internal string SaveNewIncidentLog(INCIDENT_LOGS incidentLog, AppResponseMsg response)
        {
            try
            {
                incidentLog.IncidentId = response.incidentId;
                incidentLog.CreatedDate = DateTime.Now;                              
                incidentLog.EmailSender = response.SenderEmailAddress;
                incidentLog.BaseEmailSubject = response.mailSubject;
                incidentLog.EmailSenderName = response.senderName;
                incidentLog.MSGFilePath = response.filePath;
                incidentLog.EmailTo = response.toList;
                incidentLog.EmailCC = response.ccList;
                incidentLog.EmailBCC = response.bccList;                
                incidentLog.EmailDirection = response.emailDirection;
                incidentLog.ActiveStatus = true;
                int res = DataProc.SaveNewIncidentLog(incidentLog);
                Logger.Info($"IncidentLogID: {res} Saved !");
                return $"IncidentLogID: {res} Saved !";

            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        
        /// <summary>
        /// Returns attachments for an incident, filtered by the type string, such as the 'Gen' that
        /// SaveFile sets. Exceptions pass through without logging.
        /// </summary>
        internal List<ATTACHMENT> GetAttachemntsByIncidentId(int incidentId, string type)
        {
            try
            {
                List<ATTACHMENT> res = DataProc.GetAttachemntsByIncidentId(incidentId, type);
                return res;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Saves a log the caller has already filled in full. SendMailViaApp matches this return
        /// text on 'Saved !', so changing the wording changes how that method reports success.
        /// </summary>
        internal string SaveNewIncidentLog(INCIDENT_LOGS incidentLog)
        {
            try
            {
                
                int res = DataProc.SaveNewIncidentLog(incidentLog);
                Logger.Info($"IncidentLogID: {res} Saved !");
                return $"IncidentLogID: {res} Saved !";

            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }


        /// <summary>
        /// Reads headers through Outlook interop, so creating the COM Application needs Outlook on
        /// this machine. It fills subject, sender and To/CC/BCC into response and returns 'OK'. For
        /// other file types it returns 'Unsupported file type' without touching response.
        /// </summary>
        private string ExtractMsgInfo(AppResponseMsg response)
        {
            try
            {
                // Substring test: any path containing .msg or .eml anywhere passes, not only one
                // ending with them.
                if (!response.filePath.Contains(".msg") && !response.filePath.Contains(".eml"))
                {
                    return $"Unsupported file type";
                }
                Microsoft.Office.Interop.Outlook.Application application = new Microsoft.Office.Interop.Outlook.Application();
                Microsoft.Office.Interop.Outlook.MailItem msg = (Microsoft.Office.Interop.Outlook.MailItem)(application.Session.OpenSharedItem(response.filePath));             
                response.mailSubject = msg.Subject;
                response.SenderEmailAddress = msg.SenderEmailAddress;
                response.senderName = msg.SenderName;
                response.toList = msg.To;
                response.ccList = msg.CC;
                response.bccList = msg.BCC;
                msg = null;
                return "OK";
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                throw;
            }
            
        }

        internal string DiscardMailAttachemntsByRefCode(string refCode)
        {
            try
            {
                // Hands the reference code to DataProcessor and returns its string. Exceptions
                // pass through.
                string res = DataProc.DiscardMailAttachemntsByRefCode(refCode);
                return res;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        internal List<ATTACHMENTS_TEMP> GetMailAttachemnts(int incidentId, string refCode)
        {
            try
            {
                // Staged temporary attachments for one incident and reference code, as stored by
                // SaveFileTemp.
                List<ATTACHMENTS_TEMP> res = DataProc.GetMailAttachemnts(Convert.ToInt32(incidentId), refCode);
                return res;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        internal List<INCIDENT_LOGS> GetIncidentLogssByIncidentId(string incidentId)
        {
            try
            {
                // The id arrives as text. Convert.ToInt32 turns a null string into 0 and throws
                // FormatException for non-numeric text.
                List<INCIDENT_LOGS> res = DataProc.GetIncidentLogssByIncidentId(Convert.ToInt32(incidentId));
                return res;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        internal object GetMailTemplates(int catId)
        {
            try
            {               
                // Returned as object, so the shape of the template list is whatever DataProcessor
                // yields for the category.
                var res = DataProc.GetMailTemplates(catId);
                return res;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        internal string GetMailTemplateBody(int templateId)
        {
            try
            {                
                // Returns the body text DataProcessor finds for one template id.
                var res = DataProc.GetMailTemplateBody(templateId);
                return res;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        internal List<TODO_NOTES> GetToDoNotes(string staffId)
        {
            try
            {                
                // To-do notes are fetched per staff id only.
                var res = DataProc.GetToDoNotes(staffId);
                return res;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Copies the stored mail file to a timestamped name in a per-month temp folder, then opens
        /// that copy in Outlook on the machine running this code and displays it. Working on a copy
        /// leaves the stored file untouched. Returns 'Opened', or 'Unsupported file type' for other
        /// extensions. Errors are logged and rethrown.
        /// </summary>
        internal string OpenIncidentLogMsg(string path, string IncidentId)
        {
            try
            {
                string res = "";
                if (!path.Contains(".msg")&& !path.Contains(".eml"))
                {
                    return $"Unsupported file type";
                }
                
                // The stamp is day, hour, minute, second and milliseconds. For example, 'Mail.msg'
                // copied on day 5 at 14:03:07.123 becomes 'Mail_05140307123.msg'.
                res = DateTime.Now.ToString("ddHHmmssfff");
                string destFileName = Path.GetFileNameWithoutExtension(path) + "_" + res + Path.GetExtension(path);
                // The month number is not padded ('5' or '11'), and the same folder is reused for
                // that month every year.
                string thisMonth = (DateTime.Now.Month).ToString();
                string targetPath = Path.Combine(ConfigurationManager.AppSettings["TempFilesFolder"], thisMonth);                
                Directory.CreateDirectory(targetPath);
                string destPath = Path.Combine(targetPath, destFileName);
                // Overwrite is allowed, so a name collision within the same millisecond replaces
                // the earlier copy.
                File.Copy(path, destPath, true);


                Microsoft.Office.Interop.Outlook.Application application = new Microsoft.Office.Interop.Outlook.Application();
                Microsoft.Office.Interop.Outlook.MailItem msg = (Microsoft.Office.Interop.Outlook.MailItem)(application.Session.OpenSharedItem(destPath));

                msg.Display();
                return $"Opened";

            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                throw;
            }
        }


        /// <summary>
        /// Returns the plain and HTML bodies for preview. The file is copied to the per-month temp
        /// folder under impersonation, and the copy is parsed with MsgReader: .eml as MIME, .msg as
        /// Outlook storage. Unsupported names throw. Every error is logged to file and database,
        /// then rethrown.
        /// </summary>
        internal PreviewMsgResponse PreviewIncidentLogMsg(string path)
        {            
            PreviewMsgResponse response = new PreviewMsgResponse();
            string targetPath, destFileName;            
            try
            {
                if (!path.Contains(".msg") && !path.Contains(".eml"))
                {
                    throw new Exception($"UnSupported File");
                }
 
                Logger.InfoLogDb($"Started BL.PreviewIncidentLogMsg()");


                // Same naming as OpenIncidentLogMsg: base name, '_', an 11-digit ddHHmmssfff
                // stamp, then the original extension.
                string res = DateTime.Now.ToString("ddHHmmssfff");
                destFileName = Path.GetFileNameWithoutExtension(path) + "_" + res + Path.GetExtension(path);
                string thisMonth = (DateTime.Now.Month).ToString();
                targetPath = Path.Combine(ConfigurationManager.AppSettings["TempFilesFolder"], thisMonth);

                //Going to Impersonate Here 08-02-2023
                ImpersonationHelper.Impersonate(ConfigurationManager.AppSettings["ImpersonaDomainName"], ConfigurationManager.AppSettings["ImpersonaUserName"], ConfigurationManager.AppSettings["ImpersonaPassword"], delegate
                {
                    Directory.CreateDirectory(targetPath);
                    string destPath = Path.Combine(targetPath, destFileName);
                    File.Copy(path, destPath, true);


                    string ext = Path.GetExtension(path);

                    // The extension is tested by substring, so the .eml branch takes precedence. A
                    // body part that is absent leaves that field null.
                    if (ext.Contains(".eml"))
                    {
                        FileInfo emlFile = new FileInfo(destPath);
                        MsgReader.Mime.Message eml = MsgReader.Mime.Message.Load(emlFile);

                        if (eml.TextBody != null)
                        {
                            response.body = eml.TextBody.GetBodyAsText();
                        }
                        if (eml.HtmlBody != null)
                        {
                            response.htmlBody = eml.HtmlBody.GetBodyAsText();
                        }
                    }
                    else if (ext.Contains(".msg"))
                    {
                        // The using block releases the storage file handle, so the temp copy is
                        // not held open after the preview.
                        using (MsgReader.Outlook.Storage.Message msg = new MsgReader.Outlook.Storage.Message(destPath, System.IO.FileAccess.Read))
                        {
                            response.htmlBody = msg.BodyHtml;
                            response.body = msg.BodyText;
                        }
                    }
                    Logger.InfoLogDb($"Preview info Loaded via impersonated MsgReader ({ext} file)");
                });
                //Impersonation Ends Here

                return response;

            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                Logger.ErrorLogDb(ex);
                throw;
            }
        }

        /// <summary>
        /// Sends a reply through EmailSender, then records it as an outgoing incident log. The
        /// folder name is MsgFilePath followed by incidentId_refCode_staffId, e.g. '42_AB12_S7'.
        /// The mail takes the staged temp attachments for that incident and reference code. Returns
        /// 'Mail Sent ! ' plus the log message on success, otherwise ' Mail Not Sent. Check Error
        /// Log.'. Exceptions inside are logged and rethrown.
        /// </summary>
        internal string SendMailViaApp(MailReply item, string staffId)
        {
            string mailSuccess = "";
            string sentMsgFileName = "";
            // Plain concatenation: the setting needs a trailing separator for this folder to sit
            // inside it.
            string pathNewFolder = GetAppSetting("MsgFilePath") + item.incidentId +
                                         "_" + item.refCode + "_" + staffId;

            ImpersonationHelper.Impersonate(ConfigurationManager.AppSettings["ImpersonaDomainName"], ConfigurationManager.AppSettings["ImpersonaUserName"], ConfigurationManager.AppSettings["ImpersonaPassword"], delegate
            {
                if (!Directory.Exists(pathNewFolder))
                {
                    Directory.CreateDirectory(pathNewFolder);
                }
                

                try
                {
                    List<ATTACHMENTS_TEMP> ATTList = GetMailAttachemnts(Convert.ToInt32(item.incidentId),
                                                                        item.refCode);
                    
                    // SendMessage returns the saved message file name. An empty string counts as
                    // not sent in the check below.
                    sentMsgFileName = EmailSender.SendMessage(item,staffId,pathNewFolder, ATTList);                    
                    Logger.InfoLogDb($"SendMailViaApp via impersonated way");                    
                    
                    //save Incident Log
                    INCIDENT_LOGS incidentLog = new INCIDENT_LOGS();
                    incidentLog.IncidentId = Convert.ToInt32(item.incidentId);                   
                    // Outgoing logs use these fixed sender values rather than a staff address; the
                    // staff id goes to CreatedStaffId instead.
                    incidentLog.EmailSender = "App";
                    incidentLog.EmailSenderName = "CSP-App";
                    incidentLog.BaseEmailSubject = item.subject;
                    incidentLog.EmailTo = item.to;
                    incidentLog.EmailCC = item.cc;
                    incidentLog.EmailBCC = item.bcc;
                    incidentLog.ActiveStatus = true;
                    incidentLog.MSGFilePath = sentMsgFileName;
                    incidentLog.CreatedStaffId = staffId;
                    incidentLog.CreatedDate = DateTime.Now;
                    incidentLog.EmailDirection = "out";
                    string res = SaveNewIncidentLog(incidentLog);
                    // Both conditions are required: a sent file name, and the 'Saved !' text from
                    // SaveNewIncidentLog, which returns exception text instead when the save
                    // fails.
                    if (sentMsgFileName != "" && res.Contains("Saved !"))
                    {
                        mailSuccess = "Mail Sent ! " + res;
                    }
                    else
                    {
                        mailSuccess = " Mail Not Sent. Check Error Log.";
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                    throw;
                }
               
            });
            return mailSuccess;
        }

        /// <summary>
        /// Builds a reply draft from the log DataProcessor picks for the incident. The draft is
        /// addressed to that log's sender, keeps its CC, BCC and subject, and has a body opening
        /// 'Dear &lt;sender name&gt;, '. A null log or a non-numeric id throws, which is logged and
        /// rethrown.
        /// </summary>
        internal MailReply GetMailReplyInfoToReplyByIncidentId(string incidentId)
        {
            try
            {
                INCIDENT_LOGS res = DataProc.GetMailReplyInfoToReplyByIncidentId(Convert.ToInt32(incidentId));
                MailReply item = new MailReply();
                item.to = res.EmailSender;
                item.cc = res.EmailCC;
                item.bcc = res.EmailBCC;
                item.subject = res.BaseEmailSubject;
                item.body = $"Dear {res.EmailSenderName}, ";
                return item;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                throw;
            }
        }

        internal List<INCIDENT> GetIncidentsByBaseEmail(string email)
        {
            try
            {
                // Returns incidents whose base email matches, as decided by DataProcessor.
                var res = DataProc.GetIncidentsByBaseEmail(email);
                return res;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        internal INCIDENT GetIncidentById(int id)
        {
            try
            {
                // Fetches one incident by id. Errors are logged and rethrown.
                var res = DataProc.GetIncidentById(id);
                return res;
            }
            catch(Exception ex)
            {
                Logger.Error(ex);
                throw;
            }
        }

        internal IncStat GetAllStat()
        {
            try
            {
                // Returns whatever counts DataProcessor aggregates into IncStat.
                var res = DataProc.GetAllStat();
                return res;
            }
            catch(Exception ex)
            {
                Logger.Error(ex);
                throw;
            }
        }

        internal List<INCIDENT> GetRecentIncidents(int days)
        {
            try
            {
                // days is handed to DataProcessor unchanged; what zero or negative values mean is
                // decided there.
                List<INCIDENT> res = DataProc.GetRecentIncidents(days);
                return res;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                throw;
            }

        }

        internal List<INCIDENT> GetAllIncidents()
        {
            try
            {
                // Returns all incidents with no filtering here. Exceptions pass through unlogged.
                List<INCIDENT> res = DataProc.GetAllIncidents();
                return res;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Saves an uploaded mail file under a new timestamped name and fills response with its
        /// headers. The save is tried directly first and, on any failure, retried once under
        /// impersonation. Returns 'Unsupported file type' for other names and 'OK' when the headers
        /// were read. It rethrows when reading failed.
        /// </summary>
        internal string processMsgFile(HttpPostedFileBase file, AppResponseMsg response)
        {
            if (!file.FileName.Contains(".msg")&& !file.FileName.Contains(".eml"))
            {
                return $"Unsupported file type";
            }
            // The name comes from GenerateNewSpecificFileName, e.g. 'Report.msg' becomes
            // MsgFilePath + 'Report_' + a 17-digit stamp + '.msg'.
            string pathNewFile = GenerateNewSpecificFileName(file.FileName, Path.GetExtension(file.FileName));


            string saveFolder = Path.GetDirectoryName(pathNewFile);
            try
            {
                if (!Directory.Exists(saveFolder))
                {
                    Directory.CreateDirectory(saveFolder);
                }
                file.SaveAs(pathNewFile);
            }
            catch (Exception ex)
            {

                // The first failure is logged to the database before the impersonated retry. An
                // error during the retry is not caught here.
                Logger.ErrorLogDb(ex);
                Logger.InfoLogDb("Going to retry via Impersonating");
                //Impersonate Here 08-02-2023
                ImpersonationHelper.Impersonate(ConfigurationManager.AppSettings["ImpersonaDomainName"], 
                                                ConfigurationManager.AppSettings["ImpersonaUserName"], 
                                                ConfigurationManager.AppSettings["ImpersonaPassword"], 
                    delegate
                    {
                        if (!Directory.Exists(saveFolder))
                        {
                            Directory.CreateDirectory(saveFolder);
                        }
                        file.SaveAs(pathNewFile);
                        Logger.InfoLogDb("Saved msg file from Impersonated");
                    });
                //Impersonation Ends Here
            }
            
            // filePath is set before reading, so later steps such as SaveNewIncidentLog can store
            // where the file lives.
            response.filePath = pathNewFile;
            try
            {
                Logger.InfoLogDb($"Starting to Read Mail Item...");
                throw new Exception($"Manually Throw to Test new Msg Reader!");
            }
            catch(Exception ex)
            {
                Logger.ErrorLogDb(ex);
                Logger.InfoLogDb($"try alternate way to Read Msg ...");
                // Header reading is done by TempProcessMsgFile. Only its exact 'Alternate OK'
                // result counts as success; anything else rethrows the caught exception.
                string altRes = TempProcessMsgFile(pathNewFile,response);
                if (altRes == "Alternate OK")
                {
                    return "OK";
                }
                else
                {
                    throw;
                }                               
            }            
        }


        /// <summary>
        /// Reads headers under impersonation. A .eml file goes through ReadEmlFile; anything else
        /// is read as Outlook storage through MsgReader. Subject, sender, To/CC/BCC and the HTML
        /// body go into response. Returns 'Alternate OK', or an empty string after logging any
        /// exception, so it never throws to processMsgFile.
        /// </summary>
        private string TempProcessMsgFile(string pathNewFile, AppResponseMsg response)
        {
            try
            {
                Logger.InfoLogDb($"Inside : TempProcessMsgFile() ...");
                //Impersonate Here 08-02-2023
                ImpersonationHelper.Impersonate(ConfigurationManager.AppSettings["ImpersonaDomainName"],
                                                ConfigurationManager.AppSettings["ImpersonaUserName"],
                                                ConfigurationManager.AppSettings["ImpersonaPassword"],
                    delegate
                    {
                        Logger.InfoLogDb($"Started Impersonating inside: TempProcessMsgFile()");
                        // The comparison is exact and case-sensitive, so '.EML' falls through to
                        // the .msg reader.
                        if (Path.GetExtension(pathNewFile) == ".eml")
                        {
                            ReadEmlFile(pathNewFile, response);
                            // This return leaves only the delegate; the method still goes on to
                            // return 'Alternate OK'.
                            return;
                        }

                        using (Storage.Message msg = new Storage.Message(pathNewFile, System.IO.FileAccess.Read))
                        {
                            response.mailSubject = msg.Subject;
                            // A message without a Sender throws here inside the delegate, which
                            // ends in the empty-string result.
                            response.SenderEmailAddress = msg.Sender.Email;
                            response.senderName = msg.Sender.DisplayName;

                            // Each call yields one string holding all recipients of that type.
                            response.toList = msg.GetEmailRecipients(RecipientType.To, false, false);
                            response.ccList = msg.GetEmailRecipients(RecipientType.Cc, false, false);
                            response.bccList = msg.GetEmailRecipients(RecipientType.Bcc, false, false);
                            response.htmlBody = msg.BodyHtml;

                            Logger.InfoLogDb($"Success in TempProcessMsgFile() . Ok.");

                        }
                    });
                return "Alternate OK";
            }
            catch (Exception ex)
            {
                Logger.ErrorLogDb(ex);
                return "";
            }
        }

        /// <summary>
        /// Prepares, but does not save, an incident log for an uploaded mail file. The caller must
        /// set response.incidentId and response.CreatedStaffId first, because they are copied into
        /// the log. The file is saved under impersonation with no direct attempt. Headers are then
        /// read by ExtractMsgInfoToIncidentLog, which also fills response. Errors are logged and
        /// rethrown.
        /// </summary>
        internal INCIDENT_LOGS processMsgFileForLogging(HttpPostedFileBase file, AppResponseMsg response)
        {
            try
            {
                if (!file.FileName.Contains(".msg") && !file.FileName.Contains(".eml"))
                {
                    throw new Exception("Unsupported file type");
                }
                response.filePath = GenerateNewSpecificFileName(file.FileName, Path.GetExtension(file.FileName));
                //IMPERSONATE HERE
                Logger.InfoLogDb($"Going to try: file.SaveAs() via Impersonating");
                //Impersonate Here 08-02-2023
                ImpersonationHelper.Impersonate(ConfigurationManager.AppSettings["ImpersonaDomainName"],
                                                ConfigurationManager.AppSettings["ImpersonaUserName"],
                                                ConfigurationManager.AppSettings["ImpersonaPassword"],
                    delegate
                    {
                        file.SaveAs(response.filePath);
                        Logger.InfoLogDb("Saved msg file from Impersonated");
                    });

                // Runs only after the save above, because the reader opens the file at
                // response.filePath.
                INCIDENT_LOGS incidentLog = ExtractMsgInfoToIncidentLog(response);
                incidentLog.IncidentId = response.incidentId;
                incidentLog.CreatedStaffId = response.CreatedStaffId;//user Id
                incidentLog.MSGFilePath = response.filePath;
                incidentLog.CreatedDate = DateTime.Now;
                incidentLog.ActiveStatus = true;
                file = null;
                return incidentLog;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                throw;
            }            
            
        }

        /// <summary>
        /// Builds a log entry from the mail at response.filePath under impersonation and mirrors
        /// the same headers into response. For .eml the values go through ReadEmlFile into response
        /// and are copied from there. For .msg they are read straight from the storage message.
        /// Unsupported names throw, and all errors are logged and rethrown.
        /// </summary>
        private INCIDENT_LOGS ExtractMsgInfoToIncidentLog(AppResponseMsg response)
        {
            INCIDENT_LOGS item;
            try
            {
                if (!response.filePath.Contains(".msg") && !response.filePath.Contains(".eml"))
                {
                    throw new Exception($"Unsupported file type");
                }
                // Created outside the delegate, so the values set inside stay on the object
                // returned below.
                item = new INCIDENT_LOGS();

                //Going to Impersonate Here 08-02-2023
                ImpersonationHelper.Impersonate(ConfigurationManager.AppSettings["ImpersonaDomainName"],
                                                ConfigurationManager.AppSettings["ImpersonaUserName"],
                                                ConfigurationManager.AppSettings["ImpersonaPassword"],
                    delegate
                    {
                        Logger.InfoLogDb($"Started Impersonating inside: ExtractMsgInfoToIncidentLog()");
                        // Same case-sensitive extension test as TempProcessMsgFile, so '.EML' is
                        // read as .msg storage.
                        if (Path.GetExtension(response.filePath) == ".eml")
                        {
                            ReadEmlFile(response.filePath, response);
                            item.BaseEmailSubject = response.mailSubject;
                            item.EmailSender = response.SenderEmailAddress;
                            item.EmailSenderName = response.senderName;
                            item.EmailTo = response.toList;
                            item.EmailCC = response.ccList;
                            item.EmailBCC = response.bccList;
                            return;
                        }
                        using (MsgReader.Outlook.Storage.Message msg = new MsgReader.Outlook.Storage.Message(response.filePath, FileAccess.Read))
                        {
                            response.mailSubject = msg.Subject;
                            response.SenderEmailAddress = msg.Sender.Email;
                            response.senderName = msg.Sender.DisplayName;
                            response.toList = msg.GetEmailRecipients(RecipientType.To, false, false);
                            response.ccList = msg.GetEmailRecipients(RecipientType.Cc, false, false);
                            response.bccList = msg.GetEmailRecipients(RecipientType.Bcc, false, false);
                            // htmlBody is set on response only; no body is copied into the log
                            // item.
                            response.htmlBody = msg.BodyHtml;

                            item.BaseEmailSubject = msg.Subject;
                            item.EmailSender = msg.Sender.Email;
                            item.EmailSenderName = msg.Sender.DisplayName;
                            item.EmailTo = msg.GetEmailRecipients(RecipientType.To, false, false);
                            item.EmailCC = msg.GetEmailRecipients(RecipientType.Cc, false, false);
                            item.EmailBCC = msg.GetEmailRecipients(RecipientType.Bcc, false, false);

                            Logger.InfoLogDb($"Success in ExtractMsgInfoToIncidentLog() . Ok.");

                        }
                    });
                return item;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                throw;
            }

        }

        /// <summary>
        /// Fills response from MIME headers. Each recipient list becomes its raw address strings
        /// joined with '; ', so two To entries 'a' and 'b' give 'a; b'. htmlBody is null when the
        /// mail has no HTML part, and a missing From header throws. Unlike the .msg path, no
        /// plain-text body is set.
        /// </summary>
        private static void ReadEmlFile(string path, AppResponseMsg response)
        {
            MsgReader.Mime.Message eml = MsgReader.Mime.Message.Load(new FileInfo(path));
            response.mailSubject = eml.Headers.Subject;
            response.SenderEmailAddress = eml.Headers.From.Address;
            response.senderName = eml.Headers.From.DisplayName;
            response.toList = string.Join("; ", eml.Headers.To.Select(a => a.Raw));
            response.ccList = string.Join("; ", eml.Headers.Cc.Select(a => a.Raw));
            response.bccList = string.Join("; ", eml.Headers.Bcc.Select(a => a.Raw));
            response.htmlBody = eml.HtmlBody?.GetBodyAsText();
        }

        /// <summary>
        /// Builds the storage path for an upload: MsgFilePath, then the file's base name with every
        /// occurrence of the extension removed, '_', a 17-digit yyyyMMddHHmmssfff stamp, and the
        /// extension. For 'C:\in\Report.msg' that is MsgFilePath + 'Report_' + stamp + '.msg'.
        /// </summary>
        private string GenerateNewSpecificFileName(string fileName, string extension)
        {
            try
            {
                // Path.GetFileName drops any client-side directories. The setting is concatenated
                // rather than combined, so it must end with a path separator.
                string newFileName = GetAppSetting("MsgFilePath") + Path.GetFileName(fileName).Replace(extension, "");

                newFileName = newFileName + "_" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + extension;
                return newFileName;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                throw;
            }
        }
        /// <summary>
        /// A missing key makes AppSettings return null, and ToString then throws
        /// NullReferenceException, which is logged and rethrown. Direct AppSettings reads elsewhere
        /// in this class pass the null on instead.
        /// </summary>
        private string GetAppSetting(string name)
        {
            try
            {
                string value = ConfigurationManager.AppSettings[name].ToString();
                return value;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                throw;
            }
        }

        /// <summary>
        /// Creates an Outlook application and logs on to its MAPI namespace with empty profile and
        /// password. Errors are only logged, not rethrown.
        /// </summary>
        private void TestOutLookLogin(string name, string pw)
        {
            try
            {
                Microsoft.Office.Interop.Outlook.Application application = new Microsoft.Office.Interop.Outlook.Application();
                Microsoft.Office.Interop.Outlook.NameSpace oNS = application.GetNamespace("MAPI");
                oNS.Logon("", "", null, null);

            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }


        /// <summary>
        /// Stores an uploaded attachment under networkMappedDriveUrl/folderName with the client's
        /// file name, then records it as type 'Gen' through DataProcessor and returns the saved
        /// record. The direct save is retried under impersonation on any error. Empty uploads and
        /// unsaved files return null.
        /// </summary>
        public ATTACHMENT SaveFile(HttpPostedFileBase file, string folderName, string staffId)
        {
            string fileName;
            bool fileSaved = false;
            string filePath = "";
            // Captured once and later stored as text in SizeInBytes, e.g. 2048 becomes '2048'.
            int ContentLength = file.ContentLength;
            ATTACHMENT attachment = new ATTACHMENT();

            if (file.ContentLength > 0)
            {
                fileName = Path.GetFileName(file.FileName);
                Byte[] WorkDoc = new Byte[ContentLength];
                file.InputStream.Read(WorkDoc, 0, ContentLength);
                try
                {
                    string destPath = Path.Combine(ConfigurationManager.AppSettings["networkMappedDriveUrl"],
                    folderName);
                    if (!Directory.Exists(destPath))
                        Directory.CreateDirectory(destPath);

                    filePath = Path.Combine(destPath, fileName);
                    file.SaveAs(filePath);
                    fileSaved = true;
                    Logger.InfoLogDb($"Saved file from Direct");
                }
                catch (Exception ex)
                {
                    //Going to Impersonate Here 08-02-2023
                    ImpersonationHelper.Impersonate(ConfigurationManager.AppSettings["ImpersonaDomainName"],
                                                ConfigurationManager.AppSettings["ImpersonaUserName"],
                                                ConfigurationManager.AppSettings["ImpersonaPassword"],
                        delegate
                        {
                            string destPath = Path.Combine(ConfigurationManager.AppSettings["networkMappedDriveUrl"], folderName);
                            if (!Directory.Exists(destPath))
                                Directory.CreateDirectory(destPath);

                            filePath = Path.Combine(destPath, fileName);
                            file.SaveAs(filePath);
                            // fileSaved only becomes true after SaveAs returns inside the
                            // delegate.
                            fileSaved = true;
                            Logger.InfoLogDb($"Saved file from Impersonated");

                        });
                    //Impersonation Ends Here

                }

                if (fileSaved)
                {
                    // folderName must be a numeric incident id. Other text throws FormatException
                    // here, after the file is already on disk.
                    attachment.IncidentId = Convert.ToInt32(folderName);
                    attachment.FileName = filePath;
                    attachment.ActiveStatus = true;
                    attachment.CreatedDate = DateTime.Now;
                    attachment.CreatedStaff = staffId;
                    attachment.SizeInBytes = ContentLength.ToString();
                    attachment.Type = "Gen";
                    attachment = DataProc.SaveAttachment(attachment);
                    return attachment;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }


        /// <summary>
        /// Same flow as SaveFile, but the file is staged in a further refCode subfolder and
        /// recorded as a temporary attachment tagged with RefCode. GetMailAttachemnts reads these
        /// records back by incident id and reference code, and SendMailViaApp attaches what it
        /// returns.
        /// </summary>
        public ATTACHMENTS_TEMP SaveFileTemp(HttpPostedFileBase file, string folderName, string refCode, string staffId)
        {
            string fileName;
            bool fileSaved = false;
            string filePath = "";
            int ContentLength = file.ContentLength;
            ATTACHMENTS_TEMP attachment = new ATTACHMENTS_TEMP();

            if (file.ContentLength > 0)
            {
                fileName = Path.GetFileName(file.FileName);
                Byte[] WorkDoc = new Byte[ContentLength];
                file.InputStream.Read(WorkDoc, 0, ContentLength);
                try
                {
                    // Three-part combine: for example, the share, '42' and 'AB12' give
                    // share\42\AB12, and the file name is added below.
                    string destPath = Path.Combine(ConfigurationManager.AppSettings["networkMappedDriveUrl"],
                                                    folderName, refCode);
                    if (!Directory.Exists(destPath))
                        Directory.CreateDirectory(destPath);

                    filePath = Path.Combine(destPath, fileName);
                    file.SaveAs(filePath);
                    fileSaved = true;
                }
                catch (Exception ex)
                {
                    //Going to Impersonate Here 08-02-2023
                    ImpersonationHelper.Impersonate(ConfigurationManager.AppSettings["ImpersonaDomainName"],
                                                ConfigurationManager.AppSettings["ImpersonaUserName"],
                                                ConfigurationManager.AppSettings["ImpersonaPassword"],
                        delegate
                        {
                            string destPath = Path.Combine(ConfigurationManager.AppSettings["networkMappedDriveUrl"],
                                                    folderName, refCode);
                            if (!Directory.Exists(destPath))
                                Directory.CreateDirectory(destPath);

                            filePath = Path.Combine(destPath, fileName);
                            file.SaveAs(filePath);
                            fileSaved = true;
                        });
                    //Impersonation Ends Here


                }
                if (fileSaved)
                {
                    // As in SaveFile, a non-numeric folderName throws here after the file has been
                    // written.
                    attachment.IncidentId = Convert.ToInt32(folderName);  
                    attachment.FileName = filePath;
                    attachment.ActiveStatus = true;
                    attachment.CreatedDate = DateTime.Now;
                    attachment.CreatedStaff = staffId;
                    attachment.SizeInBytes = ContentLength.ToString();
                    attachment.RefCode = refCode;                    
                    // The stored record returned by DataProcessor replaces the local object, so
                    // the caller gets whatever it fills in.
                    attachment = DataProc.SaveAttachmentTemp(attachment);
                    return attachment;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        private void IgnoreFunction()
        {
        }
    }
}
