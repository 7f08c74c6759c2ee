/*
 * Serves incident pages from BLProcessor data: a list of all incidents and a single incident,
 * whose id is also kept in session state. Unlike AppController's actions of the same names, these
 * carry no SessionHandle attribute.
 */
using CSP.BL;
using CSP.Models;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;

namespace CSP.Controllers
{
    public class IncidentController : Controller
    {
        BLProcessor blProc;

        public IncidentController()
        {
            blProc = new BLProcessor();
        }

        // GET: Incident
        public ActionResult Index()
        {
            return View();
        }

        public ActionResult AllIncidents()
        {
            List<INCIDENT> incidents = blProc.GetAllIncidents();
            return View(incidents);
        }

        public ActionResult IncidentView(string id, string cat)
        {
            if (id == null)
            {
                return RedirectToAction("AllIncidents");
            }
            // Convert.ToInt32 throws a FormatException for a non-numeric id. An id with no match
            // yields whatever GetIncidentById returns for no row.
            INCIDENT incident = blProc.GetIncidentById(Convert.ToInt32(id));
            Session["IncidentId"] = id;
            return View(incident);
        }
    }
}
