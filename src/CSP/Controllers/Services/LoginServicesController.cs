/*
 * Logs a staff member in by filling the session entries that other controllers read, chiefly
 * StaffId, either directly or after a credential check.
 */
using CSP.BL;
using Serilog;
using System;
using System.Configuration;
using System.Web.Mvc;

namespace CSP.Controllers.Services
{
    public class LoginServicesController : Controller
    {
        LoginProc loginProc;

        public LoginServicesController()
        {
            loginProc = new LoginProc();
        }

      

        [HttpPost]
        public string LoginUser(string staffId, string otherInfo)
        { 
            try
            {
                // Compared as an exact, case-sensitive string: only "false" skips validation and
                // any other value checks the credentials; a missing key makes ToString throw,
                // which is logged and rethrown.
                if(ConfigurationManager.AppSettings["ADActive"].ToString() == "false")
                {
                    Session["StaffId"] = staffId;
                    Session["StaffName"] = "";
                    Session["StaffRoleId"] = "";
                    Session["StaffRoleName"] = "";

                    return "OK"; // service result
                }

                else
                {
                    bool isValid = loginProc.IsValidStaff(staffId, otherInfo);

                    if (isValid)
                    {
                        Session["StaffId"] = staffId;
                        Session["StaffName"] = "";
                        // Only the validated branch fills the role id; the name entries stay empty
                        // in both branches.
                        Session["StaffRoleId"] = loginProc.GetRoleCodeByStaffId(staffId);
                        Session["StaffRoleName"] = "";

                        return "OK"; // service result
                    }

                    else
                    {
                        // A failed check ends the whole session, clearing any earlier login.
                        Session.Abandon();
                        return "No Valid Access !";
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error(e);
                throw;
            }
        }
    }
}
