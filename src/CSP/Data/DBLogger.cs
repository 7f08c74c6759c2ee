/*
 * Writes error and info log rows through one CSPEntities context held for the object's lifetime.
 * Each write saves at once, and any exception is caught and dropped, so a logging failure does not
 * reach the caller.
 */
using CSP.Models;
using System;

namespace CSP.Data
{
    public class DBLogger
    {
        CSPEntities db;        
        
        public DBLogger()
        {
            db = new CSPEntities();
        }

        internal void ErrorLogDb(LOG_ERROR dbItem)
        {
            try
            {
                db.LOG_ERROR.Add(dbItem);
                db.SaveChanges();
            }
            catch (Exception)
            {
                // ignore
            }
        }

        internal void InfoLogDb(LOG_INFO dbItem)
        {
            try
            {
                db.LOG_INFO.Add(dbItem);
                db.SaveChanges();
            }
            catch (Exception)
            {
                // ignore
            }
        }
    }
}
