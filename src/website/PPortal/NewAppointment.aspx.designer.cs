using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Cylaza.Sysatro.CAS.Core;

/// <summary>The server controls of NewAppointment.aspx, and the page's helper.</summary>
public partial class PPortal_NewAppointment
{
    protected DropDownList cmbDoctor;
    protected DropDownList cmbPatient;
    protected HtmlGenericControl docname;
    protected HtmlGenericControl txtprofile;
    protected HtmlImage btnclptnt;
    protected HtmlImage imgPhoto;
    protected HtmlImage imgPhot;
    protected HtmlInputHidden hidspeciality;
    protected HtmlButton btnloaddrdata;
    protected HtmlButton btnPay;
    private GenFunction _genFun = new GenFunction();
}
