// Stand-in for the patient portal's sign-in service, which is not part of this project.
// It checks no password: it puts HoCode, PortalUser, PortalPatient and GraceDays, as given in the
// query string, into the session, as the portal's sign-in does, and opens the New Appointment page.
// Without them it shows a form that asks for them. web.config serves it as SignIn.ashx.
using System.Web;
using System.Web.SessionState;

public class PortalSignIn : IHttpHandler, IRequiresSessionState
{
    public bool IsReusable
    {
        get { return true; }
    }

    public void ProcessRequest(HttpContext context)
    {
        string[] keys = { "HoCode", "PortalUser", "PortalPatient", "GraceDays" };
        if (context.Request.QueryString["PortalPatient"] == null)
        {
            context.Response.Write("<form>");
            foreach (string key in keys)
            {
                context.Response.Write(key + " <input name='" + key + "'/> ");
            }
            context.Response.Write("<button>Sign in</button></form>");
            return;
        }
        foreach (string key in keys)
        {
            context.Session[key] = context.Request.QueryString[key];
        }
        context.Response.Redirect("~/PPortal/NewAppointment.aspx");
    }
}
