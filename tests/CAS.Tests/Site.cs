/*
 * Creates one hospital, doctor and patient with codes of their own in the shared PostgreSQL
 * database, signs a browser session in for that patient, and calls the New Appointment page and
 * its view methods the way the page's script does. A test creates a Site, adds rows with Schedule,
 * Session, Book or Sql, then reads HTML through View or Page. The HttpClient's cookies carry the
 * sign-in into every later call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Web.Script.Serialization;
using Npgsql;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CAS.Tests
{
    /// <summary>One hospital, doctor and patient of this test's own, in the database of the running site,
    /// and a browser session signed in through the sign-in stand-in.</summary>
    public class Site
    {
        public const string Root = "http://127.0.0.1:8080/";
        /// <summary>
        /// Its last digit is appended to each id, so Sites created in the same millisecond still
        /// get different codes. Tests run one at a time, so it is never incremented concurrently.
        /// </summary>
        private static int next;
        public readonly string Hospital, Doctor, Patient, User;
        public readonly HttpClient Client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() });

        public Site(int maxFutureDays = 30)
        {
            // Ticks / 10000 counts milliseconds; the last seven digits are kept and the counter
            // digit is appended. For example, 1234567 with next at 3 gives 12345673. Every code
            // uses this id under its own prefix letter.
            string id = (DateTime.Now.Ticks / 10000 % 10000000).ToString() + (next++ % 10);
            Hospital = "H" + id;
            Doctor = "D" + id;
            Patient = "P" + id;
            User = "U" + id;
            // maxFutureDays is the bookable range at which the week views stop.
            Sql("insert into hospital values (@p0, 'Test Hospital', false, @p1, 5)", Hospital, maxFutureDays);
            Sql("insert into doctor values (@p0, 'ann lee', 'dermatology', 'N', null, 5, 'ann.png', 'Skin doctor')", Doctor);
            Sql("insert into patient values (@p0, 'Tom Test', 'tom.jpg')", Patient);
            // Cookies from the sign-in response stay in the client's CookieContainer, so later
            // calls run as this portal user and patient; a failing status throws here.
            Client.GetAsync(Root + "SignIn.ashx?HoCode=" + Hospital + "&PortalUser=" + User + "&PortalPatient=" + Patient + "&GraceDays=0").Result.EnsureSuccessStatusCode();
        }

        public static string Day(DateTime date)
        {
            // The day-first date text that the view methods read.
            return date.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
        }

        public static void Sql(string sql, params object[] args)
        {
            // Opens a fresh connection per statement. Arguments bind by position to @p0, @p1 and
            // so on, and a null becomes DBNull.Value so it is sent as NULL.
            using (var connection = new NpgsqlConnection("Host=127.0.0.1;Port=5432;Database=cas;Username=postgres"))
            using (var command = new NpgsqlCommand(sql, connection))
            {
                for (int i = 0; i < args.Length; i++)
                {
                    command.Parameters.AddWithValue("p" + i, args[i] ?? DBNull.Value);
                }
                connection.Open();
                command.ExecuteNonQuery();
            }
        }

        /// <summary>A slot schedule of the doctor on every day, 09:00 to the last slot at 'to', 15 minutes a slot.</summary>
        public void Schedule(string to = "09:45", string breakStart = null, string breakEnd = null)
        {
            // The code reuses the id, so a Site holds one schedule. It is valid from a week ago to
            // 60 days ahead, and null break times mean no break.
            Sql("insert into schedule values (@p0, @p1, @p2, 'Morning OP', 'OPD', current_date - 7, current_date + 60, null, '09:00', @p3::time, 15, @p4::time, @p5::time)",
                "S" + Doctor.Substring(1), Hospital, Doctor, to, breakStart, breakEnd);
        }

        /// <summary>A token session of the doctor: 10:00 to 11:00, 'book' tokens open, 10 in all; the portal books
        /// 'internet' tokens from 'start' in steps of 'step', 5 minutes a token.</summary>
        public string Session(int book = 3, int internet = 3, int start = 1, int step = 1)
        {
            string session = "C" + Doctor.Substring(1);
            // Same id again, so a Site holds one session; note that the SQL takes step before
            // start.
            Sql("insert into consult_session values (@p0, @p1, @p2, 'Morning session', '10:00', '11:00', @p3, 10, @p4, @p5, @p6, 5, null)",
                session, Hospital, Doctor, book, internet, step, start);
            return session;
        }

        public void Book(DateTime date, string time, string patient, string session = null, int? token = null, string remarks = null)
        {
            // From and to are both the given time. Only this Site's patient gets this Site's user
            // as portal user; anyone else gets "other", which makes the booking count as
            // another's.
            Sql("insert into appointment (apbk_hocode, apbk_doctorcode, apbk_appdate, apbk_appfrom, apbk_appto, apbk_sessioncode, apbk_apptoken, apbk_ptno, apbk_ptname, apbk_portaluser, apbk_appremarks) values (@p0, @p1, @p2::date, @p3::time, @p3::time, @p4, @p5, @p6, 'Someone', @p7, @p8)",
                Hospital, Doctor, date, time, session, token, patient, patient == Patient ? User : "other", remarks);
        }

        /// <summary>Calls a view of the page as its script does, with this session's doctor, hospital and patient.</summary>
        public string View(string method, string date, int curPage = 0, string doctor = null)
        {
            var data = new Dictionary<string, string>
            {
                { "Date", date }, { "CurPage", curPage.ToString() }, { "Doctor", doctor ?? Doctor }, { "Hospital", Hospital },
                { "Patient", Patient }, { "patientname", "Tom Test" }, { "MobileDevice", "False" }
            };
            var body = new Dictionary<string, object> { { "Data", data } };
            // AppToken_DayView is called without the 24-hour format setting; every other view gets
            // it.
            if (method != "AppToken_DayView")
            {
                body["TimeFormatCAS"] = "24";
            }
            var serializer = new JavaScriptSerializer();
            HttpResponseMessage response = Client.PostAsync(Root + "PPortal/NewAppointment.aspx/" + method,
                new StringContent(serializer.Serialize(body), Encoding.UTF8, "application/json")).Result;
            response.EnsureSuccessStatusCode();
            // Page methods answer with JSON that holds the result under "d", which here is the
            // view's HTML.
            return (string)serializer.Deserialize<Dictionary<string, object>>(response.Content.ReadAsStringAsync().Result)["d"];
        }

        public string Page()
        {
            return Client.GetStringAsync(Root + "PPortal/NewAppointment.aspx").Result;
        }
    }
}
