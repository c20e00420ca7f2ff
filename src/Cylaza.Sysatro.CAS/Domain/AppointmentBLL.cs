/*
 * Reads one doctor's appointment-side data for a hospital straight into DataTables through
 * Db.Query. The column aliases are the names the portal page filters on. Times of day come back
 * twice: as timestamps, and as HHMM integers (09:30 becomes 930) so DataTable.Select can compare
 * them as plain numbers. Date arguments are cast to date in SQL, so their time part is dropped and
 * range ends are inclusive.
 */
using System;
using System.Data;

namespace Cylaza.Sysatro.CAS.Domain
{
    public class AppointmentBLL
    {
        /// <summary>The doctor's appointments in [from, to], cancelled ones too.</summary>
        public DataTable GetAppointmentAsDt(string doctor, DateTime from, DateTime to, string hospital)
        {
            // Rows come ordered by day, then start time. The page picks bookings by ApBk_AppCancel
            // = 'N' and by whether the slot's HHMM lies between ApBk_AppNFrom and ApBk_AppNTo.
            return Db.Query(@"select apbk_slno ""ApBk_SLNO"", apbk_doctorcode ""ApBk_DoctorCode"", apbk_appcancel ""ApBk_AppCancel"",
                    to_char(apbk_appfrom, 'HH24MI')::int ""ApBk_AppNFrom"", to_char(apbk_appto, 'HH24MI')::int ""ApBk_AppNTo"",
                    apbk_appdate::timestamp ""APBK_APPDATE"", to_char(apbk_appdate, 'DD/MM/YYYY') ""APBK_CAPPDATE"", apbk_ptno ""ApBk_PtNo"",
                    apbk_ptname ""ApBk_PtName"", apbk_sessioncode ""APBK_SESSIONCODE"", apbk_apptoken ""APBK_APPTOKEN"",
                    apbk_hocode ""ApBk_LocalHospitalCode"", apbk_appremarks ""ApBk_AppRemarks""
                from appointment where apbk_doctorcode = @p0 and apbk_appdate between @p1::date and @p2::date and apbk_hocode = @p3
                order by apbk_appdate, apbk_appfrom", doctor, from, to, hospital);
        }

        public DataTable GetAppointmentAsDtForApi(string doctor, DateTime from, DateTime to, string hospital)
        {
            return GetAppointmentAsDt(doctor, from, to, hospital);
        }

        public DataTable GetHospitalHolidays(string hospital)
        {
            return Db.Query(@"select hod_date::timestamp ""HOD_DATE"", hoc_desc ""HOC_DESC"" from holiday where ho_code = @p0", hospital);
        }

        /// <summary>The sessions the doctor is on leave that day, with their start and end on that day.</summary>
        public DataTable GetDoctorsLeaveFortheDay(string doctor, DateTime date, string hospital)
        {
            // Adding each session's time of day to the leave date yields that day's start and end
            // timestamps. The page needs both to count how many slots the leave covers.
            return Db.Query(@"select l.do_code ""DO_CODE"", l.cs_code ""CS_CODE"", l.doc_remarks ""DOC_REMARKS"",
                    l.dl_date + s.csn_stime ""CSN_STIME"", l.dl_date + s.csn_etime ""CSN_ETIME"",
                    to_char(s.csn_stime, 'HH24MI')::int ""ST_TIME"", to_char(s.csn_etime, 'HH24MI')::int ""EN_TIME""
                from doctor_leave l join consult_session s on s.cs_code = l.cs_code
                where l.do_code = @p0 and l.dl_date = @p1::date and s.ho_code = @p2", doctor, date, hospital);
        }

        /// <summary>The doctor's token sessions; an empty session code means all of them.</summary>
        public DataTable GetDocTokenSettings(string doctor, string hospital, string session)
        {
            // Passing '' for the session makes the first test true for every row; any other value
            // keeps only that session. CSN_STIME is placed on today's date.
            return Db.Query(@"select do_code ""DO_CODE"", cs_code ""CS_CODE"", csc_desc ""CSC_DESC"", current_date + csn_stime ""CSN_STIME"", ssn_advbook ""SSN_ADVBOOK""
                from consult_session where do_code = @p0 and ho_code = @p1 and (@p2 = '' or cs_code = @p2)", doctor, hospital, session);
        }

        public DataTable GetNonConsultingDays(string doctor, string hospital)
        {
            return Db.Query(@"select doc_noncon ""DOC_NONCON"" from doctor where do_code = @p0", doctor);
        }
    }
}
