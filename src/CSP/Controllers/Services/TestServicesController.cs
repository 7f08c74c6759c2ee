/*
 * Provides JSON endpoints for incidents, comments and file attachments, delegating each to
 * BLProcessor. Uploads take the files from the multipart request and the incident id and
 * attachment reference from form fields, while the uploader is always Session["StaffId"]. Mail
 * attachments are grouped by a reference code: UploadMailAttachments saves them through
 * SaveFileTemp under it, GetMailAttachemnts lists by it and DiscardMailAttachemntsByRefCode is
 * passed the same code.
 */
using CSP.BL;
using CSP.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;

namespace CSP.Controllers.Services
{
    public class TestServicesController : Controller
    {

        BLProcessor blProc;

        public TestServicesController()
        {
            blProc = new BLProcessor();
        }

        // GET: TestServices
        public ActionResult Index()
        {
            return View();
        }

        [HttpGet]
        public string GetIncidentsByBaseEmail(string email) // for test
        {
            try
            {
                
                List<INCIDENT> agents = blProc.GetIncidentsByBaseEmail(email);

                string json = JsonConvert.SerializeObject(agents);

                return json;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        [HttpPost]
        public int SaveNewComment(COMMENT_LOG commentItem)  
        {
            try
            {
           
                // Returns the new comment's id as the response; the author is the session staff
                // id, not a posted value.
                int newCommentId = blProc.SaveNewComment(commentItem, Session["StaffId"].ToString()) ;

                return newCommentId;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

       
        [HttpGet]
        public string GetCommentListByIncidentId(int incidentId) // for test
        {
            try
            {

                List<COMMENT_LOG> comments = blProc.GetCommentListByIncidentId(incidentId);

                return JsonConvert.SerializeObject(comments);
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        [HttpGet]
        public string GetAllIncidents() // for test
        {
            try
            {

                // Returns every incident, with no paging or filtering in this action.
                List<INCIDENT> incidents = blProc.GetAllIncidents();

                return JsonConvert.SerializeObject(incidents);
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        [HttpGet]
        public string GetIncidentById(int incidentId) // for test
        {
            try
            {

                INCIDENT incident = blProc.GetIncidentById(incidentId);

                return JsonConvert.SerializeObject(incident);
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        [HttpPost]
        public string UploadAttachments()
        {
            try
            {
                var fileCol = Request.Files;
                // The incident id is read from the form as a string and passed unparsed.
                String IncidentId = Request.Params["IncidentId"];

                for (int i = 0; i < fileCol.Count; i++)
                {
                    var file = fileCol[i];

                    // Files are saved in request order; a failure stops the loop after earlier
                    // files were already passed to SaveFile.
                    blProc.SaveFile(file, IncidentId, Session["StaffId"].ToString());

                }

                return "ok";
            }
            catch (Exception ex)
            {
                // The exception is not logged here; the client gets only the literal "error".
                return "error";
            }
        }


        [HttpPost]
        public string UploadMailAttachments()
        {
            try
            {
                var fileCol = Request.Files;
                String IncidentId = Request.Params["IncidentId"];

                // The reference code groups these temporary files and is the same code
                // GetMailAttachemnts and DiscardMailAttachemntsByRefCode take.
                String AttachmentRef = Request.Params["AttachmentRef"];

                for (int i = 0; i < fileCol.Count; i++)
                {
                    var file = fileCol[i];

                    blProc.SaveFileTemp(file, IncidentId,AttachmentRef, Session["StaffId"].ToString());

                }

                return "ok";
            }
            catch (Exception ex)
            {
                // As with UploadAttachments, a failure is reported only as "error", without
                // logging.
                return "error";
            }
        }

        [HttpGet]
        public string GetAttachemntsByIncidentId(int incidentId, string type)
        {
            try
            {

                // Both the id and the type string are passed through unchanged.
                var attachments = blProc.GetAttachemntsByIncidentId(incidentId, type);

                
                return JsonConvert.SerializeObject(attachments);
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        [HttpGet]
        public string GetMailAttachemnts(int incidentId, string refCode)
        {
            try
            {

                var attachments = blProc.GetMailAttachemnts(incidentId, refCode);


                return JsonConvert.SerializeObject(attachments);
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        [HttpPost]
        public string DiscardMailAttachemntsByRefCode(string refCode)
        {
            try
            {

                string response   = blProc.DiscardMailAttachemntsByRefCode(refCode);

                return response;
            }
            catch (Exception ex)
            {
                throw;
            }
        }
    }
}
