/*
 * Exposes incident handling over HTTP as string-returning actions, mostly JSON made by Newtonsoft
 * serialization of whatever BLProcessor returns. The Outlook message upload, incident creation and
 * follow-up logging share state through the ASP.NET session: SaveOutlookMsg stores the parsed mail
 * details and temp file path, SaveNewIncident reads them and records the incident id, and
 * SaveOutlookMsgForLogging attaches later messages to that id. Several actions also read
 * Session["StaffId"], set at login, and a missing session entry makes their ToString calls throw.
 * SendMailViaApp replaces Session["AttachmentRef"] after a successful send.
 */
using CSP.BL;
using CSP.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;

namespace CSP.Controllers
{
    public class IncidentServicesController : Controller
    {
        /// <summary>
        /// Business-layer processor created once per controller instance in the constructor; every
        /// action delegates its work to it.
        /// </summary>
        BLProcessor blProc;

        public IncidentServicesController()
        {
            blProc = new BLProcessor();
        }


        [HttpPost]
        public string SaveNewIncident(INCIDENT incident, string direction)
        {
            try
            {
                // Depends on SaveOutlookMsg having run earlier in the same session; if either
                // entry is absent, the cast yields null or ToString is called on null, and the
                // exception is caught below and its message returned.
                AppResponseMsg mailItemDetail = (AppResponseMsg)Session["MailItemResponseDetail"];
                mailItemDetail.filePath = Session["MsgTempFile"].ToString();
                mailItemDetail.emailDirection = direction;
                // The creating staff member is taken from the login session, overwriting any value
                // posted by the client.
                incident.CreatedStaff = Session["StaffId"].ToString();

                // The reply is stored on the mail detail object held in the session, and it is
                // also what the client receives.
                mailItemDetail.responseString = blProc.SaveNewIncident(incident, mailItemDetail);

                // Success is detected by the substring "Saved" in the business-layer reply; only
                // then is an initial log entry written, linked through the same mail detail
                // object.
                if (mailItemDetail.responseString.Contains("Saved"))
                {
                    INCIDENT_LOGS incidentLog = new INCIDENT_LOGS();
                    incidentLog.CreatedStaffId = incident.CreatedStaff;
                    string response = blProc.SaveNewIncidentLog(incidentLog, mailItemDetail);
                }

                // Set whether or not the save succeeded, to whatever incident id the mail detail
                // object holds; SaveOutlookMsgForLogging reads it back.
                Session["IncidentId"] = mailItemDetail.incidentId;
                
                return mailItemDetail.responseString;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                // Failures come back as the exception message in a normal response, so the client
                // can tell them from a business reply only by content.
                return ex.Message;
            }
        }

        [HttpPost]
        public string UpdateIncident(INCIDENT incident)
        {
            try
            {
                // Unlike SaveNewIncident, exceptions here propagate to the framework instead of
                // being returned as text.
                string response = blProc.UpdateIncident(incident);
                return response;
            }
            catch (Exception ex)
            {
                throw;
            }
        }


        public string test555(INCIDENT incident)
        {
            try
            {
                throw new Exception();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                throw;
            }
        }


        [HttpPost]
        public string SaveOutlookMsg()
        {
            // One detail object is shared by every uploaded file, so each processMsgFile call
            // updates it and only the reply string for the last file is kept.
            AppResponseMsg mailItemDetail = new AppResponseMsg();

            try
            {
                var fileCol = Request.Files;
                String staffId = Request.Params["StaffId"];

                for (int i = 0; i < fileCol.Count; i++)
                {
                    var file = fileCol[i];
                    mailItemDetail.responseString = blProc.processMsgFile(file, mailItemDetail);
                }

                // Both entries are read later by SaveNewIncident; with no files uploaded they hold
                // the defaults of a fresh AppResponseMsg.
                Session["MsgTempFile"] = mailItemDetail.filePath;
                Session["MailItemResponseDetail"] = mailItemDetail;

                string mailJson = JsonConvert.SerializeObject(mailItemDetail);

                return mailJson;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                // Any failure is logged and returns the literal "error" instead of JSON.
                return "error";
            }
        }

