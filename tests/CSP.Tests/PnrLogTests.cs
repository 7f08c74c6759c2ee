// CSP's booking look-ups against the reservation stand-in (stubs/reservation, bookings.json) and its logging jobs,
// through HTTP: the log file is LogFolder's csp.log, the database rows are LOG_INFO and LOG_ERROR.
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

namespace CSP.Tests
{
    public class PnrLogTests
    {
        /// <summary>
        /// The file the site writes its log to; the tests read it back after each call.
        /// </summary>
        const string LogFile = "/tmp/csp/logs/csp.log";
        readonly Site site = Site.SignedIn();

        /// <summary>
        /// Answers the whole log text, or "" when no file exists yet. FileShare.ReadWrite lets it
        /// open the file while the site still has it open for writing.
        /// </summary>
        static string Log()
        {
            if (!File.Exists(LogFile))
                return "";
            using (var reader = new StreamReader(new FileStream(LogFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                return reader.ReadToEnd();
        }

        [Fact]
        public void RealTimeAddsThenUpdatesBookingAndGetPnrInfoFindsIt()
        {
            // Deleting the stored row first makes the next call add the booking rather than update
            // it.
            Site.Scalar("DELETE FROM PNR_INFO WHERE Pnr = @p0", "XYZ789");
            JObject added = JObject.Parse(site.Get("PnrServices/GetPnrInfoRealTime?pnr=XYZ789"));
            // The expected values are those the bookings file holds for XYZ789.
            Assert.Equal("LONUL28AA", (string)added["OfficeId"]);
            Assert.Equal(1210m, (decimal)added["PaymentAmount"]);
            // The stored row is marked stale so the second real-time call has to overwrite it;
            // GetPnrInfo then reads only what is stored.
            Site.Scalar("UPDATE PNR_INFO SET Status = 'stale' WHERE Pnr = @p0", "XYZ789");
            site.Get("PnrServices/GetPnrInfoRealTime?pnr=XYZ789");
            JObject stored = JObject.Parse(site.Get("PnrServices/GetPnrInfo?pnr=XYZ789"));
            Assert.Equal("Cancelled", (string)stored["Status"]);
            // The ticket numbers are stored joined by a single space.
            Assert.Equal("6039876543210 6039876543211", (string)stored["TicketNumbers"]);
            Assert.NotNull((DateTime?)stored["RecordCreatedDateTime"]);
            Assert.Contains("Updated PNR Info: XYZ789", Log());
        }

        [Fact]
        public void RealTimeUnknownPnrAnswersNothingAndStoresNothing()
        {
            // An unknown PNR gives an empty body from both calls, and no row is stored.
            Assert.Equal("", site.Get("PnrServices/GetPnrInfoRealTime?pnr=NOSUCH1"));
            Assert.Equal("", site.Get("PnrServices/GetPnrInfo?pnr=NOSUCH1"));
            Assert.Equal(0L, Convert.ToInt64(Site.Scalar("SELECT COUNT(*) FROM PNR_INFO WHERE Pnr = @p0", "NOSUCH1")));
        }

        [Fact]
        public void LogInfoTestResultWritesLogFile()
        {
            string msg = "file-" + Guid.NewGuid();
            Assert.Equal("Logged to file: " + msg, site.Get("TestManger/GetLogInfoTestResult?msg=" + msg));
            // The message is used as a regex as it stands; it is "file-" plus GUID hex and
            // hyphens, so nothing in it is special outside a character class.
            Assert.Matches(@"\[INF\] " + msg, Log());
        }

        [Fact]
        public void LogInfoTestLogDbWritesInfoAndErrorRows()
        {
            string msg = Guid.NewGuid().ToString();
            Assert.Equal("Logged to LOG_INFO: " + msg, site.Get("TestManger/GetLogInfoTestLogDb?type=info&msg=" + msg));
            Assert.Equal("Logged to LOG_ERROR: " + msg, site.Get("TestManger/GetLogInfoTestLogDb?type=error&msg=" + msg));
            Assert.Equal(1L, Convert.ToInt64(Site.Scalar("SELECT COUNT(*) FROM LOG_INFO WHERE Message = @p0", msg)));
            // ErrorInfo begins with the exception type and message, so a prefix LIKE with % finds
            // the row.
            Assert.Equal(1L, Convert.ToInt64(Site.Scalar("SELECT COUNT(*) FROM LOG_ERROR WHERE ErrorInfo LIKE @p0", "System.Exception: " + msg + "%")));
        }

        [Fact]
        public void Test555LogsItsErrorAndFails()
        {
            // Matches an [ERR] line, the next line, then a stack-trace line inside test555, so the
            // logged error must carry its trace.
            Regex logged = new Regex(@"\[ERR\] [^\n]*\n[^\n]*\n\s*at CSP\.Controllers\.IncidentServicesController\.test555");
            // The log accumulates across runs, so matches are counted before the call and the
            // count must grow after it.
            int before = logged.Matches(Log()).Count;
            Assert.Equal(HttpStatusCode.InternalServerError, site.Send(HttpMethod.Get, "IncidentServices/test555").StatusCode);
            Assert.True(logged.Matches(Log()).Count > before);
        }
    }
}
