/*
 * Expands a doctor's slot schedules over a date range and reads the blocks and doctor lists the
 * booking page needs. ScheduleBLL yields one row per date and schedule, carrying that date's from,
 * to and break times. AppBlockBLL gives the blocked periods for the same range, and DoctorBLL
 * lists doctors.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Cylaza.Sysatro.CAS.Core;

namespace Cylaza.Sysatro.CAS.Domain
{
    public class ScheduleBLL
    {
        /// <summary>One row per date in [from, to] on which a slot schedule of the doctor applies, its times on that date.</summary>
        public DataTable GetScheduleForDoctor(string doctor, DateTime from, DateTime to, string hospital)
        {
            // generate_series makes one date per day from @p1 to @p2 inclusive, and the cross join
            // pairs each date with every schedule. A pair stays when the date lies within the
            // schedule's validity and its to_char DY weekday, such as MON, occurs in sch_days; a
            // null sch_days means every day. A missing break falls back to fromtime, which makes a
            // zero-length break.
            return Db.Query(@"select to_char(d, 'DD/MM/YYYY') ""datestring"", d + s.sch_fromtime ""fromTime"", d + s.sch_totime ""ToTime"",
                    s.sch_slotduration ""SlotDuation"", d + coalesce(s.sch_breakstart, s.sch_fromtime) ""BreakStartTime"",
                    d + coalesce(s.sch_breakend, s.sch_fromtime) ""BreakEndTime"", s.do_code ""DocCode"", s.sch_code ""ScheduleCode"",
                    s.opdc_code ""OPDC_CODE"", s.sch_title ""ScheduleTitle""
                from schedule s, (select generate_series(@p1::date, @p2::date, interval '1 day')::date d) g
                where s.do_code = @p0 and s.ho_code = @p3 and d between s.sch_fromdate and s.sch_todate
                    and (s.sch_days is null or position(to_char(d, 'DY') in upper(s.sch_days)) > 0)
                order by d, s.sch_fromtime", doctor, from, to, hospital);
        }
    }

    public class AppBlockBLL
    {
        /// <summary>The doctor's blocked periods (times, or tokens of a session) in [from, to].</summary>
        public DataTable GetAppSlotBlockingForDoctor(string hospital, string doctor, DateTime from, DateTime to)
        {
            // Times come back both as that day's timestamps and as HHMM integers for
            // DataTable.Select; the token-range columns pass through unchanged.
            return Db.Query(@"select do_code ""AB_DoctorCode"", cs_code ""AB_SessionCode"", ab_date + ab_appfrom ""AB_AppFrom"", ab_date + ab_appto ""AB_AppTo"",
                    to_char(ab_appfrom, 'HH24MI')::int ""AB_AppNFrom"", to_char(ab_appto, 'HH24MI')::int ""AB_AppNTo"",
                    apn_fromtoken ""APN_FROMTOKEN"", apn_totoken ""APN_TOTOKEN""
                from app_block where ho_code = @p0 and do_code = @p1 and ab_date between @p2::date and @p3::date", hospital, doctor, from, to);
        }
    }

    public class DoctorBLL
    {
        /// <summary>The doctor, when he has token sessions.</summary>
        public IList<DoctorDto> GetDoctorHaveAppCession(string doctor)
        {
            var doctors = new List<DoctorDto>();
            // A doctor with no consult session gets an empty list, and so does an unknown code.
            foreach (DataRow row in Db.Query(@"select do_code, doc_name, doc_speciality from doctor d
                where do_code = @p0 and exists (select 1 from consult_session s where s.do_code = d.do_code)", doctor).Rows)
            {
                doctors.Add(new DoctorDto { DoCode = (string)row["do_code"], DocName = (string)row["doc_name"], Speciality = (string)row["doc_speciality"] });
            }
            return doctors;
        }

        /// <summary>The doctors; the portal passes the filters empty.</summary>
        public DataTable GetDatatable(params string[] filters)
        {
            return Db.Query(@"select do_code ""DoCode"", doc_name ""DocName"", doc_speciality ""DocSpeciality"", doc_teleconsult ""DOC_TELECONSULT""
                from doctor order by doc_name");
        }
    }
}
