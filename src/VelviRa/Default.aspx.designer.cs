namespace VelviRa
{
    public partial class Default
    {
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divcgpa;
        protected global::System.Web.UI.WebControls.DropDownList ddlcourse;
        protected global::System.Web.UI.WebControls.TextBox txtRegNo;
        protected global::System.Web.UI.WebControls.TextBox txtCaptcha;
        protected global::System.Web.UI.WebControls.Label lbCaptchErr;
        protected global::System.Web.UI.HtmlControls.HtmlButton btnresult;
        protected global::System.Web.UI.HtmlControls.HtmlButton btnshow;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divExam;
        protected global::System.Web.UI.WebControls.Label lbreg;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divSname;
        protected global::System.Web.UI.WebControls.Label lbname;
        protected global::System.Web.UI.WebControls.Label lbcrs;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divbatch;
        protected global::System.Web.UI.WebControls.Label lbbatch;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divmbbs;
        protected global::System.Web.UI.WebControls.DataList dtmbbs;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divmdms;
        protected global::System.Web.UI.WebControls.DataList dtmdms;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divbsc;
        protected global::System.Web.UI.WebControls.DataList dtbsc;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divmsc;
        protected global::System.Web.UI.WebControls.DataList dtmsc;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divbpt;
        protected global::System.Web.UI.WebControls.DataList dtbpt;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divmpt;
        protected global::System.Web.UI.WebControls.DataList dtmpt;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divhumbio;
        protected global::System.Web.UI.WebControls.DataList dthumbio;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divsubjectwise;
        protected global::System.Web.UI.WebControls.DataList dtSubj;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divdesc;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divError;
        protected global::System.Web.UI.WebControls.Label lberrmsg;
    }
}
