/*
 * Registers filters that run for every controller action in the application.
 */
using System.Web;
using System.Web.Mvc;

namespace CSP
{
    public class FilterConfig
    {
        public static void RegisterGlobalFilters(GlobalFilterCollection filters)
        {
            // HandleErrorAttribute catches unhandled action exceptions and renders the shared
            // Error view when custom errors are enabled.
            filters.Add(new HandleErrorAttribute());
        }
    }
}
