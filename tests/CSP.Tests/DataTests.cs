// CSP's database jobs through HTTP as the browser calls them, on rows each test makes in MariaDB.
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Xunit;

namespace CSP.Tests
{
    /// <summary>
    /// Each test makes its own rows, marked by their new ids or by fresh GUID text, and asserts
    /// only on those rows or on before/after differences. Rows already in the database therefore
    /// don't change the outcome.
    /// </summary>
    public class DataTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test signs in afresh. The session's
        /// staff id is 10001, the same value Incident writes as CreatedStaff and the one the
        /// comment test expects back.
        /// </summary>
        readonly Site site = Site.SignedIn();

        static int Incident(string status = "Queued", int daysAgo = 0, string email = null)
        {
            return Convert.ToInt32(Site.Scalar("INSERT INTO INCIDENTS (BaseEmail, Status, CreatedStaff, CreatedDate, BaseEmailSubject) " +
                "VALUES (@p0, @p1, '10001', NOW() - INTERVAL @p2 DAY, @p3); SELECT LAST_INSERT_ID()", email, status, daysAgo, "subject " + Guid.NewGuid()));
        }

        /// <summary>
        /// Turns alternating name/value arguments into form fields; for example, Form("Id", "5",
        /// "Status", "Closed") gives Id=5 and Status=Closed. A repeated name keeps its last value,
        /// and an odd count throws on the last name.
        /// </summary>
        static Dictionary<string, string> Form(params string[] pairs)
        {
            var form = new Dictionary<string, string>();
            for (int i = 0; i < pairs.Length; i += 2)
                form[pairs[i]] = pairs[i + 1];
            return form;
        }

        [Fact]
        public void UpdateIncidentChangesRowOrAnswersNotFound()
        {
            int id = Incident();
            // UpdateIncident answers plain text rather than JSON, so the text is compared whole.
            Assert.Equal("Updated Successfully !", site.Post("IncidentServices/UpdateIncident", Form("Id", id + "", "Category", "Cat", "Type", "Ty", "Remarks", "Rem", "Status", "Closed")));
            JObject row = JObject.Parse(site.Get("TestServices/GetIncidentById?incidentId=" + id));
            // The four updated fields are joined into one string so a single assertion checks all
            // of them.
            Assert.Equal("Cat Ty Rem Closed", $"{row["Category"]} {row["Type"]} {row["Remarks"]} {row["Status"]}");
            // -5 can't be an auto-increment id, so it is sure to hit the not-found answer.
            Assert.Equal("Incident Not Found", site.Post("IncidentServices/UpdateIncident", Form("Id", "-5", "Status", "Closed")));
        }

        [Fact]
        public void IncidentLogsListedByIncident()
        {
            int id = Incident();
            // Scalar also runs plain INSERTs; here its result is ignored.
            Site.Scalar("INSERT INTO INCIDENT_LOGS (IncidentId, EmailSender, EmailDirection) VALUES (@p0, 'log@example.com', 'in')", id);
            JArray logs = JArray.Parse(site.Get("IncidentServices/GetIncidentLogssByIncidentId?incidentId=" + id));
            // Single fails unless exactly one log comes back, which shows the list is filtered to
            // this new incident.
            Assert.Equal("log@example.com", (string)logs.Single()["EmailSender"]);
        }

        [Fact]
        public void MailTemplatesListsActiveOnlyAndGivesBody()
        {
            string name = Guid.NewGuid().ToString();
            // One statement inserts an active and an inactive template. For a multi-row INSERT,
            // LAST_INSERT_ID gives the first row's id, so active is the active template's id.
            int active = Convert.ToInt32(Site.Scalar("INSERT INTO MAIL_TEMPLATES (Name, MessageBody, ActiveStatus) VALUES (@p0, @p1, 1), (@p2, 'off', 0); SELECT LAST_INSERT_ID()", name, "body " + name, "off " + name));
            string list = site.Get("IncidentServices/GetMailTemplates?catId=1");
            // The exact object text is matched, so each list entry must hold only Id and Name, in
            // that order.
            Assert.Contains($"{{\"Id\":{active},\"Name\":\"{name}\"}}", list);
            Assert.DoesNotContain("off " + name, list);
            // The body is answered as a JSON string, hence the surrounding quotes.
            Assert.Equal("\"body " + name + "\"", site.Get("IncidentServices/GetMailTemplateBody?TemplateId=" + active));
        }

