/*
 * Exposes two test endpoints that run logging checks through BLProcessorTester and return its
 * reply as text.
 */
using CSP.BL;
using System;
using System.Web.Mvc;

namespace CSP.Controllers.TestHelper
{
    public class TestMangerController : Controller
    {
        BLProcessorTester blProcTester ;

        public TestMangerController()
        {
            blProcTester = new BLProcessorTester();
        }

        // GET: TestManger
        public ActionResult Index()
        {
            return View();
        }

        [HttpGet]
        public string GetLogInfoTestResult(string msg)
        {
            try
            {
                string response = blProcTester.GetLogInfoTestResult(msg);
                return response;
            }
            catch (Exception ex)
            {
                // Errors are returned as the exception message in a normal response instead of
                // being rethrown, so the caller sees the failure text directly.
                return ex.Message;
            }
            
        }

        [HttpGet]
        public string GetLogInfoTestLogDb(string type, string msg)
        {
            try
            {
                // Passes the type and message unchanged to the database logging check; errors are
                // handled as in GetLogInfoTestResult.
                string response = blProcTester.GetLogInfoTestLogDb(type,msg);
                return response;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }

        }
    }
}
