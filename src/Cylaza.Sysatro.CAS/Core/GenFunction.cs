/*
 * Small helpers the page uses. They parse and format dates exactly in the invariant culture,
 * append errors to a log file under App_Data, and queue client script on a WebForms page; none of
 * them keeps state between calls.
 */
using System;
using System.Globalization;
using System.IO;
using System.Web.UI;

namespace Cylaza.Sysatro.CAS.Core
{
    public class GenFunction
    {
        /// <summary>
        /// No surrounding spaces are allowed. On failure, value keeps whatever the caller put in
        /// it, so the caller's default survives.
        /// </summary>
        public bool ConvertToDate(string text, ref DateTime value, string format)
        {
            DateTime parsed;
            if (!DateTime.TryParseExact(text, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out parsed))
            {
                return false;
            }
            value = parsed;
            return true;
        }

        public string GetDateString(DateTime value, string format)
        {
            return value.ToString(format, CultureInfo.InvariantCulture);
        }

        public void AddToLogFile(string message, Exception exception)
        {
            // Leaves source and user blank in the log line.
            AddToLogFile(message, exception, "", "");
        }

        /// <summary>Appends the message and the exception to App_Data/CAS.log under the site's root.</summary>
        public void AddToLogFile(string message, Exception exception, string source, string user)
        {
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data");
            Directory.CreateDirectory(folder);
            File.AppendAllText(Path.Combine(folder, "CAS.log"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + " " + source + " " + user + " " + message + Environment.NewLine + exception + Environment.NewLine);
        }

        /// <summary>Registers the script to run when the page arrives; onDocumentReady waits for the whole document.</summary>
        public void RunScript(Page page, string script, bool onDocumentReady)
        {
            if (onDocumentReady)
            {
                script = "$(function(){" + script + "});";
            }
            // The key comes from the script's hash, so the same script registered twice on one
            // page is added once, while different scripts get separate keys.
            page.ClientScript.RegisterStartupScript(page.GetType(), "RunScript" + script.GetHashCode(), script, true);
        }
    }
}