        [Fact]
        public void AllStatCountsAllTimeAndLastSevenDaysByStatus()
        {
            // Other tests add incidents too, so the stats are read before and after and only the
            // differences are compared.
            JObject before = JObject.Parse(site.Get("DashboardServices/GetAllStat"));
            Incident("Hold", 3);
            Incident("Hold", 10);
            JObject after = JObject.Parse(site.Get("DashboardServices/GetAllStat"));
            Func<string, int> added = key => (int)after[key] - (int)before[key];
            // The row from 3 days ago counts in both CountAllHold and CountWeekHold; the one from
            // 10 days ago counts only in CountAllHold, hence {2, 1}.
            Assert.Equal(new[] { 2, 1 }, new[] { added("CountAllHold"), added("CountWeekHold") });
            // The overall counts may also include incidents added meanwhile by other tests, so
            // only lower bounds are checked.
            Assert.True(added("CountAll") >= 2 && added("CountWeek") >= 1);
        }

        [Fact]
        public void RecentIncidentsAreTodays()
        {
            // The yesterday row is exactly one day older than now, so the window for days=1 must
            // leave it out while keeping the row just made.
            int today = Incident(), yesterday = Incident(daysAgo: 1);
            var ids = JArray.Parse(site.Get("DashboardServices/GetRecentIncidents?days=1")).Select(i => (int)i["Id"]).ToList();
            Assert.Contains(today, ids);
            Assert.DoesNotContain(yesterday, ids);
        }

        [Fact]
        public void ToDoNotesAddUpdateListDeleteOwnOnly()
        {
            string text = Guid.NewGuid().ToString();
            string added = site.Post("DashboardServices/AddNewToDoNote", Form("ToDoNote", text));
            // In an answer such as "To do Note: 42 is Added." the fourth word (index 3) is the id,
            // here "42". The next line then checks the whole text.
            string id = added.Split(' ')[3];
            Assert.Equal($"To do Note: {id} is Added.", added);
            Assert.Equal($"To Do Note:{id} Updated.", site.Post("DashboardServices/UpdateToDoNote", Form("Id", id, "ToDoNote", text + "!")));
            // Ids are read as strings here, matching the string id taken from the add answer.
            Assert.Equal(text + "!", (string)JArray.Parse(site.Get("DashboardServices/GetToDoNotes")).Single(n => (string)n["Id"] == id)["ToDoNote"]);
            // A second session as staff 20002 must be refused both update and delete on 10001's
            // note.
            Site other = Site.SignedIn("20002");
            Assert.Equal("Not Found", other.Post("DashboardServices/UpdateToDoNote", Form("Id", id, "ToDoNote", "x")));
            // Delete takes the field as lower-case "id", unlike Update's "Id".
            Assert.Equal("Not Found", other.Post("DashboardServices/DeleteToDoNote", Form("id", id)));
            Assert.Equal("Ok", site.Post("DashboardServices/DeleteToDoNote", Form("id", id)));
            // The GUID text appears nowhere in the list once the note is deleted.
            Assert.DoesNotContain(text, site.Get("DashboardServices/GetToDoNotes"));
        }

