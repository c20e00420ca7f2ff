/*
 * Answers the booking-limit questions the portal asks before offering slots: the per-user limit,
 * and how many live bookings a user, a session, or a user within a session already has on a day.
 * It also looks up sessions, messages and profile data. Every count skips cancelled appointments
 * (apbk_appcancel other than 'N') and casts the date to date, so only its day part counts.
 */
using System;
using System.Data;

namespace Cylaza.Sysatro.CAS.Domain
{
    public class PortalUserBLL
    {
        public DataTable GetAdvanceBookingParameter(string hospital)
        {
            // Returns one row for a known hospital code and none for an unknown one.
            return Db.Query(@"select mhn_maxfutureappointdays ""MHN_MAXFUTUREAPPOINTDAYS"" from hospital where ho_code = @p0", hospital);
        }

        /// <summary>How many appointments one portal user may hold with the doctor on one day: the doctor's own limit,
        /// else that of the hospital, or of the central hospital when centralFlag is "Y".</summary>
        public int GetAppointmentCount(string centralFlag, string doctor, string hospital)
        {
            // coalesce takes the first non-null value: the doctor's own limit, then the
            // hospital's, then 0. When centralFlag is 'Y' the hospital test becomes ho_central, so
            // the first central hospital's value is used whatever hospital was passed; otherwise
            // it is the row whose code equals hospital. For example, a null doctor limit and a
            // hospital limit of 2 give 2.
            return Db.Count(@"select coalesce((select doc_appperportaluser from doctor where do_code = @p1),
                    (select mhn_appperportaluser from hospital where case when @p0 = 'Y' then ho_central else ho_code = @p2 end limit 1), 0)",
                centralFlag, doctor, hospital);
        }

        public int GetAppointmentCountForUser(string portalUser, DateTime date, string doctor)
        {
            return Db.Count(@"select count(*) from appointment where apbk_portaluser = @p0 and apbk_appdate = @p1::date
                and apbk_doctorcode = @p2 and apbk_appcancel = 'N'", portalUser, date, doctor);
        }

        public int GetAppointmentCountForToken(string session, DateTime date, string doctor)
        {
            return Db.Count(@"select count(*) from appointment where apbk_sessioncode = @p0 and apbk_appdate = @p1::date
                and apbk_doctorcode = @p2 and apbk_appcancel = 'N'", session, date, doctor);
        }

        public int GetAppointmentCountForUserInToken(string portalUser, DateTime date, string session, string doctor)
        {
            return Db.Count(@"select count(*) from appointment where apbk_portaluser = @p0 and apbk_appdate = @p1::date
                and apbk_sessioncode = @p2 and apbk_doctorcode = @p3 and apbk_appcancel = 'N'", portalUser, date, session, doctor);
        }

        /// <summary>A portal message by its key; null when there is none.</summary>
        public string GetInsurancemessage(string key)
        {
            DataTable message = Db.Query("select pm_text from portal_message where pm_key = @p0", key);
            return message.Rows.Count > 0 ? (string)message.Rows[0]["pm_text"] : null;
        }

        public DataTable GetDoctorSessions(string doctor, string hospital)
        {
            // CSN_STIME and DOD_CON_STARTDT are placed on today's date; the other session columns
            // come back raw, and rows are ordered by session start.
            return Db.Query(@"select s.ho_code ""SSC_MHCODE"", s.cs_code ""CS_CODE"", s.csc_desc ""CSC_DESC"", s.ssn_max ""Total"",
                    s.ssn_inettoken ""SSN_INETTOKEN"", s.ssn_advstep ""SSN_ADVSTEP"", s.ssn_inetstart ""SSN_INETSTART"", s.ssn_duration ""SSN_DURATION"",
                    d.doc_noncon ""DOC_NONCON"", current_date + s.dod_con_start ""DOD_CON_STARTDT"", current_date + s.csn_stime ""CSN_STIME""
                from consult_session s join doctor d on d.do_code = s.do_code
                where s.do_code = @p0 and s.ho_code = @p1 order by s.csn_stime", doctor, hospital);
        }

        public DataTable GetUploadedData(string doctor)
        {
            return Db.Query(@"select doc_imagepath, doc_profile, doc_speciality ""SPC_DESC"" from doctor where do_code = @p0", doctor);
        }
    }
}
