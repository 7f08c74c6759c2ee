/*
 * Checks a staff member's sign-in: the password with the directory, the access with the
 * application's role table, and gives the role code.
 */
using CSP.Data;
using System;
using System.Configuration;
using System.DirectoryServices.AccountManagement;

namespace CSP.BL
{
    public class LoginProc
    {
        DataProcessorOracle DataProcOracle;
        /// <summary>
        /// Read once per instance. Both checks below are scoped by this code.
        /// </summary>
        string appCode = ConfigurationManager.AppSettings["AppCode"];

        public LoginProc()
        {
            DataProcOracle = new DataProcessorOracle();
        }

        internal bool IsValidStaff(string staffId, string otherInfo)
        {
            try
            {
                using (PrincipalContext pc = new PrincipalContext(ContextType.Domain, ConfigurationManager.AppSettings["ADDomain"]))
                {
                    // A user passes only if the directory accepts the password and the application
                    // table also lists them. The table is not queried when the password fails.
                    return pc.ValidateCredentials(staffId, otherInfo) && DataProcOracle.IsAppSecUser(appCode, staffId);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                // Rethrowing with a bare throw keeps the original stack trace after the error is
                // logged.
                throw;
            }
        }

        internal string GetRoleCodeByStaffId(string staffId)
        {
            try
            {
                // Role lookups use the same application code as the access check.
                return DataProcOracle.GetRoleCodeByStaffId(appCode, staffId);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                throw;
            }
        }
    }
}
