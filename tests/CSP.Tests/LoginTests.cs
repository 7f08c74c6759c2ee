// CSP's sign-in through HTTP as the browser calls it, with the directory off (8082) and on (8080:
// stubs/AccountManagement/directory.txt and the role rows of stubs/postgres/start.sh), and its pages.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using Xunit;

namespace CSP.Tests
{
    /// <summary>
    /// A new Site has no session, and guarded pages redirect it to /App/Login until a sign-in
    /// answers "OK".
    /// </summary>
    public class LoginTests
    {
        /// <summary>
        /// Sends the password in the form field named otherInfo. The answer text is returned as is:
        /// "OK" on success and "No Valid Access !" on refusal, as the tests below check.
        /// </summary>
        static string SignIn(Site site, string staffId, string password)
        {
            return site.Post("LoginServices/LoginUser", new Dictionary<string, string> { { "staffId", staffId }, { "otherInfo", password } });
        }

        /// <summary>
        /// Checks for a 302 whose Location ends in /App/Login, which works because Send doesn't
        /// follow the redirect.
        /// </summary>
        static void AssertToLogin(Site site, string path)
        {
            HttpResponseMessage response = site.Send(HttpMethod.Get, path);
            Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
            Assert.EndsWith("/App/Login", response.Headers.Location.ToString());
        }

        static string Body(HttpResponseMessage response)
        {
            // Blocks on .Result to read the body synchronously.
            return response.Content.ReadAsStringAsync().Result;
        }

        [Fact]
        public void WithoutDirectoryAnyStaffSignsInAndOpensGuardedPages()
        {
            Site site = new Site();
            // Eight hex characters from a GUID make a staff id nothing else knows. Without the
            // directory it still signs in, even with an empty password.
            string staffId = Guid.NewGuid().ToString("N").Substring(0, 8);
            // The index redirects before sign-in, which shows that the sign-in is what opens it.
            AssertToLogin(site, "App/Index");
            Assert.Equal("OK", SignIn(site, staffId, ""));
            Assert.Contains("Signed in as " + staffId, site.Get("App/Index"));
        }

        [Fact]
        public void WithDirectoryAccountWithCurrentRoleSignsIn()
        {
            Site site = new Site(Site.WithDirectory);
            Assert.Equal("OK", SignIn(site, "10001", "Pass10001"));
            Assert.Contains("Signed in as 10001", site.Get("App/Index"));
        }

        [Theory]
        [InlineData("10001", "wrong")]      // the directory refuses the password
        [InlineData("10002", "Pass10002")]  // the directory accepts, the role row's dates have passed
        public void WithDirectoryRefusedSignInLeavesNoSession(string staffId, string password)
        {
            Site site = new Site(Site.WithDirectory);
            Assert.Equal("No Valid Access !", SignIn(site, staffId, password));
            // The index still redirects after the refusal, so no session was left behind.
            AssertToLogin(site, "App/Index");
        }

        [Fact]
        public void LogOutClearsTheSession()
        {
            Site site = Site.SignedIn();
            // LogOut answers with the redirect itself, and afterwards another guarded page
            // redirects too.
            AssertToLogin(site, "App/LogOut");
            AssertToLogin(site, "App/AllIncidents");
        }

        [Fact]
        public void PagesRender()
        {
            string subject = "view " + Guid.NewGuid();
            // The GUID subject lets the list and view pages be checked for this incident; Scalar's
            // id is used in the paths as it comes.
            object id = Site.Scalar("INSERT INTO INCIDENTS (Status, BaseEmailSubject) VALUES ('Queued', @p0); SELECT LAST_INSERT_ID()", subject);
            Site site = Site.SignedIn();
            // Each page path maps to text its HTML must contain, often the service URL that its
            // script calls.
            var pages = new Dictionary<string, string>
            {
                { "App/Login", "name=\"otherInfo\"" }, { "App/Index", "DashboardServices/GetToDoNotes" }, { "App/AllIncidents", "TestServices/GetAllIncidents" },
                { "App/DragMessage", "IncidentServices/SaveNewIncident" }, { "App/IncidentView/" + id, "IncidentServices/SendMailViaApp" },
                { "Home/Index", "Home" }, { "Home/About", "Your application description page." }, { "Incident/Index", "Incidents" },
                { "Incident/AllIncidents", subject }, { "Incident/IncidentView/" + id, subject }, { "TestServices/Index", "Test services" },
                { "TestManger/Index", "Test manager" }, { "Home/Contact", "Your contact page." }
            };
            foreach (var page in pages)
            {
                HttpResponseMessage response = site.Send(HttpMethod.Get, page.Key);
                // The message carries the path and status, so a failure names the page.
                Assert.True(response.StatusCode == HttpStatusCode.OK, page.Key + ": " + response.StatusCode);
                Assert.Contains(page.Value, Body(response));
            }
            Assert.Contains("Signed in as 10001", site.Get("App/Index"));   // the home and contact pages keep who signed in
            // "none" is not a number, so the view fails, answering 500 with the error page.
            HttpResponseMessage error = site.Send(HttpMethod.Get, "Incident/IncidentView/none");
            Assert.Equal(HttpStatusCode.InternalServerError, error.StatusCode);
            Assert.Contains("An error occurred", Body(error));
        }
    }
}
