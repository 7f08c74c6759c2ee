/*
 * Serves dashboard data as JSON strings: overall incident statistics, incidents from a given
 * number of recent days, and the logged-in staff member's to-do notes with add, update and delete.
 * Every to-do action keys on Session["StaffId"], so calling one without a login makes ToString
 * throw. Exceptions from any action propagate unchanged to the framework.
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
    public class DashboardServicesController : Controller
    {
        BLProcessor blProc;

        public DashboardServicesController()
        {
            blProc = new BLProcessor();
        }


        [HttpGet]
        public string GetAllStat()
        {
            try
            {
                IncStat allStats = blProc.GetAllStat();

                string jsonAllStats = JsonConvert.SerializeObject(allStats);

                return jsonAllStats;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        [HttpGet]
        public string GetRecentIncidents(int days)
        {
            try
            {
                // The day count is passed through unchecked; how zero or negative values behave is
                // left to the business layer.
                List<INCIDENT> recentIncidents = blProc.GetRecentIncidents(days);

                string jsonRecentIncidents = JsonConvert.SerializeObject(recentIncidents);

                return jsonRecentIncidents;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        [HttpGet]
        public string GetToDoNotes()
        {
            try
            {
                // Notes are listed only for the staff id held in the session, never for an id the
                // client passes.
                string loggedInUsr = Session["StaffId"].ToString();

                List<TODO_NOTES> notes = blProc.GetToDoNotes(loggedInUsr);

                string json = JsonConvert.SerializeObject(notes);

                return json;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        [HttpPost]
        public string DeleteToDoNote(int id)
        {
            try
            {
                string loggedInUsr = Session["StaffId"].ToString();

                // The session staff id is sent to the business layer along with the note id.
                string response = blProc.DeleteToDoNote(id, loggedInUsr);

                return response;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        [HttpPost]
        public string AddNewToDoNote(TODO_NOTES note)
        {
            try
            {
                // The owner is always set from the session, overwriting any value in the posted
                // note.
                note.CreatedStaff = Session["StaffId"].ToString();
                string response = blProc.AddNewToDoNote(note);

                return response;
            }

            catch (Exception ex)
            {
                throw;
            }
        }

        [HttpPost]
        public string UpdateToDoNote(TODO_NOTES note)
        {
            try
            {
                // As in AddNewToDoNote, the posted owner field is replaced by the session staff id
                // before the update.
                note.CreatedStaff = Session["StaffId"].ToString();
                string response = blProc.UpdateToDoNote(note);

                return response;
            }

            catch (Exception ex)
            {
                throw;
            }
        }

    }
}
