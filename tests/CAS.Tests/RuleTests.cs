/*
 * Checks the rules that remove or mark slots and tokens in the views: hospital holidays, doctor
 * leave, blocks and breaks, existing bookings, the per-user limit, the last bookable day,
 * non-consulting days and the internet token sequence. Each test writes rows through Site.Sql
 * against its own hospital and doctor, then reads the views with the helpers from PageTests.
 * Expected values follow from Site's defaults: slots every 15 minutes from 09:00, and a 10:00
 * session of five-minute tokens that offers three internet tokens.
 */
using System;
using System.Globalization;
using System.Linq;
using Xunit;
using static CAS.Tests.PageTests;

namespace CAS.Tests
{
    /// <summary>The rules that the views rest on.</summary>
    public class RuleTests
    {
        /// <summary>
        /// Key of the portal message row; it is not tied to any Site's codes, so the test that uses
        /// it deletes it both before and after.
        /// </summary>
        private const string Message = "PATIENT PORTAL DOCTOR MESSAGE";

        [Fact]
        public void HospitalHolidayClosesTheDayInEveryView()
        {
            var site = new Site();
            site.Schedule();
            site.Session();
            Site.Sql("insert into holiday values (@p0, @p1::date, 'Founders day')", site.Hospital, Day);
            Assert.Contains("Hospital Holiday - Founders day", site.View("AppDayView", Site.Day(Day)));
            // The two day views word the notice differently; the token view has two spaces before
            // the name.
            Assert.Contains("Hospital Holiday -  Founders day", site.View("AppToken_DayView_New", Site.Day(Day)));
            foreach (string view in new[] { "AppWeekView", "AppWeek_Token_View" })
            {
                // Starting the week a day early puts the holiday in the second column. The notice
                // appears exactly once, and that column's heading is followed straight by DocDiv2,
                // so no slots sit under it. Carriage returns are dropped so the check holds with
                // either line ending.
                string html = site.View(view, Site.Day(Day.AddDays(-1)));
                Assert.Single(All(html, "(Hospital Holiday - Founders day)"));
                Assert.Contains(Title(Day) + "</div>\n    <div class='DocDiv' id='DocDiv2'", html.Replace("\r", ""));
            }
        }

        [Fact]
        public void DoctorsLeaveTakesHisSessionOff()
        {
            var site = new Site();
            site.Schedule(to: "11:15");
            string session = site.Session();
            Site.Sql("insert into doctor_leave values (@p0, @p1, @p2::date, 'Conference')", site.Doctor, session, Day);
            // A schedule ending at 11:15 has ten slots. Leave on the 10:00 to 11:00 session
            // removes 10:00 through 11:00, which leaves the four morning slots and 11:15.
            Assert.Equal(new[] { "09:00", "09:15", "09:30", "09:45", "11:15" }, All(site.View("AppDayView", Site.Day(Day)), "data-slot='([^']+)'"));
            foreach (string view in new[] { "AppToken_DayView", "AppToken_DayView_New" })
            {
                string html = site.View(view, Site.Day(Day));
                Assert.Contains("Doctor on Leave", html);
                Assert.DoesNotContain("Book Now", html);
            }
            string week = site.View("AppWeek_Token_View", Site.Day(Day));
            Assert.Single(All(week, "(Doctor on Leave)"));
            // On the leave day the notice shows once, while the six other days keep three internet
            // tokens each: 6 × 3 = 18.
            Assert.Equal(18, All(week, "data-token='([^']+)'").Length);
        }

        [Fact]
        public void BlockAndBreakSkipTheirSlotsOnTheirDay()
        {
            var site = new Site();
            site.Schedule(to: "10:45", breakStart: "10:00", breakEnd: "10:30");
            Site.Sql("insert into app_block values (@p0, @p1, null, @p2::date, '09:15', '09:30', null, null)", site.Hospital, site.Doctor, Day);
            // Slots run from 09:00 to 10:45. The break drops 10:00 and 10:15 on every day, and the
            // block on Day drops 09:15 and 09:30, both ends included.
            Assert.Equal(new[] { "09:00", "09:45", "10:30", "10:45" }, All(site.View("AppDayView", Site.Day(Day)), "data-slot='([^']+)'"));
            string week = site.View("AppWeekView", Site.Day(Day.AddDays(-1)));
            // Starting from the day before, the first ten slots are that day's six, with only the
            // break missing, followed by Day's four.
            Assert.Equal(new[] { "09:00", "09:15", "09:30", "09:45", "10:30", "10:45", "09:00", "09:45", "10:30", "10:45" },
                All(week, "data-slot='([^']+)'").Take(10));
        }

