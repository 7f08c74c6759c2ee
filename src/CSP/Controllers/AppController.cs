/*
 * Serves the application's pages: Login and LogOut carry no SessionHandle attribute, while the
 * home, incident list, drag message and incident pages do. IncidentView keeps the chosen incident
 * id and a fresh time-stamp reference in session state for later requests.
 */
using System;
using System.Web;
using System.Web.Mvc;
using CSP.Filters;

namespace CSP.Controllers
{
    public class AppController : Controller
    {
        [SessionHandle]
        public ActionResult Index()
        {
            return View();
        }

        public ActionResult Login()
        {
            return View();
        }

        /// <summary>
        /// Clears every session value, then abandons the session, then sends the user to Login.
        /// </summary>
        public ActionResult LogOut()
        {
            Session.Clear();
            Session.Abandon();
            return RedirectToAction("Login");
        }

        [SessionHandle]
        public ActionResult AllIncidents()
        {
            return View();
        }

        [SessionHandle]
        public ActionResult DragMessage()
        {
            return View();
        }

        [SessionHandle]
        public ActionResult IncidentView(string id)
        {
            // With no id but an incident already in session, it goes back to the list. With no id
            // and none in session, it still renders the view and stores a null IncidentId.
            if (id == null && Session["IncidentId"] != null)
            {
                return RedirectToAction("AllIncidents");
            }

            // The millisecond stamp is 15 digits, so each opening of the page gets a new
            // reference.
            Session["AttachmentRef"] = DateTime.Now.ToString("yyMMddHHmmssfff");
            Session["IncidentId"] = id;
            return View();
        }
    }
}
