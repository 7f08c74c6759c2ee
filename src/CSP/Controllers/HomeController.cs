/*
 * Serves the home, about and contact pages, all behind the class-level SessionHandle attribute.
 * About turns any exception whose message mentions "Session" into a redirect to the App
 * controller's Login action and rethrows the rest unchanged.
 */
using CSP.Filters;
using System;
using System.Linq;
using System.Security.AccessControl;
using System.Web;
using System.Web.Mvc;

namespace CSP.Controllers
{
    [SessionHandle]
    public class HomeController : Controller
    {
        public ActionResult Index()
        {
            return View();
        }

        public ActionResult About()
        {
            try
            {
                ViewBag.Message = "Your application description page.";
                return View();
            }
            catch (Exception ex)
            {
                // This is a case-sensitive substring match on the message text.
                if (ex.Message.Contains("Session"))
                {
                    return RedirectToAction("Login", "App");
                }

                throw;
            }
        }

        public ActionResult Contact()
        {
            ViewBag.Message = "Your contact page.";

            return View();
        }
    }
}
