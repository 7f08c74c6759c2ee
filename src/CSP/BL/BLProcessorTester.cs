/*
 * Serves the logging test pages: writes a message through Logger and answers what was written.
 */
using System;

namespace CSP.BL
{
    public class BLProcessorTester
    {
        public string GetLogInfoTestResult(string msg)
        {
            Logger.Info(msg);
            return $"Logged to file: {msg}";
        }

        public string GetLogInfoTestLogDb(string type, string msg)
        {
            if (type == "error")
            {
                Logger.ErrorLogDb(new Exception(msg));
                return $"Logged to LOG_ERROR: {msg}";
            }
            Logger.InfoLogDb(msg);
            return $"Logged to LOG_INFO: {msg}";
        }
    }
}