        [Fact]
        public void OwnBookingShowsAndAnothersHidesTheSlot()
        {
            var site = new Site();
            site.Schedule();
            string session = site.Session(internet: 3);
            // Book gives the portal user to this Site's patient only, so 09:15 and token 1 count
            // as the user's own while 09:30 and token 2 count as another's.
            site.Book(Day, "09:15", site.Patient);
            site.Book(Day, "09:30", "someone");
            site.Book(Day, "10:00", site.Patient, session, 1);
            site.Book(Day, "10:05", "someone", session, 2);
            string html = site.View("AppDayView", Site.Day(Day));
            // Both booked slots leave the free list; the user's own one returns as a You Have
            // Booked line and the other one vanishes.
            Assert.Equal(new[] { "09:00", "09:45" }, All(html, "data-slot='([^']+)'"));
            Assert.Contains("09:15</span><span class='SelfApp'>You Have Booked", html);
            string week = site.View("AppWeekView", Site.Day(Day));
            // These are Day's two free slots, then the next day's first.
            Assert.Equal(new[] { "09:00", "09:45", "09:00" }, All(week, "data-slot='([^']+)'").Take(3));
            Assert.Contains("You Have Booked", week);
            html = site.View("AppToken_DayView_New", Site.Day(Day));
            Assert.Contains("Token 1</div></td>", html);
            Assert.Contains("You Have Booked", html);
            // Of tokens 1 to 3, token 1 is shown as the user's booking, token 2 is hidden, and
            // only token 3 is offered.
            Assert.Equal(new[] { "3" }, All(html, "data-token='([^']+)'"));
        }

        [Fact]
        public void PerUserLimitGivesThePortalMessageOrNoSlots()
        {
            var site = new Site();
            site.Schedule();
            // One booking per portal user a day, which the 09:15 booking already reaches.
            Site.Sql("update doctor set doc_appperportaluser = 1 where do_code = @p0", site.Doctor);
            site.Book(Day, "09:15", site.Patient);
            Site.Sql("delete from portal_message where pm_key = @p0", Message);
            // Without the message row the views fall back to plain text, and the div spacing
            // differs between the day and week views.
            Assert.Contains("<div class='NoSlots' >No Slots Available !</div>", site.View("AppDayView", Site.Day(Day)));
            Assert.Contains("<div class='NoSlots'>No Slots Available !</div>", site.View("AppWeekView", Site.Day(Day)));
            Site.Sql("insert into portal_message values (@p0, 'Only one booking a day')", Message);
            try
            {
                string html = site.View("AppDayView", Site.Day(Day));
                Assert.Contains("<div class='NoSlots'>Only one booking a day</div>", html);
                Assert.DoesNotContain("data-slot", html);
                // Only Day is at the limit, so the week shows the message once.
                Assert.Single(All(site.View("AppWeekView", Site.Day(Day)), "(Only one booking a day)"));
            }
            finally
            {
                // Removes the shared row even when an assertion fails, so later tests see the
                // plain fallback again.
                Site.Sql("delete from portal_message where pm_key = @p0", Message);
            }
        }

        [Fact]
        public void LastBookableDayEndsTheWeek()
        {
            var site = new Site(maxFutureDays: 3);
            site.Schedule();
            site.Session();
            foreach (string view in new[] { "AppWeekView", "AppWeek_Token_View" })
            {
                string html = site.View(view, Site.Day(DateTime.Today));
                // With three bookable days, the week stops after today + 2, and the next page has
                // no columns at all.
                Assert.Equal(new[] { Title(DateTime.Today), Title(DateTime.Today.AddDays(1)), Title(DateTime.Today.AddDays(2)) }, Titles(html));
                Assert.Contains("No Schedule Found", html);
                Assert.Empty(Titles(site.View(view, Site.Day(DateTime.Today), 1)));
            }
        }