        [HttpPost]
        public string SaveOutlookMsgForLogging()
        {
            AppResponseMsg mailItemDetail = new AppResponseMsg();

            try
            {
                var fileCol = Request.Files;

                // Convert.ToInt32 turns a missing session entry into 0, so without a prior
                // SaveNewIncident the log is tied to incident id 0.
                mailItemDetail.incidentId = Convert.ToInt32(Session["IncidentId"]);

                mailItemDetail.CreatedStaffId = Session["StaffId"].ToString();

                // Only the first uploaded file is processed; any others in the request are
                // ignored.
                var file = fileCol[0];
                    
                INCIDENT_LOGS incLog = blProc.processMsgFileForLogging(file, mailItemDetail);

                // Set from the form field after processing, so this is the direction that gets
                // saved.
                incLog.EmailDirection = Request.Params["EmailDirection"];


                // Uses the single-argument overload, unlike the log written in SaveNewIncident.
                string response = blProc.SaveNewIncidentLog(incLog);

                return response;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return "error";
            }
        }

        [HttpGet]
        public string GetIncidentLogssByIncidentId(string incidentId)
        {
            try
            {
                // The incident id stays a string and is passed through unparsed.
                List<INCIDENT_LOGS> incidentLogs = blProc.GetIncidentLogssByIncidentId(incidentId);

                string serlogs = JsonConvert.SerializeObject(incidentLogs);

                return serlogs;
            }
            catch (Exception ex)
            {
                throw;
            }
        }


        [HttpGet]
        public string OpenIncidentLogMsg(string path, string IncidentId)
        {
            try
            {
                // The path and incident id come straight from the query string and are handed
                // unchanged to the business layer.
                string response = blProc.OpenIncidentLogMsg(path, IncidentId);

                return response;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        [HttpGet]
        public string PreviewIncidentLogMsg(string path)
        {
            try
            {
                PreviewMsgResponse pmsgresponse = blProc.PreviewIncidentLogMsg(path);

                return JsonConvert.SerializeObject(pmsgresponse);
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        [HttpGet]
        public string GetMailReplyInfoToReplyByIncidentId(string incidentId)
        {
            try
            {
                MailReply mailReplyForIncident = blProc.GetMailReplyInfoToReplyByIncidentId(incidentId);

                string serlogs = JsonConvert.SerializeObject(mailReplyForIncident);

                return serlogs;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        [HttpPost]
        public string SendMailViaApp(MailReply item)
        {
            try
            {
                // The sender is the staff id from the session, not from the posted item.
                string response = blProc.SendMailViaApp(item,Session["StaffId"].ToString() );

                // Only a reply containing "Mail Sent !" replaces the attachment reference, with a
                // new 15-digit stamp of two-digit year, month, day, hour, minute, second and
                // milliseconds; Session["AttachmentRef"] must already be set, or reading it throws
                // after the mail has gone out.
                if (response .Contains("Mail Sent !"))
                {
                    string curRef= Session["AttachmentRef"].ToString();
                    

                    Session["AttachmentRef"] = DateTime.Now.ToString("yyMMddHHmmssfff");
                }

                return response;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        [HttpGet]
        public string GetMailTemplates(int catId)
        {
            try
            {
                var templates = blProc.GetMailTemplates(catId);

                string serlogs = JsonConvert.SerializeObject(templates);

                return serlogs;
            }
            catch (Exception ex)
            {
                throw;
            }
        }


        [HttpGet]
        public string GetMailTemplateBody(int TemplateId)
        {
            try
            {
                string response = blProc.GetMailTemplateBody(TemplateId);

                // The body string is JSON-serialized, so the client receives it quoted and escaped
                // instead of as raw text.
                string serlogs = JsonConvert.SerializeObject(response);

                return serlogs;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

    }
}
