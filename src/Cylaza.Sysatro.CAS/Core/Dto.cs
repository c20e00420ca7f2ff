/*
 * Plain carriers for the rows the BLLs read and for the query conditions they take. Each Criteria
 * key is joined into HospitalBLL's SQL as it stands, and each value is passed as a parameter.
 */
using System.Collections.Generic;

namespace Cylaza.Sysatro.CAS.Core
{
    /// <summary>Column = value conditions handed to a BLL's Retrieve; empty means all rows.</summary>
    public class Criteria : Dictionary<string, object>
    {
    }

    public class HospitalDto
    {
        public string HospitalCode { get; set; }
        public bool CentralHospital { get; set; }
    }

    public class DoctorDto
    {
        public string DoCode { get; set; }
        public string DocName { get; set; }
        public string Speciality { get; set; }
    }

    public class UserRightsDto
    {
        public bool Add { get; set; }
    }

    public class HospitalSettingsDto
    {
        public string FtpImagePath { get; set; }
        public string WebImagePath { get; set; }
    }
}
