/*
 * Action filter that checks the session for a StaffId before an action runs. When none is present,
 * it redirects to the App controller's Login action instead.
 */
using System.Web.Mvc;
using System.Web.Routing;

namespace CSP.Filters
{
    public class SessionHandle : ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            // Only a missing or null entry triggers the redirect; any stored value counts as a
            // staff session.
            if (filterContext.HttpContext.Session["StaffId"] == null)
            {
                filterContext.Result = new RedirectToRouteResult(
                    new RouteValueDictionary(new { controller = "App", action = "Login" }));
                filterContext.Result.ExecuteResult(filterContext.Controller.ControllerContext);
            }
        }
    }
}