        [Fact]
        public void CommentsSavedAndListedWithFormattedDate()
        {
            int id = Incident();
            // SaveNewComment answers the new comment's id as plain text.
            string newId = site.Post("TestServices/SaveNewComment", Form("IncidentId", id + "", "Comment", "first"));
            JObject comment = (JObject)JArray.Parse(site.Get("TestServices/GetCommentListByIncidentId?incidentId=" + id)).Single();
            Assert.Equal(newId + " first 10001", $"{comment["ID"]} {comment["Comment"]} {comment["StaffId"]}");
            // OtherInfo must equal CreatedDate in the pattern "ddd, dd MMM yyyy @ hh:mm tt": short
            // day name, day, short month, year, then 12-hour time with AM/PM.
            Assert.Equal(((DateTime)comment["CreatedDate"]).ToString("ddd, dd MMM yyyy @ hh:mm tt"), (string)comment["OtherInfo"]);
        }

        [Fact]
        public void IncidentsByBaseEmailAllAndId()
        {
            string email = Guid.NewGuid() + "@example.com";
            int older = Incident(email: email), newer = Incident(email: email);
            // The expected order puts the later-inserted incident first.
            Assert.Equal(new[] { newer, older }, JArray.Parse(site.Get("TestServices/GetIncidentsByBaseEmail?email=" + email)).Select(i => (int)i["Id"]));
            Assert.Contains(newer, JArray.Parse(site.Get("TestServices/GetAllIncidents")).Select(i => (int)i["Id"]));
            Assert.Equal(email, (string)JObject.Parse(site.Get("TestServices/GetIncidentById?incidentId=" + older))["BaseEmail"]);
        }

        [Fact]
        public void AttachmentsUploadedListedAndMailOnesDiscarded()
        {
            // The GUIDs keep file and folder names distinct on each run; "N" gives 32 hex digits
            // without hyphens.
            string id = Incident() + "", name = Guid.NewGuid() + ".txt", refCode = Guid.NewGuid().ToString("N");
            byte[] data = Encoding.ASCII.GetBytes("attached " + name);
            Assert.Equal("ok", site.PostFile("TestServices/UploadAttachments", name, data, Form("IncidentId", id)));
            // The upload is read straight from disk, so the test must run on the same filesystem
            // as the site.
            Assert.Equal(data, File.ReadAllBytes($"/tmp/csp/attachments/{id}/{name}"));
            // Single with type=Gen expects exactly one listed attachment for this new incident,
            // with its full path and byte size.
            JObject row = (JObject)JArray.Parse(site.Get($"TestServices/GetAttachemntsByIncidentId?incidentId={id}&type=Gen")).Single();
            Assert.Equal($"/tmp/csp/attachments/{id}/{name} {data.Length}", $"{row["FileName"]} {row["SizeInBytes"]}");
            Assert.Equal("ok", site.PostFile("TestServices/UploadMailAttachments", name, data, Form("IncidentId", id, "AttachmentRef", refCode)));
            // Mail attachments are stored one folder deeper, under the ref code.
            Assert.Equal(data, File.ReadAllBytes($"/tmp/csp/attachments/{id}/{refCode}/{name}"));
            string mailList = $"TestServices/GetMailAttachemnts?incidentId={id}&refCode={refCode}";
            Assert.Equal(refCode, (string)JArray.Parse(site.Get(mailList)).Single()["RefCode"]);
            Assert.Equal("Ok", site.Post("TestServices/DiscardMailAttachemntsByRefCode", Form("refCode", refCode)));
            // After the discard, the list for that ref code is an empty JSON array.
            Assert.Equal("[]", site.Get(mailList));
        }

        [Fact]
        public void IncidentViewWithoutIdRedirects()
        {
            // The 302 is visible because Send hands back the redirect without following it.
            HttpResponseMessage redirect = site.Send(HttpMethod.Get, "Incident/IncidentView");
            Assert.Equal(HttpStatusCode.Found, redirect.StatusCode);
            Assert.EndsWith("/Incident/AllIncidents", redirect.Headers.Location.ToString());
        }
    }
}
