/*
 * Builds, for a page-script call, the HTML of one week of bookable tokens for a doctor at a
 * hospital, and on the server side loads that doctor's profile into the page's controls.
 * AppWeek_Token_View shifts the requested date by whole weeks and caps the days by the hospital's
 * advance-booking limit. For each day it prints a column that shows a holiday, leave,
 * non-consulting or no-slot notice, or one clickable box per free token with its time. The boxes
 * carry the day, doctor, session, token and slot time in data- attributes for the script to book
 * with. btnloaddrdata_ServerClick calls loadprofile only when a doctor past the first list entry
 * is chosen, and shows or hides the profile and week-view button through a script.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Text;

using Cylaza.Sysatro.CAS.Domain;
using Cylaza.Sysatro.CAS.Core;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.Data;

public partial class PPortal_NewAppointment : System.Web.UI.Page
{
    /// <summary>
    /// EnableSession lets this static method read HoCode and Portaluser from the session, and both
    /// feed the lookups below. Any failure, such as a key missing from Data, ends in the catch,
    /// which returns the exception message in place of HTML.
    /// </summary>
    [System.Web.Services.WebMethod(EnableSession = true)]
    public static System.String AppWeek_Token_View(System.Collections.Generic.Dictionary<string, string> Data, string TimeFormatCAS)
    {
        string returnvalue;
        try
        {
            HospitalBLL offBLL = new HospitalBLL();
            Criteria criUtil = new Criteria();
            GenFunction _genFun = new GenFunction();
            HospitalDto hosDTO = new HospitalDto();
            ScheduleBLL SchBLL = new ScheduleBLL();
            AppointmentBLL SlotBll = new AppointmentBLL();
            DoctorBLL objDoctorBLL = new DoctorBLL();
            AppBlockBLL ObjApBLL = new AppBlockBLL();
            DateTime CurDate = default(DateTime); DateTime MaxdDate = default(DateTime);
            // Data["Date"] must be dd/MM/yyyy. When it does not parse, today is used instead, both
            // for this start date and for the booking limit below.
            if (!_genFun.ConvertToDate(Data["Date"], ref CurDate, "dd/MM/yyyy"))
            {
                CurDate = DateTime.Today;
            }
            // MaxdDate counts from the requested date itself, before the CurPage shift is applied
            // to CurDate.
            if (!_genFun.ConvertToDate(Data["Date"], ref MaxdDate, "dd/MM/yyyy"))
            {
                MaxdDate = DateTime.Today;
            }
            // lastDayOfWeek 6 gives day offsets 0 to 6, so each call renders seven columns.
            int AppOnlineMaxFutDays = 0; int lastDayOfWeek = 6; int weeks; int STARTSTEP = 1;
            bool IsDoctorLeave = false; bool bCurDays = true; bool hos_holiday_chk = false;
            string HolidayDesc = ""; string SpecialityCode = ""; string DOC_DESC = ""; string remarks = "";
            int TotalAppointmentCount = 0; string class1 = ""; string BtnWeekData = "";
            DateTime SessionTime = default(DateTime); DateTime strt_time = default(DateTime);
            // CurPage moves the start by whole weeks. Val reads the number the text starts with,
            // so CurPage 2 starts 14 days later and -1 seven days earlier. Text with no leading
            // number leaves the date as it is.
            CurDate = CurDate.AddDays((int)Math.Round(Conversion.Val(Data["CurPage"].Trim())) * (lastDayOfWeek + 1));
            System.Data.DataTable dtwrkparam = new Cylaza.Sysatro.CAS.Domain.PortalUserBLL().GetAdvanceBookingParameter(Conversions.ToString(HttpContext.Current.Session["HoCode"]));
            if (!(Information.IsNothing(dtwrkparam)))
            {
                // Without a row, or with a null MHN_MAXFUTUREAPPOINTDAYS, the limit stays 0.
                // MaxdDate then equals the requested date, so with CurPage 0 the very first day
                // already stops the loop and only "No Schedule Found" is shown.
                if (((dtwrkparam.Rows.Count > 0) && !(Information.IsDBNull(dtwrkparam.Rows[0]["MHN_MAXFUTUREAPPOINTDAYS"]))))
                {
                    AppOnlineMaxFutDays = Conversions.ToInteger(dtwrkparam.Rows[0]["MHN_MAXFUTUREAPPOINTDAYS"]);
                }
            }
            MaxdDate = MaxdDate.AddDays(AppOnlineMaxFutDays);
            hosDTO = offBLL.Retrieve(criUtil).ElementAtOrDefault(0);
            DataTable dtDoctorSchedule = SchBLL.GetScheduleForDoctor(Data["Doctor"], CurDate, CurDate.AddDays(lastDayOfWeek), Data["Hospital"].Trim());
            // Existing appointments for the whole seven-day range are fetched once here and
            // filtered in memory for each token below.
            DataTable dtExistingAppointment = SlotBll.GetAppointmentAsDt(Data["Doctor"], CurDate, CurDate.AddDays(lastDayOfWeek), Data["Hospital"].Trim());
            DataTable dtAppBlocking = ObjApBLL.GetAppSlotBlockingForDoctor(Data["Hospital"].Trim(), Data["Doctor"], CurDate, CurDate.AddDays(lastDayOfWeek));
            //Hospital Holiday 
            DataTable dtHosHolidays = new Cylaza.Sysatro.CAS.Domain.AppointmentBLL().GetHospitalHolidays(Data["Hospital"].Trim());
            System.Text.StringBuilder output = new System.Text.StringBuilder();
            output.Append("<div style='width:100%; overflow:visible'>");
            // Each pass renders one day column; weeks is a day offset from CurDate, not a week
            // count.
            for (weeks = 0; weeks <= lastDayOfWeek; weeks++)
            {
                // The first day on or after MaxdDate ends the loop, so later days are never
                // rendered and the notice after the loop is added. Example: a limit of 3 days with
                // CurPage 0 gives columns for the requested date and the two days after it.
                if (DateTime.Compare(CurDate.AddDays(weeks), MaxdDate) >= 0)
                {
                    bCurDays = false; break;
                }
                // Each column takes an equal share of the width: Int(100 / 7) is 14, and less 0.5
                // that gives 13.5%.
                output.AppendLine("<div class='divDocOuter' style='width:" + (Conversion.Int(100d / (lastDayOfWeek + 1)) - 0.5) + "%;float:left;margin-left:0.3%;border-right: 2px solid white;'>");
                output.AppendLine("<div  class='ScheduleTitle' style=''>" + CurDate.AddDays(weeks).ToString("dddd<br/>dd MMM yyyy", System.Globalization.CultureInfo.InvariantCulture) + "</div>");
                output.AppendLine("    <div class='DocDiv' id='DocDiv" + (weeks + 1) + "' style='margin-left:0%;'>");
                DataTable objDatatable;
                DataRow[] Res1;
                // These are the leave rows for this doctor and day; they are matched to each
                // session further down.
                objDatatable = new Cylaza.Sysatro.CAS.Domain.AppointmentBLL().GetDoctorsLeaveFortheDay(Data["Doctor"], CurDate.AddDays(weeks), Data["Hospital"].Trim()); //Doctor is on leave
                // Holiday rows are found by comparing HOD_DATE with the day as text from
                // Conversions.ToString. The first match's HOC_DESC, or empty text when it is null,
                // labels the column.
                Res1 = dtHosHolidays.Select("[HOD_DATE]='" + Conversions.ToString(CurDate.AddDays(weeks)) + "'");
                if (Enumerable.Count(Res1) > 0)
                {
                    hos_holiday_chk = true;
                    HolidayDesc = Conversions.ToString(!Information.IsDBNull(Res1[0]["HOC_DESC"]) ? Res1[0]["HOC_DESC"] : "");
                }
                else
                {
                    hos_holiday_chk = false;
                }
                // A hospital holiday replaces the whole day with one notice, and leave and
                // sessions are not looked at.
                if (hos_holiday_chk)
                {
                    output.AppendLine("<table style='width:100%' border='0' cellpadding='0' cellspacing='0' class='tablestyle'>");
                    output.AppendLine("<tr><td colspan='3' class='NoSlots'>Hospital Holiday - " + HolidayDesc + " </td></tr>");
                    output.AppendLine("</table>");
                }
                else
                {
                    // Teleconsult stays "N" unless the doctor row below is found, and it is passed
                    // to the script on every slot box.
                    string Teleconsult = "N";

                    if (DoctorHaveConsultation(Data["Doctor"], CurDate.AddDays(weeks), Data["Hospital"]))
                    {
                        // The full doctor list is loaded and filtered by the trimmed doctor code.
                        // Of the fields read, only DOC_TELECONSULT reaches the output here.
                        DataTable docres = new Cylaza.Sysatro.CAS.Domain.DoctorBLL().GetDatatable("", "", "", "");
                        DataRow[] docrow = docres.Select("DoCode='" + Data["Doctor"].Trim() + "'");
                        if (!(Information.IsNothing(docrow)))
                        {
                            if (Enumerable.Count(docrow) > 0)
                            {
                                SpecialityCode = docrow[0]["DocSpeciality"].ToString();
                                DOC_DESC = docrow[0]["DocName"].ToString();
                                Teleconsult = docrow[0]["DOC_TELECONSULT"].ToString();
                            }
                        }
                        DataTable dtDoctrsess = new Cylaza.Sysatro.CAS.Domain.PortalUserBLL().GetDoctorSessions(Data["Doctor"], Data["Hospital"].Trim());
                        // Sessions are narrowed to the requested hospital. When none are left, the
                        // "Doctor doesn't have Session" notice is shown instead of slots.
                        DataRow[] arrSessions = dtDoctrsess.Select("[SSC_MHCODE]='" + Data["Hospital"].Trim() + "'");
                        if (!(Information.IsNothing(arrSessions)))
                        {
                            if (Enumerable.Count(arrSessions) > 0)
                            {
                                foreach (DataRow Data_1 in arrSessions)
                                {
                                    // A leave row with the same doctor and session code marks only
                                    // this session as on leave, and the day's other sessions are
                                    // still processed.
                                    if (objDatatable.Rows.Count > 0)
                                    {
                                        DataRow[] Res;
                                        Res = objDatatable.Select("[DO_CODE]='" + Data["Doctor"] + "' AND [CS_CODE]='" + Data_1["CS_CODE"] + "'");
                                        if (Enumerable.Count(Res) > 0)
                                        {
                                            IsDoctorLeave = true;
                                            remarks = Res[0]["DOC_REMARKS"].ToString();
                                        }
                                    }
                                    if (IsDoctorLeave == true)
                                    {
                                        output.AppendLine(" <div class='NoSlots' style=''>");
                                        output.AppendLine("Doctor on Leave");
                                        output.AppendLine("</div>");
                                        output.AppendLine("<div class='Session' style='margin-top: 4px;' >" + Data_1["CSC_DESC"] + "</div>");
                                        // The flag is reset here so that one session's leave does
                                        // not carry into the next session.
                                        IsDoctorLeave = false;
                                    }
                                    else
                                    {
                                        int appcount;
                                        appcount = new Cylaza.Sysatro.CAS.Domain.PortalUserBLL().GetAppointmentCountForToken(Conversions.ToString(Data_1["CS_CODE"]), CurDate.AddDays(weeks), Data["Doctor"]);
                                        // DBNull values become 0. A session with a null Total
                                        // therefore never passes the appcount check below, and one
                                        // with a null SSN_INETTOKEN runs the token loop zero
                                        // times.
                                        var SSN_MAX = Information.IsDBNull(Data_1["Total"]) ? 0 : Data_1["Total"];
                                        var SSN_INETTOKEN = Information.IsDBNull(Data_1["SSN_INETTOKEN"]) ? 0 : Data_1["SSN_INETTOKEN"];
                                        var SSN_ADVSTEP =  Information.IsDBNull(Data_1["SSN_ADVSTEP"])? 0 : Data_1["SSN_ADVSTEP"];
                                        var SSN_INETSTART = Information.IsDBNull(Data_1["SSN_INETSTART"]) ? 0 : Data_1["SSN_INETSTART"];
                                        int EXistingCount;
                                        string CheckString; string CheckuserSessionDate; string SessionDay;
                                        // EXistingCount is the count returned for the signed-in
                                        // portal user in this session on this day. Together with
                                        // appcount, the session's total count, it sets how many
                                        // tokens may be offered.
                                        EXistingCount = new PortalUserBLL().GetAppointmentCountForUserInToken(Conversions.ToString(HttpContext.Current.Session["Portaluser"]), CurDate.AddDays(weeks), Conversions.ToString(Data_1["CS_CODE"]), Data["Doctor"]);
                                        // SessionDay is the upper-case three-letter English day
                                        // name, such as MON, and DOC_NONCON is searched for it as
                                        // a substring. A value of "sat,sun" therefore marks
                                        // Saturdays and Sundays as non-consulting.
                                        SessionDay = CurDate.AddDays(weeks).ToString("ddd", System.Globalization.CultureInfo.InvariantCulture).ToUpper();
                                        CheckString = Conversions.ToString(Information.IsDBNull(Data_1["DOC_NONCON"]) ? "" : Data_1["DOC_NONCON"]);
                                        CheckString = Strings.StrConv(CheckString, Microsoft.VisualBasic.VbStrConv.Uppercase);
                                        if (CheckString.IndexOf(SessionDay) >= 0)
                                        {
                                            output.AppendLine(" <div class='NoSlots' style=''>");
                                            output.AppendLine(" Non Consulting Session ");
                                            output.AppendLine("</div>");
                                        }
                                        else if (Operators.ConditionalCompareObjectLess(appcount, SSN_MAX, false))
                                        {
                                            CheckuserSessionDate = Conversions.ToString(Information.IsDBNull(Data_1["DOC_NONCON"]) ? "" : Data_1["DOC_NONCON"]);
                                            CheckuserSessionDate = Strings.StrConv(CheckuserSessionDate, Microsoft.VisualBasic.VbStrConv.Uppercase);
                                            if (CheckuserSessionDate.IndexOf(SessionDay) >= 0)
                                            {
                                                output.AppendLine("<tr>");
                                                output.AppendLine("<td colspan='3' class='NoSlots'> Non Consulting Session </td></tr>");
                                            }
                                            else
                                            {
                                                // The user's share is SSN_INETTOKEN less what the
                                                // user already holds, capped by the tokens left in
                                                // the session. Example: SSN_MAX 20, appcount 18,
                                                // SSN_INETTOKEN 5 and EXistingCount 1 give 2
                                                // remaining and 4 allowed, so at most 2 boxes are
                                                // shown.
                                                if (Operators.ConditionalCompareObjectGreater(SSN_INETTOKEN, EXistingCount, false))
                                                {
                                                    object remainingTokens;
                                                    object allowedTokens;
                                                    remainingTokens = Operators.SubtractObject(SSN_MAX, appcount);
                                                    allowedTokens = Operators.SubtractObject(SSN_INETTOKEN, EXistingCount);
                                                    if (Operators.ConditionalCompareObjectLess(remainingTokens, allowedTokens, false))
                                                        allowedTokens = remainingTokens;
                                                    TotalAppointmentCount = Conversions.ToInteger(allowedTokens);
                                                }
                                                else
                                                {
                                                    output.AppendLine("<div class='NoSlots'> No Slots Available </div>");
                                                    TotalAppointmentCount = 0;
                                                }
                                                int ii = 0;
                                                // Token numbers start at SSN_INETSTART and rise by
                                                // SSN_ADVSTEP; one step is subtracted first because
                                                // the loop adds it before each use. Example: start
                                                // 3, step 2 and SSN_INETTOKEN 4 try tokens 3, 5, 7
                                                // and 9, while a step of 0 tries the start token
                                                // every time.
                                                STARTSTEP = Conversions.ToInteger(Operators.SubtractObject(SSN_INETSTART, SSN_ADVSTEP));
                                                // The loop runs SSN_INETTOKEN times even when
                                                // TotalAppointmentCount is 0, and such passes only
                                                // look up bookings and emit nothing.
                                                while (Operators.ConditionalCompareObjectLess(ii, SSN_INETTOKEN, false))
                                                {
                                                    STARTSTEP = Conversions.ToInteger(Operators.AddObject(STARTSTEP, SSN_ADVSTEP));
                                                    ii = ii + 1;
                                                    string SearchExpression;
                                                    SearchExpression = "";
                                                    // A token counts as taken when an uncancelled
                                                    // appointment of this doctor, session and day holds
                                                    // it, with the date compared as dd/MM/yyyy text.
                                                    SearchExpression = "[apbk_doctorcode]='" + Data["Doctor"] + "' and  [apbk_appcancel]='N' and ";
                                                    SearchExpression = SearchExpression + " [APBK_SESSIONCODE]='" + Data_1["cs_code"] + "' and [APBK_APPTOKEN]=" + STARTSTEP;
                                                    SearchExpression = SearchExpression + " AND [APBK_CAPPDATE]='" + CurDate.AddDays(weeks).ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture) + "'";
                                                    DataRow[] drBooked = dtExistingAppointment.Select(SearchExpression);
                                                    string Check_Con_Hrs;
                                                    Check_Con_Hrs = "";
                                                    // Taken tokens are skipped without a box and do not
                                                    // use up TotalAppointmentCount, so later free tokens
                                                    // can still be offered within the loop's
                                                    // SSN_INETTOKEN passes.
                                                    if (Enumerable.Count(drBooked) > 0)
                                                    {
                                                    }
                                                    else if (TotalAppointmentCount > 0)
                                                    {
                                                        // Each box shown uses one of the allowed tokens.
                                                        // Once the count reaches 0, the remaining free
                                                        // tokens are not shown.
                                                        TotalAppointmentCount = TotalAppointmentCount - 1;
                                                        // The slot time is the session start plus (token
                                                        // minus 1) times the duration in minutes, with a
                                                        // null duration read as 1. Example: a start of
                                                        // 09:00, a duration of 10 and token 3 give 09:20.
                                                        var duration = Information.IsDBNull(Data_1["SSN_DURATION"]) ? 1 : Data_1["SSN_DURATION"];
                                                        // DOD_CON_STARTDT is used ahead of CSN_STIME. The
                                                        // start goes through text in dd/MM/yyyy hh:mm tt
                                                        // form and is then parsed back into strt_time.
                                                        if (!Information.IsDBNull(Data_1["DOD_CON_STARTDT"]))
                                                        {
                                                            Check_Con_Hrs = _genFun.GetDateString(Conversions.ToDate(Data_1["DOD_CON_STARTDT"]), "dd/MM/yyyy hh:mm tt");
                                                        }
                                                        else if (!Information.IsDBNull(Data_1["CSN_STIME"]))
                                                        {
                                                            Check_Con_Hrs = _genFun.GetDateString(Conversions.ToDate(Data_1["CSN_STIME"]), "dd/MM/yyyy hh:mm tt");
                                                        }
                                                        _genFun.ConvertToDate(Check_Con_Hrs, ref strt_time, "dd/MM/yyyy hh:mm tt");
                                                        if (Operators.ConditionalCompareObjectNotEqual(duration, 0, false))
                                                        {
                                                            SessionTime = strt_time.AddMinutes(Conversions.ToDouble(Operators.MultiplyObject((STARTSTEP - 1), duration)));
                                                        }
                                                        class1 = "FreeWeekSlot slot_box_text_2 BookNow";
                                                        
                                                        output.AppendLine("<tr>");
                                                        // The data- attributes carry what the page script
                                                        // needs to book this box: the day as dd/MM/yyyy, the
                                                        // doctor, mode F, the session, the token, the
                                                        // teleconsult flag and the slot time.
                                                        BtnWeekData = "data-date='" + CurDate.AddDays(weeks).ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture) + "'";
                                                        BtnWeekData = BtnWeekData + " data-doc='" + Data["Doctor"] + "'";
                                                        BtnWeekData = BtnWeekData + " data-mode='F'";
                                                        BtnWeekData = BtnWeekData + " data-session='" + Data_1["CS_CODE"] + "'";
                                                        BtnWeekData = BtnWeekData + " data-token='" + STARTSTEP + "'";
                                                        BtnWeekData = BtnWeekData + " data-teleconsult='" + Teleconsult + "'";
                                                        // The id joins the day's yyyyMMdd digits, the
                                                        // session code and the token number with no
                                                        // separator.
                                                        BtnWeekData = BtnWeekData + " id='divSlot" + CurDate.AddDays(weeks).ToString("yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture) + Data_1["cs_code"] + STARTSTEP + "'";
                                                        // TimeFormatCAS "24" gives a 24-hour HH:mm time, and
                                                        // any other value gives hh:mm with AM or PM, both in
                                                        // the invariant culture.
                                                        if (TimeFormatCAS.Equals("24"))
                                                        {
                                                            BtnWeekData = BtnWeekData + " data-slot='" + SessionTime.ToString("HH:mm", System.Globalization.CultureInfo.InvariantCulture) + "'";
                                                        }
                                                        else
                                                        {
                                                            BtnWeekData = BtnWeekData + " data-slot='" + SessionTime.ToString("hh:mm tt", System.Globalization.CultureInfo.InvariantCulture) + "'";
                                                        }
                                                        output.AppendLine("<div class='SchedDiv'>");
                                                        if (TimeFormatCAS.Equals("24"))
                                                        {
                                                            output.AppendLine("<div class='" + class1 + "'  " + BtnWeekData + "><b>" + STARTSTEP + "</b><span class='AppTime'> / " + SessionTime.ToString("HH:mm", System.Globalization.CultureInfo.InvariantCulture) + "</span></div>");
                                                        }
                                                        else
                                                        {
                                                            output.AppendLine("<div class='" + class1 + "'  " + BtnWeekData + "><b>" + STARTSTEP + "</b><span class='AppTime'> / " + SessionTime.ToString("hh:mm tt", System.Globalization.CultureInfo.InvariantCulture) + "</span></div>");
                                                        }
                                                        output.AppendLine("<div class='Session' style='margin-top: 4px;' >" + Data_1["CSC_DESC"] + "</div>");
                                                        output.AppendLine("</div>");
                                                        output.AppendLine("</tr>");
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                output.AppendLine("<table style='width:100%' border='0' cellpadding='0' cellspacing='0' class='tablestyle'>");
                                output.AppendLine("<tr><td colspan='3' class='NoSlots' > Doctor doesn't have Session </td></tr>");
                                output.AppendLine("</table>");
                            }
                        }
                    }
                    else
                    {
                        output.AppendLine("<table style='width:100%' border='0' cellpadding='0' cellspacing='0' class='tablestyle'>");
                        output.AppendLine("<tr><td colspan='3' class='NoSlots'> Doctor doesn't have Consultation </td></tr>");
                        output.AppendLine("</table>");
                    }
                }
                // These close the DocDiv and divDocOuter opened at the top of the pass.
                output.AppendLine("</div>");
                output.AppendLine("</div>");
            }

            // bCurDays is false only when the booking limit cut the week short.
            if (!(bCurDays))
            {
                output.AppendLine("<div class='NoSlots' style='width:90%'> No Schedule Found </div>");
            }
            output.AppendLine("</div>");
            // The hidden field carries the shifted start date of the rendered week back to the
            // page.
            output.AppendLine("<input type='hidden' id='txtCurDate' value='" + CurDate.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture) + "'/>");
            returnvalue = output.ToString();
        }
        catch (System.Exception ex)
        {
            GenFunction obj_gn = new GenFunction();
            obj_gn.AddToLogFile("Method : " + System.Reflection.MethodBase.GetCurrentMethod().Name + " , Exception: " + ex.Message + " Exception Path : " + HttpContext.Current.Request.RawUrl, ex, "", "");
            // The caller receives the exception message as the result, after it is logged with the
            // request URL.
            returnvalue = ex.Message;
        }

        return returnvalue;
    }

    private void loadprofile(string docode)
    {
        // The name, photo, profile HTML and speciality are all taken from cmbDoctor's current
        // selection.
        docname.InnerText = cmbDoctor.SelectedItem.ToString();
        DataTable dt;
        HospitalSettingsDto HospitalSettingsDTO = new HospitalSettingsDto();
        SettingsBLL settingsBLL = new SettingsBLL();
        string imgPath, path, ftpsavePath, FTPPath, ImagePath;
        string savePath = "";
        HospitalSettingsDTO = settingsBLL.GetHospitalSettings();
        FTPPath = HospitalSettingsDTO.FtpImagePath;
        savePath = HospitalSettingsDTO.WebImagePath;
        // A PatientFileFolder setting that is missing or empty gives /PatientDocs/, and a value x
        // gives /x/.
        path = System.Configuration.ConfigurationManager.AppSettings["PatientFileFolder"];
        if (Information.IsNothing(path))
        {
            path = "/PatientDocs/";
        }
        else if (string.IsNullOrEmpty(path))
        {
            path = "/PatientDocs/";
        }
        else
        {
            path = "/" + path + "/";
        }
        // Image links are WebImagePath without trailing slashes, then "/" and imgPath. With the
        // default folder that is WebImagePath followed by //PatientDocs//PPImages/ and the stored
        // file name.
        imgPath = path + "/PPImages/";
        FTPPath = FTPPath.TrimEnd(new char[] { '/' });
        savePath = savePath.TrimEnd(new char[] { '/' });
        ftpsavePath = savePath + "/" + imgPath;
        dt = new Cylaza.Sysatro.CAS.Domain.PortalUserBLL().GetUploadedData(cmbDoctor.SelectedValue);
        // Each row overwrites the same controls, so with several rows the last one shows. With no
        // rows, the controls keep their earlier values.
        if (dt.Rows.Count > 0)
        {
            foreach (DataRow infotab in dt.Rows)
            {
                if (!Information.IsDBNull(infotab["doc_imagepath"]))
                {
                    // A null image path falls back to img/nophoto.png, and null profile and
                    // speciality values become empty.
                    btnclptnt.Src = ftpsavePath + Conversions.ToString(infotab["doc_imagepath"]);
                }
                else
                {
                    btnclptnt.Src = "img/nophoto.png";
                }
                if (!Information.IsDBNull(infotab["doc_profile"]))
                {
                    txtprofile.InnerHtml = Conversions.ToString(infotab["doc_profile"]);
                }
                else
                {
                    txtprofile.InnerHtml = "";
                }
                if (!Information.IsDBNull(infotab["SPC_DESC"]))
                {
                    hidspeciality.Value = Conversions.ToString(infotab["SPC_DESC"]);
                }
                else
                {
                    hidspeciality.Value = "";
                }
            }
        }
    }


    protected void btnloaddrdata_ServerClick(object sender, EventArgs e)
    {
        try
        {
            // Index 0 is taken as no doctor chosen. The name is then hidden, the profile cleared
            // and the profile and week-view button hidden by script.
            if (cmbDoctor.SelectedIndex > 0)
            {
                loadprofile(cmbDoctor.SelectedValue);
                docname.Style.Remove("display");
                _genFun.RunScript(this, "$('#divShowDocProfile,#btnweekview').show();", true);
            }
            else
            {
                docname.InnerText = "";
                docname.Style.Add("display", "none");
                txtprofile.InnerHtml = "";
                btnclptnt.Src = "img/nophoto.png";
                _genFun.RunScript(this, "$('#divShowDocProfile,#btnweekview').hide();", true);
            }
        }
        catch (Exception ex)
        {
            // Errors are only logged, and the page then renders with whatever the controls already
            // hold.
            _genFun.AddToLogFile("Method : " + System.Reflection.MethodBase.GetCurrentMethod().Name + " , Exception: " + ex.Message + " Exception Path : " + HttpContext.Current.Request.RawUrl, ex, "", "");
        }
    }

    protected void btnPay_ServerClick(object sender, EventArgs e)
    {
        try
        {
        }
        catch (Exception ex)
        {
        }
    }
}
