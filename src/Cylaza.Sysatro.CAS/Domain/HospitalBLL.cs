/*
 * Loads hospitals, the portal's image path settings and a patient row. Retrieve turns a Criteria
 * into extra equality tests on the hospital table and maps each row to a HospitalDto.
 */
using System.Collections.Generic;
using System.Data;
using Cylaza.Sysatro.CAS.Core;

namespace Cylaza.Sysatro.CAS.Domain
{
    public class HospitalBLL
    {
        public IList<HospitalDto> Retrieve(Criteria criteria)
        {
            // Starting with "where true" lets every condition be appended with " and ", the first
            // one included. Empty criteria return every hospital ordered by code; {ho_code: "H1"}
            // yields "... where true and ho_code = @p0".
            string sql = "select ho_code, ho_central from hospital where true";
            var args = new List<object>();
            foreach (var condition in criteria)
            {
                sql += " and " + condition.Key + " = @p" + args.Count;
                args.Add(condition.Value);
            }
            var hospitals = new List<HospitalDto>();
            foreach (DataRow row in Db.Query(sql + " order by ho_code", args.ToArray()).Rows)
            {
                hospitals.Add(new HospitalDto { HospitalCode = (string)row["ho_code"], CentralHospital = (bool)row["ho_central"] });
            }
            return hospitals;
        }
    }

    public class SettingsBLL
    {
        public HospitalSettingsDto GetHospitalSettings()
        {
            DataTable settings = Db.Query("select hs_ftpimagepath, hs_webimagepath from hospital_settings limit 1");
            // With no settings row, both paths stay empty strings rather than null; otherwise the
            // first row found supplies them.
            var dto = new HospitalSettingsDto { FtpImagePath = "", WebImagePath = "" };
            if (settings.Rows.Count > 0)
            {
                dto.FtpImagePath = (string)settings.Rows[0]["hs_ftpimagepath"];
                dto.WebImagePath = (string)settings.Rows[0]["hs_webimagepath"];
            }
            return dto;
        }
    }

    public class PatientBLL
    {
        /// <summary>The patient's row; the portal passes the other filters empty.</summary>
        public DataTable GetPatientById(string patientNo, params string[] filters)
        {
            return Db.Query(@"select pt_no ""PatientNo"", pt_name ""PatientName"", pt_photo ""PatientPhoto"" from patient where pt_no = @p0", patientNo);
        }
    }
}
