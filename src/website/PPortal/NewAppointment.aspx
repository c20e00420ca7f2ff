<%@ Page Language="C#" Inherits="PPortal_NewAppointment" %>
<%@ Import Namespace="System.Configuration" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>New Appointment</title>
    <script src="/javascript/jquery/jquery.min.js"></script>
    <style>
        .slot_box_text_2 { display: inline-block; margin: 2px; padding: 4px; border: 1px solid #ccc; }
        .NoSlots { color: #a00; padding: 4px; }
        .ScheduleTitle { font-weight: bold; padding: 4px 0; }
    </style>
</head>
<body>
    <form id="form1" runat="server">
        <div>
            <img id="imgPhoto" runat="server" src="img/nophoto.png" alt="Patient" width="60" />
            <img id="imgPhot" runat="server" src="img/nophoto.png" alt="Patient" width="30" />
            Patient <asp:DropDownList ID="cmbPatient" runat="server" />
            Doctor <asp:DropDownList ID="cmbDoctor" runat="server" onchange="$('#btnloaddrdata').click();" />
            <button id="btnloaddrdata" runat="server" onserverclick="btnloaddrdata_ServerClick" style="display:none">Load</button>
        </div>
        <div id="divShowDocProfile" style="display:none">
            <img id="btnclptnt" runat="server" src="img/nophoto.png" alt="Doctor" width="80" />
            <span id="docname" runat="server"></span>
            <div id="txtprofile" runat="server"></div>
            <input type="hidden" id="hidspeciality" runat="server" />
            <span id="lblspeciality"></span>
        </div>
        <div>
            Date <input type="text" id="txtDate" value="<%= DateTime.Today.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture) %>" />
            <select id="cmbView">
                <option value="AppDayView">Slots: day</option>
                <option value="AppWeekView">Slots: week</option>
                <option value="AppToken_DayView">Tokens: day</option>
                <option value="AppToken_DayView_New">Internet tokens: day</option>
                <option value="AppWeek_Token_View">Internet tokens: week</option>
            </select>
            <button type="button" id="btnShow">Show</button>
            <button type="button" id="btnweekview" style="display:none">Week view</button>
            <button type="button" id="btnPrev">&lt; Previous week</button>
            <button type="button" id="btnNext">Next week &gt;</button>
            <button id="btnPay" runat="server" onserverclick="btnPay_ServerClick">Pay</button>
        </div>
        <div id="divView"></div>
    </form>
    <script>
        var curPage = 0;
        function loadView() {
            var view = $('#cmbView').val();
            var data = {
                Date: $('#txtDate').val(), CurPage: String(curPage), Doctor: $('#cmbDoctor').val(),
                Hospital: '<%= HttpUtility.JavaScriptStringEncode(Convert.ToString(Session["HoCode"])) %>',
                Patient: $('#cmbPatient').val(), patientname: $('#cmbPatient option:selected').text(), MobileDevice: 'False'
            };
            var body = { Data: data };
            if (view != 'AppToken_DayView') body.TimeFormatCAS = '<%= ConfigurationManager.AppSettings["TimeFormatCAS"] %>';
            $.ajax({
                type: 'POST', url: 'NewAppointment.aspx/' + view, data: JSON.stringify(body),
                contentType: 'application/json; charset=utf-8', dataType: 'json',
                success: function (result) { $('#divView').html(result.d); }
            });
        }
        $('#lblspeciality').text($('#hidspeciality').val());
        $('#btnShow').click(function () { curPage = 0; loadView(); });
        $('#btnPrev').click(function () { curPage--; loadView(); });
        $('#btnNext').click(function () { curPage++; loadView(); });
        $('#btnweekview').click(function () { $('#cmbView').val('AppWeekView'); curPage = 0; loadView(); });
    </script>
</body>
</html>
