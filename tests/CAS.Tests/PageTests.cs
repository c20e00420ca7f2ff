/*
 * Drives the New Appointment page of the running site over HTTP and checks the HTML it returns.
 * Each test builds its own Site, adds a schedule, session or bookings to the database, then calls
 * a view method or posts the page back and matches the markup with regular expressions. All,
 * Titles and Title are shared helpers that RuleTests imports statically, so the patterns and date
 * formats here decide how both classes read the views.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

namespace CAS.Tests
{
    /// <summary>Each view and control of the New Appointment page, through the running site.</summary>
    public class PageTests
    {
        /// <summary>
        /// Two days ahead, so it lies after today and inside the default range of 30 bookable days;
        /// being static, it is computed once when the class is first used.
        /// </summary>
        public static readonly DateTime Day = DateTime.Today.AddDays(2);

        /// <summary>
        /// Returns the first capture group of every match in document order, or an empty array when
        /// nothing matches; that is why count-only patterns such as "(Book Now)" still wrap their
        /// text in a group.
        /// </summary>
        public static string[] All(string html, string pattern)
        {
            return Regex.Matches(html, pattern).Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
        }

        /// <summary>
        /// Reads the date line of each day column heading, the text after the day name and its
        /// &lt;br/&gt;, in column order, so it compares directly against Title.
        /// </summary>
        public static string[] Titles(string html)
        {
            return All(html, @"class='ScheduleTitle' style=''>\w+<br/>([^<]+)<");
        }

        /// <summary>
        /// Uses the invariant culture so month abbreviations come out in English whatever the test
        /// machine's culture is.
        /// </summary>
        public static string Title(DateTime date)
        {
            return date.ToString("dd MMM yyyy", CultureInfo.InvariantCulture);
        }

        [Fact]
        public void SlotDayViewShowsTheDaysFreeSlots()
        {
            var site = new Site();
            site.Schedule();
            string html = site.View("AppDayView", Site.Day(Day));
            Assert.Contains("Appointment Slots on <b>" + Day.ToString("dd MMMM yyyy, dddd", CultureInfo.InvariantCulture), html);
            // The default schedule runs from 09:00 to 09:45 in 15-minute steps, which gives these
            // four free slots, each with exactly one Book Now.
            Assert.Equal(new[] { "09:00", "09:15", "09:30", "09:45" }, All(html, "data-slot='([^']+)'"));
            Assert.Equal(4, All(html, "(Book Now)").Length);
        }

        [Fact]
        public void SlotWeekViewShowsSevenDaysAndPages()
        {
            var site = new Site();
            site.Schedule();
            string html = site.View("AppWeekView", Site.Day(DateTime.Today));
            // The week starts at the given date and shows seven days; at four slots a day that
            // makes 28 slots.
            Assert.Equal(Enumerable.Range(0, 7).Select(i => Title(DateTime.Today.AddDays(i))), Titles(html));
            Assert.Equal(28, All(html, "data-slot='([^']+)'").Length);
            // CurPage 1 moves the first column seven days forward and -1 moves it seven days back.
            Assert.Equal(Title(DateTime.Today.AddDays(7)), Titles(site.View("AppWeekView", Site.Day(DateTime.Today), 1))[0]);
            Assert.Equal(Title(DateTime.Today.AddDays(-7)), Titles(site.View("AppWeekView", Site.Day(DateTime.Today), -1))[0]);
        }

        [Fact]
        public void TokenDayViewShowsEachTokenBookedOrFree()
        {
            var site = new Site();
            string session = site.Session(book: 3);
            // Three tokens are open for booking; token 2 is booked by another patient with a
            // remark, which shows in its title and leaves two Book Now links.
            site.Book(Day, "10:05", "someone", session, 2, "fever");
            string html = site.View("AppToken_DayView", Site.Day(Day));
            Assert.Contains("Dr. Ann Lee (Dermatology) on " + Day.ToString("dd MMMM yyyy, dddd", CultureInfo.InvariantCulture), html);
            // A token number can appear more than once in its markup, hence Distinct.
            Assert.Equal(new[] { "1", "2", "3" }, All(html, "data-token='([^']+)'").Distinct());
            Assert.Contains("title='Booked [ fever ]'", html);
            Assert.Equal(2, All(html, "(Book Now)").Length);
        }

        [Fact]
        public void PortalTokenDayViewShowsTheInternetTokensWithTheirTimes()
        {
            var site = new Site();
            site.Session(internet: 3);
            string html = site.View("AppToken_DayView_New", Site.Day(Day));
            Assert.Equal(new[] { "1", "2", "3" }, All(html, "data-token='([^']+)'"));
            // Tokens are five minutes apart from the session's 10:00 start, so token n shows at
            // 10:00 plus (n - 1) × 5 minutes.
            Assert.Equal(new[] { "10:00", "10:05", "10:10" }, All(html, "class='AppTime'>([^<]+)<"));
        }

        [Fact]
        public void TokenWeekViewShowsTheInternetTokensOfSevenDays()
        {
            var site = new Site();
            site.Session(internet: 2);
            string html = site.View("AppWeek_Token_View", Site.Day(DateTime.Today));
            Assert.Equal(Enumerable.Range(0, 7).Select(i => Title(DateTime.Today.AddDays(i))), Titles(html));
            // Two internet tokens on each of seven days give 14 bold token numbers.
            Assert.Equal(14, All(html, "<b>(\\d+)</b>").Length);
            Assert.Equal(Title(DateTime.Today.AddDays(7)), Titles(site.View("AppWeek_Token_View", Site.Day(DateTime.Today), 1))[0]);
        }

        [Fact]
        public void ChoosingADoctorShowsHisProfileAndTheFirstItemHidesIt()
        {
            var site = new Site();
            // Posting the doctor's code loads the name, photo, profile and speciality, plus a
            // script that shows the profile and week buttons.
            string html = PostBack(site, site.Doctor);
            Assert.Contains("<span id=\"docname\">ann lee</span>", html);
            Assert.Matches("<img src=\"[^\"]*/PPImages/ann.png\" id=\"btnclptnt\"", html);
            Assert.Contains("<div id=\"txtprofile\">Skin doctor</div>", html);
            Assert.Contains("id=\"hidspeciality\" type=\"hidden\" value=\"dermatology\"", html);
            Assert.Contains("$('#divShowDocProfile,#btnweekview').show();", html);
            // "0" is the Select Doctor item, so the postback empties those fields, puts the
            // no-photo image in place and hides the buttons.
            html = PostBack(site, "0");
            Assert.Contains("<span id=\"docname\" style=\"display:none;\"></span>", html);
            Assert.Contains("<img src=\"img/nophoto.png\" id=\"btnclptnt\"", html);
            Assert.Contains("$('#divShowDocProfile,#btnweekview').hide();", html);
        }

        [Fact]
        public void PageLoadShowsThePatientsPhotoAndTheLists()
        {
            var site = new Site();
            string html = site.Page();
            // The photo comes from the signed-in patient's row and is set both in the markup and
            // by a script.
            Assert.Matches("<img src=\"[^\"]*PatientPhoto.tom.jpg\" id=\"imgPhoto\"", html);
            Assert.Matches(@"\$\('#imgPhoto,#imgPhot'\).attr\('src','[^']*/PatientPhoto/tom.jpg'\);", html);
            Assert.Contains("<option selected=\"selected\" value=\"" + site.Patient + "\">Tom Test</option>", html);
            // The doctor list starts with the Select Doctor item, value 0, followed by this Site's
            // doctor.
            Assert.Matches("id=\"cmbDoctor\"[^>]*>\\s*<option value=\"0\">Select Doctor</option>", html);
            Assert.Contains("<option value=\"" + site.Doctor + "\">ann lee</option>", html);
        }

        /// <summary>
        /// Simulates the postback raised by btnloaddrdata: it fetches the page and posts back its
        /// hidden state fields along with the chosen doctor and patient.
        /// </summary>
        private static string PostBack(Site site, string doctor)
        {
            string page = site.Page();
            // Picks up every field named with two underscores and capitals, such as the view
            // state. The pattern needs name, id and value in that order. Values are HTML-decoded
            // because the form posts them raw, and a repeated name would make ToDictionary throw.
            var form = Regex.Matches(page, "name=\"(__[A-Z]+)\" id=\"[^\"]*\" value=\"([^\"]*)\"").Cast<Match>()
                .ToDictionary(m => m.Groups[1].Value, m => System.Net.WebUtility.HtmlDecode(m.Groups[2].Value));
            form["__EVENTTARGET"] = "btnloaddrdata";
            form["cmbDoctor"] = doctor;
            form["cmbPatient"] = site.Patient;
            // .Result blocks until the response arrives, and EnsureSuccessStatusCode turns an
            // error page into a failed test.
            HttpResponseMessage response = site.Client.PostAsync(Site.Root + "PPortal/NewAppointment.aspx", new FormUrlEncodedContent(form)).Result;
            response.EnsureSuccessStatusCode();
            return response.Content.ReadAsStringAsync().Result;
        }
    }
}
