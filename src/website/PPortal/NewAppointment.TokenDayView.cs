/*
 * Builds the HTML for a one-day, token-numbered booking view and returns it from a page web
 * method. It loads the doctor's token settings, that day's appointments, the doctors with
 * appointment sessions, and that day's leave once. Then, for every doctor whose weekday passes
 * DoctorHaveConsultation, it lists each session in start-time order with tokens 1 to SSN_ADVBOOK.
 * Each token is marked Booked or offered with Book Now, based on in-memory DataTable filters. On
 * any error the exception is logged and its full text is returned instead of HTML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using System.Web.Services;
using System.Web.Script.Serialization;
using Cylaza.Sysatro.CAS.Domain;
using Cylaza.Sysatro.CAS.Core;
using System.Globalization;
using System.Text;
using System.Net.NetworkInformation;
using Microsoft.VisualBasic;

public partial class PPortal_NewAppointment : System.Web.UI.Page
{

    /// <summary>
    /// Data must contain Date, Doctor and Hospital. An empty or unparsable Date falls back to
    /// today.
    /// </summary>
    [WebMethod(EnableSession = true)]
    public static string AppToken_DayView(Dictionary<string, string> Data)
    {
        string sReturn = "";
        AppointmentBLL blllocal = new AppointmentBLL();
        AppBlockBLL bllBlock = new AppBlockBLL();
        Criteria clocal = new Criteria();
        DoctorBLL bDoc = new DoctorBLL();
        IList<DoctorDto> dtolist = new List<DoctorDto>();
        DataTable SchTokenDt, AppointmentDt, dtLeaveDoc;
        GenFunction fn = new GenFunction();

        DataTable OnlyToken = new DataTable();
        DataTable dtListOfTokens = new DataTable();
        ScheduleBLL bllSch = new ScheduleBLL();
        DateTime dDate = default(DateTime);
        HospitalBLL bHos = new HospitalBLL();
        HospitalDto dtoHos = new HospitalDto();
        StringBuilder strCell = new StringBuilder();
        UserRightsDto ObjUserRight = new UserRightsDto();

        int iTotals = 0;
        int iTCnt = 1;
        int iCTokens = 0;
        int iTotalWidth = 27;
        int iTokens = 0;
        bool bRed = false;
        bool bDocOnLeave = false;
        string sDRemarks = "";

        try
        {
            // The hospital read with empty criteria supplies the HospitalCode passed to the
            // weekday check, rather than Data["Hospital"].
            dtoHos = bHos.Retrieve(clocal).ElementAtOrDefault(0);
            if (string.IsNullOrEmpty(Data["Date"]))
            {
                dDate = DateTime.Today;
            }
            else if (fn.ConvertToDate(Data["Date"], ref dDate, "dd/MM/yyyy") == false)
            {
                dDate = DateTime.Today;
            }
            SchTokenDt = blllocal.GetDocTokenSettings(Data["Doctor"], Data["Hospital"],"");
            // Appointments are requested for the single day dDate through dDate, so the token
            // filters below do not need a date condition.
            AppointmentDt = blllocal.GetAppointmentAsDt(Data["Doctor"], dDate, dDate, Data["Hospital"]);
            dtolist = bDoc.GetDoctorHaveAppCession(Data["Doctor"]);
            dtLeaveDoc = new AppointmentBLL().GetDoctorsLeaveFortheDay(Data["Doctor"], dDate, Data["Hospital"]);


            // iCTokens counts the doctors actually rendered. It numbers the DocDiv ids and is
            // appended to each slot id.
            iTotals = dtolist.Count; strCell.Append("<div style='width:100%; overflow:auto'>");
            iCTokens = 0;
            if (dtolist.Count > 0)
            {
                foreach (var item in dtolist)
                {
                    // A doctor whose weekday is a non-consulting day is left out entirely, with no
                    // message in its place.
                    if (DoctorHaveConsultation(item.DoCode, dDate, dtoHos.HospitalCode) == true)
                    {
                        iCTokens = iCTokens + 1;
                        iTCnt = iTotals < iTotalWidth ? iTotals : iTotalWidth;
                        strCell.AppendLine("<div class='divDocOuter'>");

                        strCell.AppendLine("<div title='Dr. " + Strings.StrConv((item.DocName.Trim() + " (" + item.Speciality.Trim()), VbStrConv.ProperCase, 0) + ")' class='ScheduleTitle'>Dr. " + Strings.StrConv((item.DocName.Trim() + " (" + item.Speciality.Trim()), VbStrConv.ProperCase, 0) + ") on " + fn.GetDateString(dDate, "dd MMMM yyyy, dddd") + "</div>");
                        strCell.AppendLine("    <div class='DocDiv' id='DocDiv" + iCTokens + "'>");
                        bool bSession = false;
                        int iDivCount = 0;
                        // A doctor's sessions come from the token settings in CSN_STIME order, so
                        // session blocks appear chronologically.
                        foreach (DataRow row in SchTokenDt.Select("[DO_CODE]='" + item.DoCode + "'", " CSN_STIME ASC"))
                        {
                            // Leave is matched per session on DO_CODE and CS_CODE. A match
                            // replaces that whole session's tokens with a "Doctor on Leave" panel.
                            // The flag is cleared after use so it does not spill into the next
                            // session.
                            if (dtLeaveDoc.Rows.Count > 0)
                            {
                                DataRow[] dtLeave = dtLeaveDoc.Select("[DO_CODE]='" + item.DoCode + "'" + " AND [CS_CODE]='" + row["CS_CODE"] + "'");
                                if (dtLeave.Count() > 0)
                                {
                                    bDocOnLeave = true;
                                    sDRemarks = dtLeave[0]["DOC_REMARKS"].ToString();
                                }
                            }
                            bSession = true;
                            iDivCount = iDivCount + 1;
                            iTokens = 0;
                            
                            strCell.AppendLine("<div class='WCPer green' style='float:left;'>" + row["CSC_DESC"] + "</div>");
                            if (bDocOnLeave == true)
                            {
                                strCell.AppendLine("    <div class='NoSlots leavediv' style='text-align: center;background-color: rgba(235, 235, 235, 0.62); width:97%;color:black;font-size:15px;font-weight:bold;' id='Doc01Div'>");
                                strCell.AppendLine("Doctor on Leave");
                                strCell.AppendLine("    </div>");
                                bDocOnLeave = false;
                            }
                            else
                            {
                                // SSN_ADVBOOK sets the number of tokens: with 20, tokens 1 to 20
                                // are listed. A token counts as booked when a non-cancelled
                                // appointment exists for this doctor, session code and token
                                // number.
                                while (iTokens < Convert.ToInt32(row["SSN_ADVBOOK"]))
                                {
                                    string sFilter = "";
                                    iTokens = iTokens + 1;
                                    sFilter = "[ApBk_DoctorCode]='" + item.DoCode + "' and  [ApBk_AppCancel]='N' and "; sFilter += (" [APBK_SESSIONCODE]='" + row["cs_code"] + "' and [APBK_APPTOKEN]=" + iTokens);
                                    DataRow[] iTotalBookedTokens = AppointmentDt.Select(sFilter);

                                    if (iTotalBookedTokens.Count() > 0)
                                    {
                                        string sTmp = "";
                                        sTmp = "data-date='" + dDate.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture) + "'"; sTmp += " data-doc='" + row["DO_CODE"] + "'";
                                        // Booked tokens carry data-mode 'A' plus the booking's
                                        // serial number and local hospital code. Free tokens carry
                                        // 'F'. The id joins date, session code, token and doctor
                                        // index with no separators.
                                        sTmp += " data-mode='A'"; sTmp += " data-session='" + row["cs_code"] + "'"; sTmp += " id='divSlot" + dDate.ToString("yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture) + row["cs_code"] + iTokens + iCTokens + "'"; sTmp += " data-token='" + iTokens + "'";

                                        sTmp += " data-app='" + iTotalBookedTokens[0]["ApBk_SLNO"] + "'";
                                        sTmp += " data-tooltip='" + iTotalBookedTokens[0]["ApBk_SLNO"] + "'";
                                        sTmp += " data-Lh='" + iTotalBookedTokens[0]["ApBk_LocalHospitalCode"] + "'";

                                        sTmp += " id='divSlot" + dDate.ToString("yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture) + row["cs_code"] + iTokens + iCTokens + "'";
                                        sTmp += " data-token='" + iTokens + "'";

                                        // Remarks are HTML-encoded before going into both the
                                        // data-Remarks attribute and the title text.
                                        if (!Information.IsDBNull(iTotalBookedTokens[0]["ApBk_AppRemarks"]))
                                        {
                                            if (Strings.Len(Strings.Trim(Convert.ToString(iTotalBookedTokens[0]["ApBk_AppRemarks"]))) > 0)
                                            {
                                                sTmp += " data-Remarks='" + HttpUtility.HtmlEncode(Convert.ToString(iTotalBookedTokens[0]["ApBk_AppRemarks"])) + "'";
                                            }
                                            else
                                            {
                                                sTmp += " data-Remarks=''";
                                            }
                                        }
                                        sTmp += " title='Booked";

                                        if (!Information.IsDBNull(iTotalBookedTokens[0]["ApBk_AppRemarks"]) && Strings.Len(Strings.Trim(Convert.ToString(iTotalBookedTokens[0]["ApBk_AppRemarks"]))) > 0)
                                        {
                                            sTmp += " [ " + HttpUtility.HtmlEncode(Convert.ToString(iTotalBookedTokens[0]["ApBk_AppRemarks"])) + " ]";
                                        }
                                        sTmp += "' ";
                                        string sHtml = "";
                                        sHtml += "<span class='css_slot'>" + iTokens + "</span> ";
                                        sHtml += "<span class='InfoText'>Booked</span>";

                                        string scss;
                                        scss = "slot_box_text_2";
                                        strCell.AppendLine("<div class='" + scss + "'  " + sTmp + ">" + sHtml + "</div>");
                                    }
                                    else
                                    {
                                        string sTmp = "";
                                        sTmp = "data-date='" + dDate.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture) + "'"; sTmp += " data-doc='" + row["DO_CODE"] + "'";
                                        sTmp += " data-mode='F'"; sTmp += " data-session='" + row["cs_code"] + "'"; sTmp += " id='divSlot" + dDate.ToString("yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture) + row["cs_code"] + iTokens + iCTokens + "'"; sTmp += " data-token='" + iTokens + "'";
                                        string scss;
                                        scss = "slot_box_text_2";
                                        // NewEvent is added only when the Add right is set on
                                        // ObjUserRight and the day is today or later.
                                        if (ObjUserRight.Add && (DateTime.Compare(dDate, DateTime.Today) >= 0))
                                        {
                                            scss += " NewEvent";
                                        }

                                        strCell.AppendLine("<div class='" + scss + "'  " + sTmp + "><span class='css_slot'>" + iTokens + "</span>");
                                        strCell.AppendLine("<div id='ios-arrow-left' style='float:right;'><a href='#" + iTokens + "' class='BookNow'>Book Now</a></div>");
                                        strCell.AppendLine("<div class='clear'></div></div>");
                                    }
                                }
                            }
                        }
                        strCell.AppendLine("<div class='slot_box_text_2' style='height:50px;float:left;'>&nbsp;</div>");
                        strCell.AppendLine("    </div>");

                        strCell.AppendLine("</div>");
                    }
                }
            }
            else
            {
                // This branch runs only when no doctor with appointment sessions was returned.
                strCell.AppendLine("<div  class='slot_box_text'>Appointment For " + "</div>");
                strCell.Append("<div class='NoSlots'>No Slots Available !</div>");
            }
            sReturn = (strCell.ToString());
        }
        catch (Exception ex)
        {
            new GenFunction().AddToLogFile("Method : " + System.Reflection.MethodBase.GetCurrentMethod().Name + " , Exception: " + ex.Message + " Exception Path : " + HttpContext.Current.Request.RawUrl, ex, "", "");
            sReturn = ex.ToString();
        }
        return sReturn;
    }

    /// <summary>
    /// Returns false when the invariant, upper-cased three-letter day name appears anywhere in the
    /// upper-cased DOC_NONCON of the first returned row. For example, DOC_NONCON "SUN,SAT" on a
    /// Saturday finds "SAT" and returns false. When there is no row or the value is DBNull, sExcept
    /// stays empty and the result is true. Any exception is logged and returns false, which hides
    /// the doctor.
    /// </summary>
    private static Boolean DoctorHaveConsultation(string sDoCode, DateTime dDate, string sHospital)
    {
        var bConsulting = new AppointmentBLL();
        var fn = new GenFunction();
        bool sReturn;
        DataTable dt = new DataTable();
        string sWeekName = "";
        string sExcept = "";
        try
        {
            dt = bConsulting.GetNonConsultingDays(sDoCode, sHospital);
            sWeekName = (dDate.ToString("ddd", System.Globalization.CultureInfo.InvariantCulture)).ToUpper();
            if (!Information.IsNothing(dt) & dt.Rows.Count > 0)
            {
                if (!Information.IsDBNull(dt.Rows[0]["DOC_NONCON"]))
                {
                    sExcept = dt.Rows[0]["DOC_NONCON"].ToString().ToUpper();
                }
                else
                {
                    sExcept = "";
                }
            }

            if (sExcept.IndexOf(sWeekName) >= 0)
            {
                sReturn = false;
            }
            else
            {
                sReturn = true;
            }
        }
        catch (Exception ex1)
        {
            new GenFunction().AddToLogFile("Method : " + System.Reflection.MethodBase.GetCurrentMethod().Name + " , Exception: " + ex1.Message + " Exception Path : " + HttpContext.Current.Request.RawUrl, ex1, "", "");
            sReturn = false;
        }
        return sReturn;

    }

}
