/*
 * Registers the global MVC filters and then the routes once, when the web application starts.
 */
using System.Web.Mvc;
using System.Web.Routing;

namespace CSP
{
    public class MvcApplication : System.Web.HttpApplication
    {
        protected void Application_Start()
        {
            FilterConfig.RegisterGlobalFilters(GlobalFilters.Filters);
            RouteConfig.RegisterRoutes(RouteTable.Routes);
        }
    }
}
