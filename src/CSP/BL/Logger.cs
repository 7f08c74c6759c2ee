/*
 * Writes the application's log: Info and Error to the Serilog file in the LogFolder setting,
 * InfoLogDb and ErrorLogDb as rows of LOG_INFO and LOG_ERROR.
 */
using CSP.Data;
using CSP.Models;
using Serilog;
using System;
using System.Configuration;
using System.IO;

namespace CSP.BL
{
    public static class Logger
    {
        static readonly ILogger fileLog = new LoggerConfiguration()
            .WriteTo.File(Path.Combine(ConfigurationManager.AppSettings["LogFolder"], "csp.log"), shared: true)
            .CreateLogger();

        public static void Error(Exception ex)
        {
            fileLog.Error(ex, ex.Message);
        }

        public static void Info(string message)
        {
            fileLog.Information(message);
        }

        public static void InfoLogDb(string message)
        {
            new DBLogger().InfoLogDb(new LOG_INFO { Message = message, CreatedDateTime = DateTime.Now });
        }

        public static void ErrorLogDb(Exception ex)
        {
            new DBLogger().ErrorLogDb(new LOG_ERROR { ErrorInfo = ex.ToString(), CreatedDateTime = DateTime.Now });
        }
    }
}
