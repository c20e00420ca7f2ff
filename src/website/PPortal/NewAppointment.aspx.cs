/*
 * Builds the patient portal's new-appointment page, which shows one doctor's bookable tokens for a
 * single day. A session-enabled web method reads the requested date, then loads that day's doctor
 * leave, the hospital holidays, slot blocks and existing bookings. It walks each of the doctor's
 * sessions at the hospital and returns an HTML fragment. Each session gets a title row, then
 * either a reason it has no slots or one row per internet token. Page_Load sends visitors without
 * a portal patient in session to sign-in, and binds the doctor and patient lists and the patient
 * photo only on the first request.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.Common;
using System.Collections.Generic;
using System.Globalization;
using Cylaza.Sysatro.CAS.Domain;
using Cylaza.Sysatro.CAS.Core;
using System.Text;
using Microsoft.VisualBasic;

public partial class PPortal_NewAppointment : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{

    /// <summary>
    /// Session access is enabled because the method reads HttpContext.Current.Session["Portaluser"]
    /// to count the caller's own bookings. Data must hold the keys Date, MobileDevice, Doctor,
    /// Hospital and Patient. A missing key throws, and the catch block then returns the exception
    /// text. TimeFormatCAS equal to exactly "24" gives 24-hour slot times; any other value gives
    /// 12-hour times with AM/PM.
    /// </summary>
    [System.Web.Services.WebMethod(EnableSession = true)]
    public static string AppToken_DayView_New(Dictionary<string, string> Data, string TimeFormatCAS)
    {
        AppointmentBLL objAppointmentBLL = new AppointmentBLL();
        AppBlockBLL objAppBlockBLL = new AppBlockBLL();
        string dayViewHtml;
        DataTable dtAppBksFinal = new DataTable();
        DataTable dtDoctorLeave;
        DataTable dtHospitalHoliday;
        DataTable dtAppBlocking = new DataTable();
        StringBuilder sessionDetailHtml = new StringBuilder();
        // Holds the token number currently being rendered. It is reset for each session before the
        // token loop starts.
        int toToken = 1;
        bool IsDoctorLeave = false;
        string DrSpeciality = "";
        int blockedTokens = 0;
        string tablestyle = "<table style='width:100%' border='0' cellpadding='0' cellspacing='0' class='tablestyle'>";
        string SpeLeaveRemarks = "";
        bool IsHoliday = false;
        string strHoliday = "";
        GenFunction genFunctions = new GenFunction();
        HospitalDto objHospitalDto = new HospitalDto();
        HospitalBLL objhospitalBLL = new HospitalBLL();
        Criteria objCriteria = new Criteria();
        DateTime Appdate = default(DateTime);
        DateTime slotStart = default(DateTime);
        DateTime slotTime = default(DateTime);
        // Counts how many more free tokens may still be offered as "Book Now" in the current
        // session. It is set from the user's allowance and decremented once per offered row.
        int setOneMoreToken = 0;
        try
        {
            objHospitalDto = objhospitalBLL.Retrieve(objCriteria).ElementAtOrDefault(0);
            // An empty date means today. Mobile clients send yyyy/MM/dd and others send
            // dd/MM/yyyy. If parsing fails, the date silently falls back to today rather than
            // raising an error.
            if (Data["Date"] == "")
                Appdate = DateTime.Today;
            else
            {
                if (Data["MobileDevice"]=="True")
                {
                    if (!genFunctions.ConvertToDate((Data["Date"]), ref Appdate, "yyyy/MM/dd"))
                    {
                        Appdate = DateTime.Today;
                    }
                }
                else
                {
                    if (!genFunctions.ConvertToDate((Data["Date"]), ref Appdate, "dd/MM/yyyy"))
                    {
                        Appdate = DateTime.Today;
                    }
                }
            }

            // Leave, blocks and bookings are all fetched for the single day Appdate to Appdate.
            // Holidays are fetched for the hospital without a date, so the loop below has to find
            // the matching day.
            dtDoctorLeave = new AppointmentBLL().GetDoctorsLeaveFortheDay(Data["Doctor"], Appdate, Data["Hospital"].Trim());
            dtHospitalHoliday = new AppointmentBLL().GetHospitalHolidays(Data["Hospital"].Trim());
            dtAppBlocking = objAppBlockBLL.GetAppSlotBlockingForDoctor(Data["Hospital"], Data["Doctor"], Appdate, Appdate);
            dtAppBksFinal = objAppointmentBLL.GetAppointmentAsDtForApi(Data["Doctor"], Appdate, Appdate, Data["Hospital"].Trim());

            if (dtHospitalHoliday != null && dtHospitalHoliday.Rows.Count > 0)
            {
                foreach (DataRow dr in dtHospitalHoliday.Rows)
                {
                    // Round-tripping the holiday through a dd/MM/yyyy string drops any time of
                    // day, so the exact DateTime.Compare below matches on calendar day only.
                    string hdate = genFunctions.GetDateString(Convert.ToDateTime(dr["HOD_DATE"]), "dd/MM/yyyy");
                    DateTime HDdate = default(DateTime);
                    genFunctions.ConvertToDate(hdate, ref HDdate, "dd/MM/yyyy");
                    if (DateTime.Compare(Appdate, HDdate) == 0)
                    {
                        IsHoliday = true;
                        // The first matching holiday wins. A null description becomes an empty
                        // string, which leaves the banner reading "Hospital Holiday - ".
                        strHoliday = Convert.ToString(dr["HOC_DESC"] != DBNull.Value ? dr["HOC_DESC"] : "");
                        break;
                    }
                }
            }
            // A holiday short-circuits everything: a one-row table is returned and no doctor,
            // session or token is examined.
            if (IsHoliday)
            {

                sessionDetailHtml.AppendLine(tablestyle);
                sessionDetailHtml.AppendLine("<tr><td colspan='3' class='NoSlots'> Hospital Holiday -  " + strHoliday + " </td></tr>");
                sessionDetailHtml.AppendLine("</table>");
            }
            else
            {
                // Stays "N" unless the doctor row is found. It is copied onto every Book Now link
                // as data-teleconsult.
                string isTele = "N";
                if (DoctorHaveConsultation(Data["Doctor"], Appdate, Data["Hospital"]) == true)
                {

                    string DrName = "";
                    // Loads every doctor and then filters in memory on the trimmed doctor code.
                    // Only the first match supplies the speciality, name and teleconsult flag.
                    DataTable dtDrSpeDet = new DoctorBLL().GetDatatable("", "", "", "");
                    DataRow[] drDrDetRow = dtDrSpeDet.Select("DoCode='" + Data["Doctor"].Trim() + "'");
                    if (drDrDetRow != null && drDrDetRow.Count() > 0)
                    {
                        DrSpeciality = drDrDetRow[0]["DocSpeciality"].ToString();
                        DrName = drDrDetRow[0]["DocName"].ToString();
                        isTele = drDrDetRow[0]["DOC_TELECONSULT"].ToString();

                    }

                    // The heading is written only when a name was found. ProperCase capitalises
                    // each word of the combined text, so "A B (ENT" becomes "A B (Ent" before the
                    // closing parenthesis is appended.
                    if (DrName.Trim().Length > 0)
                    {
                        sessionDetailHtml.AppendLine("<div title='Dr. " + (Strings.StrConv(DrName.Trim() + " (" + DrSpeciality.Trim(), VbStrConv.ProperCase)) + ")' class='ScheduleTitle'>Dr. " + (Strings.StrConv(DrName.Trim() + " (" + DrSpeciality.Trim(), VbStrConv.ProperCase)) + ") on " + genFunctions.GetDateString(Appdate, "dd MMMM yyyy, dddd") + "</div>");
                    }
                    DataTable dtDoctorSessions = new PortalUserBLL().GetDoctorSessions(Data["Doctor"], Data["Hospital"].Trim());
                    // Keeps only the session rows whose hospital code equals the trimmed hospital
                    // code. An empty result falls to the "Doctor doesn't have Session" branch
                    // below.
                    DataRow[] sessions = dtDoctorSessions.Select("[SSC_MHCODE]='" + Data["Hospital"].Trim() + "'");
                    if (sessions != null)
                    {
                        if (sessions.Count() > 0)
                        {
                            sessionDetailHtml.AppendLine(tablestyle);
                            foreach (DataRow Sessionchecking in sessions)
                            {
                                // Leave is matched per session, on doctor and CS_CODE together.
                                // IsDoctorLeave is cleared after the leave row is written, so the
                                // next session starts unflagged.
                                if (dtDoctorLeave.Rows.Count > 0)
                                {
                                    DataRow[] drDrLeave = dtDoctorLeave.Select("[DO_CODE]='" + Data["Doctor"] + "'" + " AND [CS_CODE]='" + Sessionchecking["CS_CODE"] + "'");
                                    if (drDrLeave.Count() > 0)
                                    {
                                        IsDoctorLeave = true;
                                        SpeLeaveRemarks = drDrLeave[0]["DOC_REMARKS"].ToString();
                                    }
                                }
                                // The session description row is written before the session's
                                // status or token rows, whichever branch follows.
                                if (Sessionchecking["CSC_DESC"] != DBNull.Value)
                                {
                                    sessionDetailHtml.AppendLine("<tr><td colspan='3' class='SchBalance ScheduleTitle'><div class='ScheduleTitle' style='float:left;'>" + Sessionchecking["CSC_DESC"] + "</div></td></tr>");
                                }
                                if (IsDoctorLeave)
                                {
                                    sessionDetailHtml.AppendLine(" <tr><td colspan='3' class='NoSlots'>");
                                    sessionDetailHtml.AppendLine("Doctor on Leave");
                                    sessionDetailHtml.AppendLine("</td></tr>");
                                    IsDoctorLeave = false;
                                }
                                else
                                {

                                    // Number of appointments already taken in this session for
                                    // this doctor on Appdate. It is compared against capacity
                                    // below.
                                    int countForToken = new PortalUserBLL().GetAppointmentCountForToken(Convert.ToString(Sessionchecking["CS_CODE"]), Appdate, Data["Doctor"]);
                                    string blockFilter = "";
                                    blockFilter = "[AB_DoctorCode]='" + Data["Doctor"] + "' ";
                                    blockFilter = blockFilter + "and [AB_SessionCode]='" + Sessionchecking["CS_CODE"] + "'";
                                    DataRow[] drAppBlock = dtAppBlocking.Select(blockFilter);
                                    blockedTokens = 0;
                                    // Each block covers an inclusive token range, so a block from
                                    // 3 to 5 removes 5 - 3 + 1 = 3 tokens. The + "" lets
                                    // Conversion.Val read null or non-numeric values as 0. All
                                    // blocks for the session are summed.
                                    if (drAppBlock.Count() > 0)
                                    {
                                        foreach (DataRow drApp in drAppBlock)
                                        {
                                            blockedTokens = blockedTokens + Convert.ToInt32(Math.Round(Conversion.Val(drApp["APN_TOTOKEN"] + "") - Conversion.Val(drApp["APN_FROMTOKEN"] + "") + 1.0));
                                        }
                                    }

                                    // Capacity net of blocks: a Total of 20 with 3 blocked tokens
                                    // gives 17. A null Total counts as 0, which leaves the session
                                    // with no free capacity.
                                    int totalTokens = Convert.ToInt32(Sessionchecking["Total"] != DBNull.Value ? Sessionchecking["Total"] : 0);
                                    totalTokens = totalTokens - blockedTokens;
                                    // The internet settings give how many tokens the loop visits,
                                    // the gap between token numbers, and the first token number.
                                    // Any null value is read as 0.
                                    int internetTokens = Convert.ToInt32(Sessionchecking["SSN_INETTOKEN"] != DBNull.Value ? Sessionchecking["SSN_INETTOKEN"] : 0);
                                    int advanceStep = Convert.ToInt32(Sessionchecking["SSN_ADVSTEP"] != DBNull.Value ? Sessionchecking["SSN_ADVSTEP"] : 0);
                                    int internetStart = Convert.ToInt32(Sessionchecking["SSN_INETSTART"] != DBNull.Value ? Sessionchecking["SSN_INETSTART"] : 0);
                                    // Counts the bookings the signed-in portal user already holds
                                    // in this session. A missing session value becomes an empty
                                    // string through Convert.ToString.
                                    int userTokenCount = new PortalUserBLL().GetAppointmentCountForUserInToken(Convert.ToString(HttpContext.Current.Session["Portaluser"]), Appdate, Convert.ToString(Sessionchecking["CS_CODE"]), Data["Doctor"]);
                                    // Three-letter uppercase day name in the invariant culture,
                                    // such as "MON", so the match below does not depend on the
                                    // server's culture.
                                    string dayName = Appdate.ToString("ddd", CultureInfo.InvariantCulture).ToUpper();
                                    // A session that is already full (count at or above capacity)
                                    // renders only its title row, with no message.
                                    if (countForToken < totalTokens)
                                    {
                                        string nonConsultDays = Convert.ToString(Sessionchecking["DOC_NONCON"] != DBNull.Value ? Sessionchecking["DOC_NONCON"] : "");
                                        nonConsultDays = Strings.StrConv(nonConsultDays, VbStrConv.Uppercase);
                                        // This is a substring test, so a DOC_NONCON value such as
                                        // "SAT,SUN" excludes both days. Uppercasing first makes
                                        // the match case-insensitive.
                                        if (nonConsultDays.IndexOf(dayName) >= 0)
                                        {
                                            sessionDetailHtml.AppendLine("<tr>");
                                            sessionDetailHtml.AppendLine("<td colspan='3' class='NoSlots'> Non Consulting Session </td></tr>");
                                        }
                                        else
                                        {
                                            // The allowance is the smaller of remaining capacity
                                            // and the user's unused internet quota. For example,
                                            // capacity 17 with 15 booked leaves 2, and a quota of
                                            // 5 with 1 used leaves 4, so 2 tokens are offered.
                                            if (internetTokens > userTokenCount)
                                            {
                                                int remainingTokens = totalTokens - countForToken;
                                                int allowedTokens = internetTokens - userTokenCount;
                                                if (remainingTokens < allowedTokens)
                                                {
                                                    allowedTokens = remainingTokens;
                                                }
                                                setOneMoreToken = allowedTokens;
                                            }
                                            else
                                            {
                                                // When the user's quota is used up, a message row is
                                                // written, but the token loop below still runs so
                                                // the user's own bookings are still listed.
                                                sessionDetailHtml.AppendLine("<tr>");
                                                sessionDetailHtml.AppendLine("<td colspan='3' class='NoSlots'> No Slots Available </td></tr>");
                                                setOneMoreToken = 0;
                                            }
                                            int tokenIndex = 0;
                                            // Starting one step below the first token makes the
                                            // first increment land on internetStart. With start 2,
                                            // step 2 and 4 internet tokens, the loop visits tokens
                                            // 2, 4, 6 and 8.
                                            toToken = internetStart - advanceStep;
                                            while (tokenIndex < internetTokens)
                                            {
                                                toToken = toToken + advanceStep;
                                                tokenIndex++;
                                                string bookingFilter = "";
                                                // A token counts as booked only if a non-cancelled
                                                // booking exists for the same doctor, session and
                                                // token number.
                                                bookingFilter = "[apbk_doctorcode]='" + Data["Doctor"] + "' and  [apbk_appcancel]='N' and ";
                                                bookingFilter = bookingFilter + " [APBK_SESSIONCODE]='" + Sessionchecking["cs_code"] + "' and [APBK_APPTOKEN]=" + toToken;
                                                DataRow[] drBooked = dtAppBksFinal.Select(bookingFilter);
                                                string slotStartText = "";
                                                string slotAttr;
                                                string slotClass;
                                                // The booked check comes before the free-slot
                                                // branch, so booked tokens never use up
                                                // setOneMoreToken. A token booked by a different
                                                // patient produces no row at all; only one booked by
                                                // Data["Patient"] is shown.
                                                if (drBooked.Count() > 0)
                                                {
                                                    if (drBooked[0]["ApBk_PtNo"] != DBNull.Value && Convert.ToString(drBooked[0]["ApBk_PtNo"]) == Data["Patient"])
                                                    {
                                                        slotAttr = " style='padding:0em;'";
                                                        slotClass = "slot_box_text_2";
                                                        sessionDetailHtml.AppendLine("<tr>");
                                                        sessionDetailHtml.AppendLine("<td class='SchBalance' style='width:30%;'> <div style='width:40%;padding:0px;text-align:center;' class='css_slot'>Token " + toToken + "</div></td>");
                                                        sessionDetailHtml.AppendLine("<td class='SchBalance' style='width:40%;'> ");
                                                        sessionDetailHtml.AppendLine("<div class='" + slotClass + "'  " + slotAttr + ">");
                                                        sessionDetailHtml.AppendLine("<div class='SelfApp css_slot' style='text-align:center;'>You Have Booked</div>");
                                                        sessionDetailHtml.AppendLine("</td>");
                                                        sessionDetailHtml.AppendLine("<td class='SchBalance' style='width:30%;'></td> ");
                                                        sessionDetailHtml.AppendLine("</tr>");
                                                    }
                                                }
                                                else if (setOneMoreToken > 0)
                                                {
                                                    // Free tokens are offered in visiting order until
                                                    // the allowance reaches 0. Free tokens after that
                                                    // point are not rendered.
                                                    setOneMoreToken--;
                                                    // A null duration defaults to 1 minute. The session
                                                    // start comes from DOD_CON_STARTDT when present,
                                                    // otherwise from CSN_STIME, and is parsed back
                                                    // through the same dd/MM/yyyy hh:mm tt pattern.
                                                    double duration = Convert.ToDouble(Sessionchecking["SSN_DURATION"] != DBNull.Value ? Sessionchecking["SSN_DURATION"] : 1);
                                                    if (Sessionchecking["DOD_CON_STARTDT"] != DBNull.Value)
                                                    {
                                                        slotStartText = genFunctions.GetDateString(Convert.ToDateTime(Sessionchecking["DOD_CON_STARTDT"]), "dd/MM/yyyy hh:mm tt");
                                                    }
                                                    else if (Sessionchecking["CSN_STIME"] != DBNull.Value)
                                                    {
                                                        slotStartText = genFunctions.GetDateString(Convert.ToDateTime(Sessionchecking["CSN_STIME"]), "dd/MM/yyyy hh:mm tt");
                                                    }
                                                    genFunctions.ConvertToDate(slotStartText, ref slotStart, "dd/MM/yyyy hh:mm tt");
                                                    if (duration != 0)
                                                    {
                                                        // Slot time is the start plus one duration per
                                                        // earlier token. With a 09:00 start and a 10-minute
                                                        // duration, token 4 is shown at 09:30.
                                                        slotTime = slotStart.AddMinutes((toToken - 1) * duration);
                                                    }
                                                    slotClass = "slot_box_text_2";
                                                    sessionDetailHtml.AppendLine("<tr>");
                                                    // The hidden div carries the booking details as data
                                                    // attributes: the date as dd/MM/yyyy, the doctor,
                                                    // mode F, the session, the token and the slot time.
                                                    // The Book Now anchor itself carries only the
                                                    // teleconsult flag.
                                                    slotAttr = "data-date='" + Appdate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) + "'";
                                                    slotAttr = slotAttr + " data-doc='" + Data["Doctor"] + "'";
                                                    slotAttr += " data-mode='F'";
                                                    slotAttr = slotAttr + " data-session='" + Sessionchecking["CS_CODE"] + "'";
                                                    slotAttr = slotAttr + " data-token='" + toToken + "'";
                                                    // The id joins the date as yyyyMMdd, the session
                                                    // code and the token. Session "S1" with token 4
                                                    // gives "divSlot", then the date digits, then "S14".
                                                    slotAttr = slotAttr + " id='divSlot" + Appdate.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + Sessionchecking["cs_code"] + toToken + "'";
                                                    // The same TimeFormatCAS test is applied to both the
                                                    // data-slot attribute and the visible time, so the
                                                    // two always use the same clock format.
                                                    if (TimeFormatCAS.Equals("24"))
                                                    {
                                                        slotAttr = slotAttr + " data-slot='" + slotTime.ToString("HH:mm", CultureInfo.InvariantCulture) + "'";
                                                    }
                                                    else
                                                    {
                                                        slotAttr = slotAttr + " data-slot='" + slotTime.ToString("hh:mm tt", CultureInfo.InvariantCulture) + "'";
                                                    }
                                                    sessionDetailHtml.AppendLine("<td class='SchBalance' style='width:30%;'> <div style='width:40%;padding:0px;text-align:center;' class='css_slot'>Token " + toToken + "</div></td>");
                                                    if (TimeFormatCAS.Equals("24"))
                                                    {
                                                        sessionDetailHtml.AppendLine("<td class='SchBalance' style='width:40%;text-align:center;'>  <span class='AppTime'>" + slotTime.ToString("HH:mm", CultureInfo.InvariantCulture) + "</span></td> ");
                                                    }
                                                    else
                                                    {
                                                        sessionDetailHtml.AppendLine("<td class='SchBalance' style='width:40%;text-align:center;'> <span class='AppTime'>" + slotTime.ToString("hh:mm tt", CultureInfo.InvariantCulture) + "</span></td> ");
                                                    }
                                                    sessionDetailHtml.AppendLine("<td class='SchBalance' style='width:30%;'>");
                                                    slotClass = "slot_box_text_2";
                                                    sessionDetailHtml.AppendLine("<div class='" + slotClass + "'  " + slotAttr + " style='display:none;'></div>");
                                                    sessionDetailHtml.AppendLine("<div id='ios-arrow-left' ><a href='#' class='BookNow' data-teleconsult='" + isTele + "' >Book Now</a></div></td>");
                                                    sessionDetailHtml.AppendLine("</tr>");
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            // A single table wraps all sessions and is closed only after the last
                            // session has been rendered.
                            sessionDetailHtml.AppendLine("</table>");
                        }
                        else
                        {
                            // Written when the doctor has session rows, but none belong to the
                            // requested hospital.
                            sessionDetailHtml.AppendLine(tablestyle);
                            sessionDetailHtml.AppendLine("<tr><td colspan='3' class='NoSlots'> Doctor doesn't have Session </td></tr>");
                            sessionDetailHtml.AppendLine("</table>");
                        }
                    }
                }
                else
                {
                    // Written when the consultation check for this doctor, date and hospital
                    // returns false.
                    sessionDetailHtml.AppendLine(tablestyle);
                    sessionDetailHtml.AppendLine("<tr><td colspan='3' class='NoSlots'> Doctor doesn't have Consultation </td></tr>");
                    sessionDetailHtml.AppendLine("</table>");
                }
            }
            dayViewHtml = sessionDetailHtml.ToString();
        }
        catch (Exception ex)
        {
            // Logs the method name, the message and the raw request URL. The returned string is
            // then the exception text rather than schedule HTML, and the caller receives it in
            // place of the day view.
            genFunctions.AddToLogFile("Method : " + System.Reflection.MethodBase.GetCurrentMethod().Name + " , Exception: " + ex.Message + " Exception Path : " + HttpContext.Current.Request.RawUrl, ex, "", "");
            dayViewHtml = ex.ToString();
        }
        return dayViewHtml;
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        // Without a portal patient in session the page redirects to sign-in. The return stops any
        // further binding.
        if (Session["PortalPatient"] == null)
        {
            Response.Redirect("~/SignIn.ashx");
            return;
        }
        // Binding runs only on the first request, so postbacks keep the visitor's selections in
        // both lists.
        if (!IsPostBack)
        {
            cmbDoctor.DataSource = new DoctorBLL().GetDatatable("", "", "", "");
            cmbDoctor.DataTextField = "DocName";
            cmbDoctor.DataValueField = "DoCode";
            cmbDoctor.DataBind();
            // Inserts a "Select Doctor" placeholder with value "0" at the top, ahead of the bound
            // doctor codes.
            cmbDoctor.Items.Insert(0, new ListItem("Select Doctor", "0"));
            // Lists the patient records fetched for the signed-in patient id. This binding must
            // come before LoadPatientPhoto, which reads cmbPatient.SelectedValue.
            cmbPatient.DataSource = new PatientBLL().GetPatientById(Session["PortalPatient"].ToString(), "", "", "", "");
            cmbPatient.DataTextField = "PatientName";
            cmbPatient.DataValueField = "PatientNo";
            cmbPatient.DataBind();
            LoadPatientPhoto();
        }
    }

    /// <summary>
    /// Looks up the patient selected in cmbPatient and, when a photo is stored, points both image
    /// controls at it under the configured web image path.
    /// </summary>
    private void LoadPatientPhoto()
    {
        Cylaza.Sysatro.CAS.Core.HospitalSettingsDto objHospitalSettings = new Cylaza.Sysatro.CAS.Domain.SettingsBLL().GetHospitalSettings();

        if (Session["PortalPatient"].ToString().Trim().Length > 0)
        {
            DataTable dtpatients;
            // Uses the drop-down's selected patient number, which is the first bound item on the
            // first request, rather than the session value checked above.
            dtpatients = new Cylaza.Sysatro.CAS.Domain.PatientBLL().GetPatientById(cmbPatient.SelectedValue, "", "", "", "");

            if (!(dtpatients.Rows[0]["PatientPhoto"] is DBNull))
            {
                // The server-side Src uses backslashes. The client script then sets both images to
                // the forward-slash URL, so the browser ends up showing the script's value.
                imgPhoto.Src = objHospitalSettings.WebImagePath.Replace("/", "\\") + "\\PatientPhoto\\" + dtpatients.Rows[0]["PatientPhoto"];
                imgPhot.Src = objHospitalSettings.WebImagePath.Replace("/", "\\") + "\\PatientPhoto\\" + dtpatients.Rows[0]["PatientPhoto"];
                _genFun.RunScript(this, "$('#imgPhoto,#imgPhot').attr('src','" + objHospitalSettings.WebImagePath + "/PatientPhoto/" + dtpatients.Rows[0]["PatientPhoto"] + "');", false);
            }
        }

    }
}
