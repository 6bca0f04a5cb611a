// Sign-in stand-in (the real sign-in service is not to be had here): a page that takes user, year, unit and
// team, sets SessionManager's defaults and the forms-authentication cookie, and returns to ReturnUrl.
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using MySessionTools;

namespace SignIn
{
    public class SignInHandler : IHttpHandler, IRequiresSessionState
    {
        public bool IsReusable
        {
            get { return true; }
        }

        public void ProcessRequest(HttpContext context)
        {
            HttpRequest req = context.Request;
            if (req.HttpMethod == "POST" && !string.IsNullOrEmpty(req.Form["user"]))
            {
                SessionManager.Default_Year = req.Form["year"];
                SessionManager.Default_UnitNo = req.Form["unit"];
                SessionManager.Default_TeamNo = req.Form["team"];
                FormsAuthentication.SetAuthCookie(req.Form["user"], false);
                context.Response.Redirect(FormsAuthentication.GetRedirectUrl(req.Form["user"], false), false);
                return;
            }
            context.Response.ContentType = "text/html; charset=utf-8";
            context.Response.Write("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>Sign in</title></head><body>"
                + "<form method=\"post\" action=\"" + HttpUtility.HtmlAttributeEncode(req.RawUrl) + "\">"
                + "User <input name=\"user\"> Year <input name=\"year\" value=\"" + (System.DateTime.Today.Year - 1911) + "\">"
                + " Unit <input name=\"unit\"> Team <input name=\"team\"> <input type=\"submit\" value=\"Sign in\"></form></body></html>");
        }
    }
}
