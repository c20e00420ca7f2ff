/*
 * Builds the HTML for a seven-day grid of bookable time slots for one doctor at one hospital and
 * returns it as a string from a page web method. The week's schedules, appointments, slot
 * blockings and the hospital's holidays are loaded once. Each day is then rendered by filtering
 * those tables in memory and walking a time cursor through every schedule row in steps of the slot
 * duration. At each step the slot is skipped (leave, block, break), shown as the patient's own
 * booking, left blank (someone else's booking), or emitted as a free slot. The shared Count
 * variable sets how many slot lengths the cursor jumps, and TokenNo numbers the positions.
 * Rendering stops at the first day on or past the online advance-booking limit.
 */
using Cylaza.Sysatro.CAS.Core;
using Cylaza.Sysatro.CAS.Domain;
using Microsoft.VisualBasic;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Configuration;
using System.Web.UI.HtmlControls;

public partial class PPortal_NewAppointment : System.Web.UI.Page
{
    /// <summary>
    /// Session access is needed because HoCode, PortalUser and GraceDays are read from session.
    /// Data must contain Date, CurPage, Doctor, Hospital and Patient, and a missing key throws
    /// inside the try. TimeFormatCAS "24" gives 24-hour slot labels; any other value gives "hh:mm
    /// tt" labels.
    /// </summary>
    [System.Web.Services.WebMethod(EnableSession = true)]
    public static string AppWeekView(Dictionary<string, string> Data, string TimeFormatCAS)
    {
        HospitalDto hodto = new HospitalDto();
        HospitalBLL BLLHospital = new HospitalBLL();
        Criteria criteria = new Criteria();
        GenFunction genFn = new GenFunction();
        ScheduleBLL BLLSchedule = new ScheduleBLL();
        AppointmentBLL BLLAppointment = new AppointmentBLL();
        DoctorBLL BLLDoctor = new DoctorBLL();
        AppBlockBLL BLLAppointmentBlocking = new AppBlockBLL();
        DataTable dtSchedule = new DataTable();
        DataTable dtAppointment = new DataTable();
        DataTable dtAppointmentBlocking = new DataTable();
        StringBuilder strAppWeekView = new StringBuilder();
        string retHtml;


        // flag records whether the current day had any schedule row. flag2 records whether at
        // least one free slot was emitted for it. Together with IsAppointmented they choose the
        // message shown for an empty day.
        DateTime SearchDate = new System.DateTime(); Boolean flag = false, flag2 = false, HDFlag, IsDoctorLeave = false;
        bool bCurDays = true;
        // Count is the number of slot durations the cursor advances after each step; skipMinutes
        // is the length of the span being skipped.
        int j, skipMinutes, MaxPageIndex = 27, Count;
        int TokenNo = 1;
        string mode = "";
        string HolidayDesc = "";
        string LeaveRemarks = "";

        // Used as an offset: days 0 through 6 after SearchDate form a seven-day window.
        int lastDayOfWeek = 6;
        int CurrPage = 0;
        int AppOnlineMaxFutDays = 0;
        bool IsAppointmented = false;
        Criteria hospCriteria = new Criteria();

        try
        {
            // An unparsable or empty date silently falls back to today instead of failing the
            // request.
            if (!genFn.ConvertToDate(Data["Date"], ref SearchDate, "dd/MM/yyyy"))
            { SearchDate = DateTime.Today; }




            // Pages move by whole weeks: CurPage 2 starts the window 14 days after the given date,
            // and a negative page moves back. A non-numeric CurPage throws into the catch.
            CurrPage = Convert.ToInt32(Data["CurPage"].ToString());
            SearchDate = SearchDate.AddDays(CurrPage * (lastDayOfWeek + 1));

            PortalUserBLL objPortalBLL = new PortalUserBLL();
            // The limit comes from the hospital code held in session. If the table is null, empty
            // or the column is DBNull, AppOnlineMaxFutDays stays 0, which makes today itself the
            // cutoff.
            DataTable AppOnlineMaxFutDaysDic = objPortalBLL.GetAdvanceBookingParameter(Convert.ToString(HttpContext.Current.Session["HoCode"]));
            if ((!Information.IsNothing(AppOnlineMaxFutDaysDic)) && AppOnlineMaxFutDaysDic.Rows.Count > 0)
            {
                if (!Information.IsDBNull(AppOnlineMaxFutDaysDic.Rows[0]["MHN_MAXFUTUREAPPOINTDAYS"]))
                {
                    AppOnlineMaxFutDays = Convert.ToInt32(AppOnlineMaxFutDaysDic.Rows[0]["MHN_MAXFUTUREAPPOINTDAYS"]);
                }
            }
            // The cutoff is exclusive: with a limit of 30, the day 30 days from today is the first
            // day not rendered.
            DateTime AppFutBookingMaxDate = DateTime.Now.Date;
            AppFutBookingMaxDate = AppFutBookingMaxDate.AddDays(AppOnlineMaxFutDays);

            hodto = BLLHospital.Retrieve(criteria).ElementAtOrDefault(0);

            // All three tables cover SearchDate through SearchDate+6, so the per-day and per-slot
            // lookups below are DataTable.Select filters with no further queries.
            dtSchedule = BLLSchedule.GetScheduleForDoctor(Data["Doctor"], SearchDate, SearchDate.AddDays(lastDayOfWeek), Data["Hospital"].Trim());
            dtAppointment = BLLAppointment.GetAppointmentAsDt(Data["Doctor"], SearchDate, SearchDate.AddDays(lastDayOfWeek), Data["Hospital"].Trim());
            dtAppointmentBlocking = BLLAppointmentBlocking.GetAppSlotBlockingForDoctor(Data["Hospital"].Trim(), Data["Doctor"], SearchDate, SearchDate.AddDays(lastDayOfWeek));
            DataTable dtHDH = new AppointmentBLL().GetHospitalHolidays(Data["Hospital"].Trim());
            strAppWeekView.Append("<div style='width:100%; overflow:visible'>");
            for (j = 0; j <= lastDayOfWeek; j++)
            {
                // Days increase through the loop, so once one day reaches the cutoff every later
                // day would too. The loop breaks, and bCurDays makes a single closing message
                // appear after the rendered columns.
                if (DateTime.Compare(SearchDate.AddDays(j), AppFutBookingMaxDate) >= 0)
                {
                    bCurDays = false;
                    break;
                }

                // Each column gets Conversion.Int(100/7) = 14 minus 1, i.e. 13%, which leaves room
                // for the 0.5% left margin on each of the seven columns.
                strAppWeekView.AppendLine("<div class='divDocOuter' style='width:" + (Conversion.Int((100.0 / (lastDayOfWeek + 1))) - 1) + "%;float:left;margin-left:0.5%;'>");

                strAppWeekView.AppendLine("<div  class='ScheduleTitle' style=''>" + (SearchDate.AddDays(j)).ToString("dddd<br/>dd MMM yyyy", System.Globalization.CultureInfo.InvariantCulture) + "</div>");
                // Per-day state is reset here so counts and flags from the previous day do not
                // affect this one.
                Count = 1;
                TokenNo = 1;
                flag2 = false;
                IsAppointmented = false;
                strAppWeekView.AppendLine("    <div class='DocDiv' id='DocDiv" + (j + 1) + "'>");
                // Schedule rows are matched on their datestring text in invariant dd/MM/yyyy form.
                DataRow[] drSchedule = dtSchedule.Select("[datestring]='" + (SearchDate.AddDays(j)).ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture) + "'");
                //hosp holiday//

                DataRow[] drHoliday = dtHDH.Select("[HOD_DATE]='" + SearchDate.AddDays(j).ToString("d") + "'");

                if ((Enumerable.Count(drHoliday) > 0))
                {
                    HDFlag = true;
                    HolidayDesc = Convert.ToString(!Information.IsDBNull(drHoliday[0]["HOC_DESC"]) ? drHoliday[0]["HOC_DESC"] : "");
                }
                else
                {
                    HDFlag = false;
                }
                // A holiday replaces the whole day's content, and no schedule, leave or booking
                // checks run for it.
                if (HDFlag)
                {
                    strAppWeekView.AppendLine("<table style='width:100%' border='0' cellpadding='0' cellspacing='0' class='tablestyle'>");
                    strAppWeekView.AppendLine("<tr><td colspan='3' class='NoSlots'>Hospital Holiday - " + HolidayDesc + " </td></tr>");
                    strAppWeekView.AppendLine("</table>");
                }

                else
                {
                    // The hospital is re-read with empty criteria on every non-holiday day. Its
                    // CentralHospital flag is passed as "Y" or "N" to the per-user appointment
                    // limit lookup.
                    hospCriteria.Clear();
                    HospitalDto dtoHospital = new HospitalBLL().Retrieve(hospCriteria).ElementAtOrDefault(0);
                    string isCentralhospital = "N";
                    if (dtoHospital.CentralHospital == true)
                    {
                        isCentralhospital = "Y";
                    }
                    if ((Enumerable.Count(drSchedule) > 0))
                    {
                        foreach (DataRow r in drSchedule)
                        {
                            flag = true;
                            DateTime dt1 = System.Convert.ToDateTime(r["fromTime"]);

                            // NoOfAppPerPortalUser is the allowed number of bookings for this
                            // doctor and hospital. appcount is what the logged-in portal user
                            // already holds with this doctor on this day. If the limit is 1 and
                            // the user already has one booking, the schedule loop ends, no slots
                            // appear, and the configured doctor message is shown instead.
                            int NoOfAppPerPortalUser = new PortalUserBLL().GetAppointmentCount(isCentralhospital, Data["Doctor"], Data["Hospital"]);
                            int appcount = new PortalUserBLL().GetAppointmentCountForUser(Convert.ToString( HttpContext.Current.Session["PortalUser"]), SearchDate.AddDays(j), Data["Doctor"]);
                            if (appcount >= NoOfAppPerPortalUser)
                            {
                                IsAppointmented = true;
                                flag2 = false;
                                break;
                            }
                            DataTable dtDOL = new AppointmentBLL().GetDoctorsLeaveFortheDay(Data["Doctor"], SearchDate.AddDays(j), Data["Hospital"]);

                            // The comparison is inclusive, so a slot starting exactly at ToTime is
                            // still considered.
                            while (dt1 <= Convert.ToDateTime(r["ToTime"]))
                            {
                                String strTime = ""; double minutes;
                                // The time is turned into an HHmm number (09:30 becomes 930) so
                                // that ranges can be compared numerically against the stored start
                                // and end columns.
                                minutes = Conversion.Val(dt1.ToString("HHmm", System.Globalization.CultureInfo.InvariantCulture));
                                strTime = "[DO_CODE]='" + FilterLiteral(Data["Doctor"]) + "' AND " + minutes + " >= [ST_TIME] AND " + minutes + "<=[EN_TIME] ";

                                // When the cursor falls inside a leave period, the whole leave
                                // length is skipped in slot units plus one. With leave from 10:00
                                // to 11:00 and 15-minute slots, 60/15+1 = 5, so the cursor jumps
                                // 75 minutes from its current position.
                                if (dtDOL.Rows.Count > 0)
                                {
                                    DataRow[] drLeave = dtDOL.Select(strTime);

                                    if ((Enumerable.Count(drLeave) > 0))
                                    {
                                        IsDoctorLeave = true;
                                        LeaveRemarks = drLeave[0]["DOC_REMARKS"].ToString();
                                        skipMinutes = Convert.ToInt32(DateAndTime.DateDiff(DateInterval.Minute, Convert.ToDateTime(drLeave[0]["CSN_STIME"]), Convert.ToDateTime(drLeave[0]["CSN_ETIME"]), Microsoft.VisualBasic.FirstDayOfWeek.Sunday, Microsoft.VisualBasic.FirstWeekOfYear.Jan1));
                                        Count = Convert.ToInt32((skipMinutes / Convert.ToDouble(r["SlotDuation"])) + 1);
                                    }
                                }
                                // A leave step emits no HTML and does not advance TokenNo. The
                                // flag is cleared so the next position is evaluated afresh.
                                if (IsDoctorLeave)
                                {
                                    IsDoctorLeave = false;
                                }
                                else
                                {
                                    string strFilter = "";

                                    // TokenNo starts at 1 for each day and is incremented before
                                    // any use, so every non-leave position consumes a number
                                    // whether it is blocked, on break, booked or free.
                                    TokenNo = (TokenNo + 1);
                                    // The block filter matches the doctor, a cursor HHmm inside
                                    // AB_AppNFrom..AB_AppNTo, and an AB_AppFrom that falls on this
                                    // day (from the day up to, but not including, the next).
                                    strFilter = "[AB_DoctorCode]='" + FilterLiteral(Data["Doctor"]) + "' and ";
                                    strFilter = strFilter + Conversion.Val(dt1.ToString("HHmm", System.Globalization.CultureInfo.InvariantCulture)) + " >= [AB_AppNFrom] and ";
                                    strFilter = strFilter + Conversion.Val(dt1.ToString("HHmm", System.Globalization.CultureInfo.InvariantCulture)) + " <= [AB_AppNTo] ";
                                    strFilter = strFilter + " AND [AB_AppFrom] >= '" + SearchDate.AddDays(j).ToString("d") + "' AND [AB_AppFrom] < '" + SearchDate.AddDays(j + 1).ToString("d") + "'";
                                    DataRow[] blkslots = dtAppointmentBlocking.Select(strFilter);
                                    if ((Enumerable.Count(blkslots) > 0))
                                    {
                                        // The block is skipped from the cursor to AB_AppTo. With
                                        // the cursor at 10:00, AB_AppTo at 10:45 and 15-minute
                                        // slots, 45/15+1 = 4, so the cursor jumps to 11:00.
                                        // TokenNo gains 3 extra, so the tokens still count the
                                        // skipped positions.
                                        skipMinutes = Convert.ToInt32(DateAndTime.DateDiff(DateInterval.Minute, dt1, Convert.ToDateTime(blkslots[0]["AB_AppTo"]), Microsoft.VisualBasic.FirstDayOfWeek.Sunday, Microsoft.VisualBasic.FirstWeekOfYear.Jan1));
                                        Count = Convert.ToInt32((skipMinutes / Convert.ToDouble(r["SlotDuation"])) + 1);
                                        if (Count > 1)
                                        {
                                            TokenNo = TokenNo + Count - 1;
                                        }
                                        mode = "";


                                    }

                                    else if (dt1 >= Convert.ToDateTime(r["BreakStartTime"]) & dt1 < Convert.ToDateTime(r["BreakEndTime"]))
                                    {
                                        // A break is measured from its start to its end without
                                        // the +1. For a 13:00 to 14:00 break with 15-minute slots,
                                        // Count is 4 and the cursor moves 60 minutes. A break
                                        // shorter than half a slot gives 0, which is corrected
                                        // further down.
                                        skipMinutes = Convert.ToInt32(DateAndTime.DateDiff(DateInterval.Minute, Convert.ToDateTime(r["BreakStartTime"]), Convert.ToDateTime(r["BreakEndTime"]), Microsoft.VisualBasic.FirstDayOfWeek.Sunday, Microsoft.VisualBasic.FirstWeekOfYear.Jan1));
                                        Count = Convert.ToInt32((skipMinutes / Convert.ToDouble(r["SlotDuation"])));
                                        if (Count > 1)
                                        {
                                            TokenNo = TokenNo + Count - 1;
                                        }
                                        mode = "";
                                    }
                                    else
                                    {
                                        // The booking filter matches the doctor, non-cancelled
                                        // bookings only, a cursor HHmm inside the booking's
                                        // numeric range, and this exact date.
                                        strFilter = "[ApBk_DoctorCode]='" + FilterLiteral(Data["Doctor"]) + "' and  [ApBk_AppCancel]='N' and ";
                                        strFilter = strFilter + Conversion.Val(dt1.ToString("HHmm", System.Globalization.CultureInfo.InvariantCulture)) + " >= [ApBk_AppNFrom] and ";
                                        strFilter = strFilter + Conversion.Val(dt1.ToString("HHmm", System.Globalization.CultureInfo.InvariantCulture)) + " <= [ApBk_AppNTo] ";

                                        strFilter = strFilter + " AND [APBK_APPDATE] = '" + SearchDate.AddDays(j).ToString("d") + "'  ";
                                        DataRow[] appslots = dtAppointment.Select(strFilter);

                                        if ((Enumerable.Count(appslots) > 0))
                                        {
                                            // Only a booking owned by the patient in
                                            // Data["Patient"] is rendered, as "You Have Booked". A
                                            // slot booked by anyone else produces no HTML. The two
                                            // branches differ only in the extra css_slot class.
                                            if ((!Information.IsDBNull(appslots[0]["ApBk_PtNo"])) && Convert.ToString(appslots[0]["ApBk_PtNo"]) == Data["Patient"])
                                            {
                                                mode = " style='padding:0em;'";
                                                string sSPClass = "slot_box_text_2";
                                                strAppWeekView.AppendLine("<div class='" + sSPClass + "'  " + mode + ">");
                                                if (TimeFormatCAS.Equals("24"))
                                                {
                                                    if (DateTime.Compare(Convert.ToDateTime(appslots[0]["APBK_APPDATE"]), SearchDate.AddDays(j)) == 0)
                                                    {
                                                        strAppWeekView.AppendLine("<div class='SelfApp' style='text-align:center;'>You Have Booked</div>");
                                                    }
                                                }
                                                else
                                                {
                                                    if (DateTime.Compare(Convert.ToDateTime(appslots[0]["APBK_APPDATE"]), SearchDate.AddDays(j)) == 0)
                                                    {
                                                        strAppWeekView.AppendLine("<div class='SelfApp css_slot' style='text-align:center;'>You Have Booked</div>");
                                                    }
                                                }
                                                strAppWeekView.AppendLine("<div class='clear'></div></div>");
                                            }
                                            Count = 1;

                                        }
                                        else
                                        {
                                            // The data-* attributes carry everything the client
                                            // needs to book this slot. The id joins the date, the
                                            // HHmm time and TokenNo.
                                            flag2 = true;
                                            mode = "data-date='" + r["datestring"] + "'";
                                            mode = mode + " data-doc='" + r["DocCode"] + "'";
                                            mode = mode + " data-slot='" + dt1.ToString("HH:mm", System.Globalization.CultureInfo.InvariantCulture) + "'";
                                            mode = mode + " data-Sch='" + r["ScheduleCode"] + "'";
                                            mode += " data-mode='F'";
                                            mode = mode + " id='divSlot" + SearchDate.AddDays(j).ToString("yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture) + dt1.ToString("HHmm", System.Globalization.CultureInfo.InvariantCulture) + TokenNo + "'";
                                            mode = mode + " data-token='" + TokenNo + "'";
                                            mode = mode + " data-duration='" + r["SlotDuation"] + "'";
                                            if (!(Information.IsDBNull(r["OPDC_CODE"])))
                                            {
                                                mode = mode + " data-OPDCode='" + r["OPDC_CODE"] + "'";
                                            }
                                            // Only days on or after today plus GraceDays get the
                                            // BookNow class. With GraceDays 2, slots for today and
                                            // tomorrow render without it.
                                            double GraceDays = Conversion.Val(HttpContext.Current.Session["GraceDays"]);
                                            string sSPClass = "slot_box_text_2  ";
                                            if (DateTime.Compare(SearchDate.AddDays(j), DateTime.Now.Date.AddDays(GraceDays)) >= 0)
                                            {
                                                sSPClass += " BookNow ";
                                            }
                                            mode += " style='padding:0em 0em 0em 0em;cursor:pointer;'";
                                            strAppWeekView.AppendLine("<div class='" + sSPClass + "'  " + mode + ">");
                                            if (TimeFormatCAS.Equals("24"))
                                            {
                                                strAppWeekView.AppendLine("<div class='css_slot' style='font-weight:bold;font-size: 1em;padding: 4px 4px;text-align:center;'>" + dt1.ToString("HH:mm", System.Globalization.CultureInfo.InvariantCulture) + "</div>");
                                            }
                                            else
                                            {
                                                strAppWeekView.AppendLine("<div class='css_slot' style='font-weight:bold;font-size: 1em;padding: 4px 4px;text-align:center;'>" + dt1.ToString("hh:mm tt", System.Globalization.CultureInfo.InvariantCulture) + "</div>");
                                            }
                                            strAppWeekView.AppendLine("</div>");
                                            Count = 1;
                                        }
                                    }
                                }

                                // A Count of 0 would leave the cursor in place and loop forever,
                                // so at least one slot length is always advanced.
                                if (Count == 0)
                                {
                                    Count = 1;

                                }
                                // The cursor moves by the slot duration times Count. For a free or
                                // booked slot that is one duration; for leave, blocks and breaks
                                // it is the skipped span.
                                dt1 = dt1.AddMinutes(Convert.ToDouble(r["SlotDuation"]) * Count);
                            }
                        }
                    }
                    else
                    {
                        flag = false;
                    }
                    // The messages are checked in order. No schedule rows gives either a prompt to
                    // pick a doctor (Doctor "0") or "No Schedule Found". Rows without a free slot
                    // give the configured doctor message when the per-user limit was reached,
                    // falling back to "No Slots Available" when that message is null.
                    if (!flag)
                    {
                        if (Data["Doctor"] == "0")
                        {
                            strAppWeekView.Append("<div class='NoSlots'>Please select any doctor for booking</div>");
                        }
                        else
                        {
                            strAppWeekView.Append("<div class='NoSlots'>No Schedule Found !</div>");
                        }
                    }
                    else if (!flag2)
                    {
                        if (IsAppointmented)
                        {
                            string doctorMessage = new PortalUserBLL().GetInsurancemessage("PATIENT PORTAL DOCTOR MESSAGE");
                            if (doctorMessage != null)
                            {
                                strAppWeekView.Append("<div class='NoSlots'>" + doctorMessage + "</div>");
                            }
                            else
                            {
                                strAppWeekView.Append("<div class='NoSlots'>No Slots Available !</div>");
                            }
                        }
                        else
                        {
                            strAppWeekView.Append("<div class='NoSlots'>No Slots Available !</div>");
                        }
                    }
                }

                // These lines close the DocDiv and the day column opened at the top of the loop.
                // They also run after an early break from the schedule rows.
                strAppWeekView.AppendLine("</div>");
                strAppWeekView.AppendLine("<div class='WCPer' style='height:50px;float:left;'>&nbsp;</div>");
                strAppWeekView.AppendLine("</div>");
            }
            if (!bCurDays)
            {
                strAppWeekView.AppendLine("<div class='NoSlots'> No Schedule Found </div>");
            }
            strAppWeekView.AppendLine("</div>");
            // The first day of the rendered week, after paging, is written in dd/MM/yyyy into a
            // hidden field for the client.
            strAppWeekView.AppendLine("<input type='hidden' id='txtCurDate' value='" + SearchDate.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture) + "'/>");
            retHtml = strAppWeekView.ToString();
        }
        catch (Exception ex)
        {
            // The exception message is returned in place of the HTML, so the caller receives plain
            // text on failure.
            genFn.AddToLogFile("Method : " + System.Reflection.MethodBase.GetCurrentMethod().Name + " , Exception: " + ex.Message + " Exception Path : " + HttpContext.Current.Request.RawUrl, ex);
            retHtml = ex.Message;
        }
        return retHtml;
    }
}