        [Fact]
        public void NonConsultingDayHasNoTokens()
        {
            var site = new Site();
            site.Session();
            // Marks Day's weekday, as a lowercase invariant three-letter name, as the doctor's
            // non-consulting day.
            Site.Sql("update doctor set doc_noncon = @p0 where do_code = @p1", Day.ToString("ddd", CultureInfo.InvariantCulture).ToLower(), site.Doctor);
            Assert.DoesNotContain("Book Now", site.View("AppToken_DayView", Site.Day(Day)));
            Assert.Contains("Doctor doesn't have Consultation", site.View("AppToken_DayView_New", Site.Day(Day)));
            string week = site.View("AppWeek_Token_View", Site.Day(Day));
            Assert.Single(All(week, "(Doctor doesn't have Consultation)"));
            // The other six days keep their three internet tokens each: 18.
            Assert.Equal(18, All(week, "data-token='([^']+)'").Length);
        }

        [Fact]
        public void InternetTokensFollowStartStepAndCountLessTheBooked()
        {
            var site = new Site();
            // Start 2 and step 3 give tokens 2, 5 and 8. Booking token 5 leaves 2 and 8, at 10:00
            // + 1 × 5 = 10:05 and 10:00 + 7 × 5 = 10:35.
            string session = site.Session(internet: 3, start: 2, step: 3);
            site.Book(Day, "10:20", "someone", session, 5);
            string html = site.View("AppToken_DayView_New", Site.Day(Day));
            Assert.Equal(new[] { "2", "8" }, All(html, "data-token='([^']+)'"));
            Assert.Equal(new[] { "10:05", "10:35" }, All(html, "class='AppTime'>([^<]+)<"));
            Assert.Equal(new[] { "2", "8" }, All(site.View("AppWeek_Token_View", Site.Day(Day)), "data-token='([^']+)'").Take(2));
        }

        [Fact]
        public void InternetTokensOfferedStopAtTheUsersAndTheSessionsCounts()
        {
            var site = new Site();
            string session = site.Session(internet: 3, start: 1, step: 2);
            site.Book(Day, "10:05", site.Patient, session, 2);
            // Start 1 and step 2 give 1, 3 and 5. The user's own booking of token 2 is outside
            // that list but still counts toward the three, so two are offered. The next day still
            // begins with token 1.
            Assert.Equal(new[] { "1", "3" }, All(site.View("AppToken_DayView_New", Site.Day(Day)), "data-token='([^']+)'"));
            Assert.Equal(new[] { "1", "3", "1" }, All(site.View("AppWeek_Token_View", Site.Day(Day)), "data-token='([^']+)'").Take(3));
            // After three own bookings the user's count is used up: Day shows No Slots Available
            // once in the week, and the other six days give 18 tokens.
            site.Book(Day, "10:15", site.Patient, session, 4);
            site.Book(Day, "10:25", site.Patient, session, 6);
            string html = site.View("AppToken_DayView_New", Site.Day(Day));
            Assert.Contains("No Slots Available", html);
            Assert.DoesNotContain("Book Now", html);
            string week = site.View("AppWeek_Token_View", Site.Day(Day));
            Assert.Single(All(week, "(No Slots Available)"));
            Assert.Equal(18, All(week, "data-token='([^']+)'").Length);

            // A second Site with codes of its own: ssn_max set to 2 and one token booked by
            // another patient leave one offer on Day. The next day offers 1 and 3, two being the
            // session's cap.
            var full = new Site();
            session = full.Session(internet: 3, start: 1, step: 2);
            Site.Sql("update consult_session set ssn_max = 2 where cs_code = @p0", session);
            full.Book(Day, "10:05", "someone", session, 2);
            Assert.Equal(new[] { "1" }, All(full.View("AppToken_DayView_New", Site.Day(Day)), "data-token='([^']+)'"));
            Assert.Equal(new[] { "1", "1", "3" }, All(full.View("AppWeek_Token_View", Site.Day(Day)), "data-token='([^']+)'").Take(3));
        }

        [Fact]
        public void DayViewReadsItsDateAndDoctor()
        {
            var site = new Site();
            site.Schedule();
            string today = "Appointment Slots on <b>" + DateTime.Today.ToString("dd MMMM yyyy, dddd", CultureInfo.InvariantCulture);
            // An unreadable date falls back to today, and doctor "0" asks for a doctor instead of
            // listing slots.
            Assert.Contains(today, site.View("AppDayView", "not a date"));
            Assert.Contains("Please select any doctor for booking", site.View("AppDayView", Site.Day(Day), doctor: "0"));
        }
    }
}
