/*
 * Reads role grants from an authorization table through an Enterprise Library Database created
 * from the connection named JALTATOR_AUTH_Connection. Both methods select grants for an
 * application code and staff id where the database's current time lies between FROM_DATE and
 * TO_DATE. One returns the first row's ROLE_CODE, and the other reports whether any such row
 * exists. The command object is a field that each call replaces, so one instance should not run
 * both queries at once.
 */
using CSP.BL;
using System;
using System.Linq;

namespace CSP.Data
{
    public class DataProcessorOracle
    {
        Microsoft.Practices.EnterpriseLibrary.Data.DatabaseProviderFactory factory;
        Microsoft.Practices.EnterpriseLibrary.Data.Database db;
        System.Data.Common.DbCommand cmd;
        string con = "JALTATOR_AUTH_Connection";

        public DataProcessorOracle()
        {
            factory = new Microsoft.Practices.EnterpriseLibrary.Data.DatabaseProviderFactory();
            db = factory.Create(con);
        }

        internal string GetRoleCodeByStaffId(string AppCode, string staffId)
        {
            try
            {
                // :AppCode and :StaffId are bound parameters, filled by name through
                // AddInParameter.
                string sql = @"Select a.ROLE_CODE from JALTATOR_AUTH_USER_ROLE a 
                                where a.APP_CODE = :AppCode AND a.STAFF_ID = :StaffId 
                                AND sysdate between a.FROM_DATE AND a.TO_DATE";
                cmd = db.GetSqlStringCommand(sql);
                db.AddInParameter(cmd, "AppCode", System.Data.DbType.String, AppCode);
                db.AddInParameter(cmd, "StaffId", System.Data.DbType.String, staffId);

                // Rows[0] throws IndexOutOfRangeException when the user has no current grant. With
                // several grants, the first row returned wins, and without an ORDER BY that order
                // is not fixed. The catch only rethrows.
                string roleCode = db.ExecuteDataSet(cmd).Tables[0].Rows[0][0].ToString();
                return roleCode;
            }
            catch (Exception)
            {
                throw;
            }
        }

        internal bool IsAppSecUser(string AppCode, string staffId)
        {
            try
            {
                string sql = @"Select a.STAFF_ID from JALTATOR_AUTH_USER_ROLE a 
                                where a.APP_CODE = :AppCode AND a.STAFF_ID = :StaffId 
                                AND sysdate between a.FROM_DATE AND a.TO_DATE";
                cmd = db.GetSqlStringCommand(sql);
                db.AddInParameter(cmd, "AppCode", System.Data.DbType.String, AppCode);
                db.AddInParameter(cmd, "StaffId", System.Data.DbType.String, staffId);

                // Returns true when at least one current grant exists. Failures are logged through
                // Logger.ErrorLogDb before being rethrown.
                bool result = db.ExecuteDataSet(cmd).Tables[0].Rows.Count == 0 ? false : true;
                return result;
            }
            catch (Exception ex)
            {
                Logger.ErrorLogDb(ex);
                throw;
            }
        }
    }
}
