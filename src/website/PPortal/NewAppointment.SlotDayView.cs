/*
 * Builds, as an HTML string, one doctor's slot list for one day, for a static page method that the
 * booking screen calls with session state on. It reads the day's schedules, appointments and
 * blocks once. It then checks hospital holidays and the per-user booking limit, and, slot by slot,
 * doctor leave, blocked periods, breaks and existing bookings. Each check sets blockingCount, the
 * number of slot lengths the cursor jumps next, and TokenNo, the token each offered slot carries.
 * Errors are logged and their message is returned in place of the HTML.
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
using System.Text;
using Cylaza.Sysatro.CAS.Domain;
using Cylaza.Sysatro.CAS.Core;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

public partial class PPortal_NewAppointment : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{
    /// <summary>
    /// Doubles single quotes so a value can sit inside a quoted literal in a DataTable.Select
    /// filter: a'b becomes a''b. Null passes through as null.
    /// </summary>
    private static string FilterLiteral(string value)
    {
        return value == null ? null : value.Replace("'", "''");
    }

    /// <summary>
    /// Data is read by key for MobileDevice, Date, Doctor and Hospital, and for Patient and
    /// patientname when a slot is booked; any missing key throws and ends in the catch.
    /// TimeFormatCAS "24" selects 24-hour times; anything else gives 12-hour times with AM/PM.
    /// </summary>
    [System.Web.Services.WebMethod(EnableSession = true)]
    public static string AppDayView(System.Collections.Generic.Dictionary<string, string> Data,string TimeFormatCAS)
    {
        DateTime SelectedDate = System.DateTime.Today;
        var AppointmentBLL = new AppointmentBLL();
        var DoctorBLL = new DoctorBLL();
        var AppBlockBLL = new AppBlockBLL();
        System.Data.DataTable Schdt;
        System.Data.DataTable appt;
        System.Data.DataTable dtAppBlocks;

        string appDayViewData = null;
        // TokenNo rises by one before each slot not on leave, so the first such slot carries token
        // 2. It is not reset between schedule rows, so tokens keep counting across all of a day's
        // schedules.
        int TokenNo = 1;
        bool IsScheduleAvailable = false;
        bool IsBlocked = false;
        // blockingCount persists between loop passes; each branch below overwrites it before the
        // cursor moves.
        int blockingCount = 0;
        string strReason = "";
        bool IsAppointmented = false; bool IsISAppAvailable = false;
        bool ishospholi = false;
        string strISAppnotAvailableLabel = "";
        string slotClass;
        var objCriteria = new Criteria();
        var objGenFunction = new GenFunction();
        var objHospitalBLL = new HospitalBLL();
        HospitalDto dto = new HospitalDto();
        System.Text.StringBuilder sblayout = new System.Text.StringBuilder();
        string isCentralhospital;
        int NoOfAppPerPortalUser = 0;
        int appcount = 0;
        try
        {
            // Mobile clients send yyyy/MM/dd and others dd/MM/yyyy; a date that does not parse
            // falls back to today rather than failing.
            if (Data["MobileDevice"] == "True")
            {
                if (objGenFunction.ConvertToDate(Data["Date"], ref SelectedDate, "yyyy/MM/dd") == false)
                {
                    SelectedDate = DateTime.Today;
                }
            }
            else
            {
                if (objGenFunction.ConvertToDate(Data["Date"], ref SelectedDate, "dd/MM/yyyy") == false)
                {
                    SelectedDate = DateTime.Today;
                }
            }
            dto = objHospitalBLL.Retrieve(objCriteria).ElementAtOrDefault(0);
            // All three reads use the selected date as both ends of the range, so each returns
            // that day only, and the schedule rows carry that day's timestamps.
            Schdt = new Cylaza.Sysatro.CAS.Domain.ScheduleBLL().GetScheduleForDoctor(Data["Doctor"], SelectedDate, SelectedDate, Data["Hospital"].Trim());
            appt = AppointmentBLL.GetAppointmentAsDt(Data["Doctor"], SelectedDate, SelectedDate, Data["Hospital"].Trim());
            dtAppBlocks = AppBlockBLL.GetAppSlotBlockingForDoctor(Data["Hospital"].Trim(), Data["Doctor"], SelectedDate, SelectedDate);

            sblayout.Append(@"<div class='ScheduleTitle'> Appointment Slots on <b>" + objGenFunction.GetDateString(SelectedDate, "dd MMMM yyyy, dddd") + "</b>  </div>");
            // With no schedule row, the holiday, leave and limit checks are skipped and
            // IsScheduleAvailable stays false, so the message block further down handles the day.
            if (Schdt.Rows.Count > 0)
            {
                var dtDocLeave = new Cylaza.Sysatro.CAS.Domain.AppointmentBLL().GetDoctorsLeaveFortheDay(Data["Doctor"], SelectedDate, Data["Hospital"]);
                var dthospholi = new Cylaza.Sysatro.CAS.Domain.AppointmentBLL().GetHospitalHolidays(Data["Hospital"].Trim());
                if (!(dthospholi == null) && dthospholi.Rows.Count > 0)
                {
                    foreach (DataRow dr in dthospholi.Rows)
                    {
                        // Formatting the holiday as dd/MM/yyyy and parsing it back drops any time
                        // part, so it compares equal to SelectedDate, which is always a midnight
                        // value.
                        string hdate = objGenFunction.GetDateString(Conversions.ToDate(dr["HOD_DATE"]), "dd/MM/yyyy");
                        DateTime HDdate=new DateTime();
                        objGenFunction.ConvertToDate(hdate, ref HDdate, "dd/MM/yyyy");
                        if (DateTime.Compare(SelectedDate, HDdate) == 0)
                        {
                            ishospholi = true;
                            strReason = Conversions.ToString(!Information.IsDBNull(dr["HOC_DESC"]) ? dr["HOC_DESC"] : "");
                            break;
                        }
                    }
                }
                if (ishospholi)
                {
                    sblayout.Append("<div class='NoSlots'>Hospital Holiday - " + strReason + "</div>");
                    appDayViewData = sblayout.ToString();
                    // This early return skips the hidden txtCurDate input added at the end.
                    return appDayViewData;
                }

                sblayout.Append("<div style='overflow:auto;'>");
                objCriteria.Clear();


                // Criteria was just emptied, so this is the first hospital by code, and its
                // central flag decides whether the limit query uses the central hospital. With no
                // hospital rows it is null, and reading CentralHospital throws into the catch.
                HospitalDto objHospitalDto1 = new Cylaza.Sysatro.CAS.Domain.HospitalBLL().Retrieve(objCriteria).ElementAtOrDefault(0);
                isCentralhospital = "N";
                if (objHospitalDto1.CentralHospital)
                {
                    isCentralhospital = "Y";
                }

                // Takes only the schedule rows of the requested doctor; FilterLiteral keeps a
                // quote in the code from breaking the filter.
                foreach (DataRow SchDr in Schdt.Select("[DocCode]='" + FilterLiteral(Data["Doctor"]) + "'"))
                {
                    IsScheduleAvailable = true;
                    DateTime slottime = Conversions.ToDate(SchDr["fromTime"]);
                    NoOfAppPerPortalUser = new Cylaza.Sysatro.CAS.Domain.PortalUserBLL().GetAppointmentCount(isCentralhospital, Data["Doctor"], Data["Hospital"]);
                    appcount = new Cylaza.Sysatro.CAS.Domain.PortalUserBLL().GetAppointmentCountForUser(Conversions.ToString(HttpContext.Current.Session["PortalUser"]), SelectedDate, Data["Doctor"]);

                    // When the user already holds as many bookings as allowed, such as 2 of 2, the
                    // break leaves this and every later schedule unlisted, and IsAppointmented
                    // picks the message shown below. A limit of 0, the fallback when neither
                    // doctor nor hospital sets one, is reached at 0 bookings.
                    if (appcount >= NoOfAppPerPortalUser)
                    {
                        IsAppointmented = true;
                        IsISAppAvailable = false;
                        break;
                    }

                    if (!Information.IsDBNull(SchDr["ScheduleTitle"]))
                    {
                        sblayout.AppendLine("<div class='SchTitleDiv'>" + Strings.Trim(Conversions.ToString(SchDr["ScheduleTitle"])) + "</div>");
                    }
                    // The test is inclusive, so a slot starting exactly at ToTime is listed too;
                    // 09:00 to 10:00 in 15-minute steps gives five slots.
                    while (slottime <= Conversions.ToDate(SchDr["ToTime"]))
                    {
                        // Reads HHmm as a number, so 09:30 becomes 930, matching the HHMM integers
                        // of the leave, block and booking tables.
                        double Slot_Time = Conversion.Val(slottime.ToString("HHmm", System.Globalization.CultureInfo.InvariantCulture));
                        string BlockListCondition = "[DO_CODE]='" + FilterLiteral(Data["Doctor"]) + "' AND " + Conversions.ToString(Slot_Time) + " >= [ST_TIME] AND " + Conversions.ToString(Slot_Time) + "<=[EN_TIME] ";
                        // Leave is checked first and takes precedence over blocks, breaks and
                        // bookings.
                        if (dtDocLeave.Rows.Count > 0)
                        {
                            var result = dtDocLeave.Select(BlockListCondition);
                            if (result.Count() > 0)
                            {
                                IsBlocked = true;
                                strReason = result[0]["DOC_REMARKS"].ToString();
                                // The division is fractional, and converting to int rounds it. For
                                // a 09:00-12:00 leave and 15-minute slots, 180 / 15 + 1 = 13, so
                                // the cursor jumps 195 minutes from the current slot.
                                blockingCount = Conversions.ToInteger(Operators.AddObject(Operators.DivideObject(DateAndTime.DateDiff(Microsoft.VisualBasic.DateInterval.Minute, Conversions.ToDate(result[0]["CSN_STIME"]), Conversions.ToDate(result[0]["CSN_ETIME"]), Microsoft.VisualBasic.FirstDayOfWeek.Sunday, Microsoft.VisualBasic.FirstWeekOfYear.Jan1), SchDr["SlotDuation"]), 1));
                            }
                        }
                        // A slot on leave adds no HTML and uses no token; clearing the flag here
                        // makes the next slot start its tests afresh.
                        if (IsBlocked)
                        {
                            //Data Exist in blocking with the current time
                            IsBlocked = false;

                        }
                        else
                        {
                            string strFilter = "";

                            TokenNo = TokenNo + 1;

                            strFilter = "[AB_DoctorCode]='" + FilterLiteral(Data["Doctor"]) + "' and ";
                            strFilter = strFilter + Conversions.ToString(Conversion.Val(slottime.ToString("HHmm", System.Globalization.CultureInfo.InvariantCulture))) + " >= [AB_AppNFrom] and ";
                            strFilter = strFilter + Conversions.ToString(Conversion.Val(slottime.ToString("HHmm", System.Globalization.CultureInfo.InvariantCulture))) + " <= [AB_AppNTo] ";
                            // Blocked periods are matched the same way, on HHMM bounds inclusive
                            // at both ends.
                            var result1 = dtAppBlocks.Select(strFilter);

                            // A block skips from this slot to the block's end, plus one extra
                            // slot. At 10:00, with the block ending 10:45 and 15-minute slots, 45
                            // / 15 + 1 = 4, so the next slot is 11:00.
                            if (result1.Count() > 0)
                            {
                                //blocking and slot with the current time
                                blockingCount = Conversions.ToInteger(Operators.AddObject(Operators.DivideObject(DateAndTime.DateDiff(Microsoft.VisualBasic.DateInterval.Minute, slottime, Conversions.ToDate(result1[0]["AB_AppTo"]), Microsoft.VisualBasic.FirstDayOfWeek.Sunday, Microsoft.VisualBasic.FirstWeekOfYear.Jan1), SchDr["SlotDuation"]), 1));


                                // Together with the increment above, TokenNo grows by
                                // blockingCount, so each skipped slot still uses up a token
                                // number; in that example tokens rise by 4.
                                if (blockingCount > 1)
                                {
                                    //duration of the blocking is more than one, then skip calculating the remaining
                                    TokenNo = TokenNo + blockingCount - 1;
                                }
                                strISAppnotAvailableLabel = "";
                            }
                            else if (Conversions.ToBoolean(Operators.AndObject(Operators.CompareObjectGreaterEqual(slottime, SchDr["BreakStartTime"], false), Operators.CompareObjectLess(slottime, SchDr["BreakEndTime"], false))))
                            {
                                //Break Time
                                blockingCount = Conversions.ToInteger(Operators.DivideObject(DateAndTime.DateDiff(Microsoft.VisualBasic.DateInterval.Minute, Conversions.ToDate(SchDr["BreakStartTime"]), Conversions.ToDate(SchDr["BreakEndTime"]), Microsoft.VisualBasic.FirstDayOfWeek.Sunday, Microsoft.VisualBasic.FirstWeekOfYear.Jan1), SchDr["SlotDuation"]));
                                // A break is tested half-open, start included and end excluded,
                                // and counts its length without the extra slot: 13:00-14:00 with
                                // 15-minute slots gives 4. A schedule without a break has both
                                // ends at fromTime and never matches. A break shorter than half a
                                // slot rounds to 0, which the guard below turns into 1.
                                if (blockingCount > 1)
                                {
                                    //duration of the blocking is more than one, then skip calculating the remaining
                                    TokenNo = TokenNo + blockingCount - 1;
                                }
                                strISAppnotAvailableLabel = "";
                            }
                            else
                            {

                                // Only live bookings count; a cancelled booking leaves its slot
                                // free to be offered again.
                                strFilter = "[ApBk_DoctorCode]='" + FilterLiteral(Data["Doctor"]) + "' and  [ApBk_AppCancel]='N' and ";
                                strFilter = strFilter + Conversions.ToString(Conversion.Val(slottime.ToString("HHmm", System.Globalization.CultureInfo.InvariantCulture))) + " >= [ApBk_AppNFrom] and ";
                                strFilter = strFilter + Conversions.ToString(Conversion.Val(slottime.ToString("HHmm", System.Globalization.CultureInfo.InvariantCulture))) + " <= [ApBk_AppNTo] ";
                                var result = appt.Select(strFilter);
                                if (result.Count() > 0)
                                {
                                    // A booking by this patient shows as booked. It is matched by
                                    // patient number or, when the booking has none, by name
                                    // ignoring case. A booking by anyone else adds nothing, so
                                    // that slot is simply absent from the list.
                                    if (!Information.IsDBNull(result[0]["ApBk_PtNo"]))
                                    {
                                        if (Operators.ConditionalCompareObjectEqual(result[0]["ApBk_PtNo"], Data["Patient"], false))
                                        {
                                            //Self Appointmented
                                            strISAppnotAvailableLabel = "";
                                            slotClass = "slot_box_text_2";

                                            sblayout.AppendLine("<div class='" + slotClass + "'  " + strISAppnotAvailableLabel + ">");
                                            if (TimeFormatCAS.Equals("24"))
                                            {
                                                sblayout.AppendLine("<p><span class='css_slot' style='font-weight:bold'>" + slottime.ToString("HH:mm", System.Globalization.CultureInfo.InvariantCulture) + "</span><span class='SelfApp'>You Have Booked</span></p>");
                                            }
                                            else
                                            {
                                                sblayout.AppendLine("<p><span class='css_slot' style='font-weight:bold'>" + slottime.ToString("hh:mm tt", System.Globalization.CultureInfo.InvariantCulture) + "</span><span class='SelfApp'>You Have Booked</span></p>");

                                            }
                                            sblayout.AppendLine("<div class='clear'></div></div>");
                                        }
                                    }
                                    else if (Operators.CompareString(result[0]["ApBk_PtName"].ToString().ToUpper(), Data["patientname"].ToUpper(), false) == 0)
                                    {
                                        //Self Appointmented
                                        strISAppnotAvailableLabel = "";
                                        slotClass = "slot_box_text_2";

                                        sblayout.AppendLine("<div class='" + slotClass + "'  " + strISAppnotAvailableLabel + ">");
                                        if (TimeFormatCAS.Equals("24"))
                                        {
                                            sblayout.AppendLine("<p><span class='css_slot' style='font-weight:bold'>" + slottime.ToString("HH:mm", System.Globalization.CultureInfo.InvariantCulture) + "</span><span class='SelfApp'>You Have Booked</span></p>");
                                        }
                                        else
                                        {
                                            sblayout.AppendLine("<p><span class='css_slot' style='font-weight:bold'>" + slottime.ToString("hh:mm tt", System.Globalization.CultureInfo.InvariantCulture) + "</span><span class='SelfApp'>You Have Booked</span></p>");

                                        }
                                        sblayout.AppendLine("<div class='clear'></div></div>");
                                    }

                                    // A booked slot, whether shown or not, moves the cursor by
                                    // exactly one slot.
                                    blockingCount = 1;
                                }
                                else
                                {
                                    //Available For Booking
                                    IsISAppAvailable = true;
                                    // These data- attributes carry the date, doctor, start time,
                                    // schedule, token, slot length and, when set, the OPD code for
                                    // the client to book from; mode F is passed through as it
                                    // stands.
                                    strISAppnotAvailableLabel = "data-date='" + SchDr["datestring"] + "'";
                                    strISAppnotAvailableLabel = strISAppnotAvailableLabel + " data-doc='" + SchDr["DocCode"] + "'";
                                    strISAppnotAvailableLabel = strISAppnotAvailableLabel + " data-slot='" + slottime.ToString("HH:mm", System.Globalization.CultureInfo.InvariantCulture) + "'";
                                    strISAppnotAvailableLabel = strISAppnotAvailableLabel + " data-Sch='" + SchDr["ScheduleCode"] + "'";
                                    strISAppnotAvailableLabel = strISAppnotAvailableLabel + " data-mode='F'";
                                    // The id joins date, start time and token, so at 09:30 with
                                    // token 5 it ends in 09305; the rising token keeps ids apart
                                    // across schedules that share a start time.
                                    strISAppnotAvailableLabel = strISAppnotAvailableLabel + " id='divSlot" + SelectedDate.ToString("yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture) + slottime.ToString("HHmm", System.Globalization.CultureInfo.InvariantCulture) + TokenNo + "'";
                                    strISAppnotAvailableLabel = strISAppnotAvailableLabel + " data-token='" + TokenNo + "'";
                                    strISAppnotAvailableLabel = strISAppnotAvailableLabel + " data-duration='" + SchDr["SlotDuation"] + "'";
                                    if (!Information.IsDBNull(SchDr["OPDC_CODE"]))
                                    {
                                        strISAppnotAvailableLabel = strISAppnotAvailableLabel + " data-OPDCode='" + SchDr["OPDC_CODE"] + "'";
                                    }
                                    slotClass = "slot_box_text_2  ";
                                    sblayout.AppendLine("<div class='" + slotClass + "'  " + strISAppnotAvailableLabel + ">");
                                    if (TimeFormatCAS.Equals("24"))
                                    {
                                        sblayout.AppendLine("<p><span class='css_slot' style='font-weight:bold'>" + slottime.ToString("HH:mm", System.Globalization.CultureInfo.InvariantCulture) + "</span><span class='InfoText'>Available</span></p>");
                                    }
                                    else
                                    {
                                        sblayout.AppendLine("<p><span class='css_slot' style='font-weight:bold'>" + slottime.ToString("hh:mm tt", System.Globalization.CultureInfo.InvariantCulture) + "</span><span class='InfoText'>Available</span></p>");

                                    }
                                    DateTime appTime;
                                    // A slot whose time is already past still shows as Available
                                    // but gets an empty div in place of Book Now.
                                    if (DateTime.TryParseExact(SelectedDate.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture) + " " + slottime.ToString("HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "dd/MM/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal, out appTime))
                                    {
                                        if (DateTime.Compare(appTime, DateTime.Now) < 0)
                                        {
                                            sblayout.AppendLine("<div></div>");
                                        }
                                        else
                                        {
                                            sblayout.AppendLine("<div id='ios-arrow-left'><div class='BookNow'>Book Now</div></div>");
                                        }
                                    }
                                    sblayout.AppendLine("<div class='clear'></div></div>");

                                    blockingCount = 1;
                                }

                            }
                        }

                        // Guards against a zero step, which would leave slottime unchanged and the
                        // loop spinning; a break shorter than half a slot is one way to get here
                        // with 0.
                        if (blockingCount == 0)
                        {
                            blockingCount = 1;
                        }

                        // The cursor moves blockingCount slot lengths; with 15-minute slots and a
                        // count of 4, that is 60 minutes.
                        slottime = slottime.AddMinutes(Conversions.ToDouble(Operators.MultiplyObject(SchDr["SlotDuation"], blockingCount)));

                    }
                    sblayout.AppendLine("<div class='WCPer' style='height:50px;float:left;'>&nbsp;</div>");

                }

                // Reached when no slot was offered. When the limit was hit, the portal message
                // gives the reason; a missing message falls back to the generic text.
                if (IsISAppAvailable == false)
                {
                    if (IsAppointmented)
                    {
                        string doctorMessage = new Cylaza.Sysatro.CAS.Domain.PortalUserBLL().GetInsurancemessage("PATIENT PORTAL DOCTOR MESSAGE");
                        if (doctorMessage != null && !Information.IsDBNull(doctorMessage))
                        {
                            sblayout.Append("<div class='NoSlots'>" + doctorMessage + "</div>");
                        }
                        else
                        {
                            sblayout.Append("<div class='NoSlots' >No Slots Available !</div>");
                        }
                    }
                    else
                    {
                        sblayout.Append("<div class='NoSlots' >No Slots Available !</div>");
                    }
                }
                sblayout.AppendLine("</div>");
            }
            // Any schedule row of the doctor sets IsScheduleAvailable, even one cut short by the
            // limit, so this runs only when the day has no schedule for that doctor; Doctor "0"
            // means none was chosen.
            if (!IsScheduleAvailable)
            {
                //It should show doctor Unavilabale only if Doctor Slot was not available.(If no slots available).
                if (Operators.CompareString(Data["Doctor"], "0", false) == 0)
                {
                    sblayout.Append("<div class='NoSlots'>Please select any doctor for booking</div>");
                }
                else
                {
                    string doctorMessage = new Cylaza.Sysatro.CAS.Domain.PortalUserBLL().GetInsurancemessage("PATIENT PORTAL DOCTOR MESSAGE");
                    if (doctorMessage != null && !Information.IsDBNull(doctorMessage))
                    {
                        sblayout.Append("<div class='NoSlots'>" + doctorMessage + "</div>");
                    }
                    else
                    {
                        sblayout.Append("<div class='NoSlots'>No Slots Available !</div>");
                    }
                }
            }
            // The hidden field hands the resolved date back to the page's script; that date is
            // today when parsing failed.
            sblayout.AppendLine("<input type='hidden' id='txtCurDate' value='" + SelectedDate.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture) + "'/>");
            appDayViewData = sblayout.ToString();
           

        }
        catch (Exception ex)
        {
            // The log line names the method and the request URL. The exception text is then
            // returned as the result, so the caller receives it in place of slot HTML.
            objGenFunction.AddToLogFile("Method : " + System.Reflection.MethodBase.GetCurrentMethod().Name + " , Exception: " + ex.Message + " Exception Path : " + HttpContext.Current.Request.RawUrl, ex);
            appDayViewData = ex.Message;
        }
        return appDayViewData;
    }
}
