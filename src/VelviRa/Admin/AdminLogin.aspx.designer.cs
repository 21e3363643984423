namespace VelviRa.Admin
{
    public partial class AdminLogin
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.TextBox txtuserid;

        protected global::System.Web.UI.WebControls.TextBox txtpass;

        protected global::System.Web.UI.HtmlControls.HtmlButton btnlogin;

        protected global::System.Web.UI.WebControls.Label lberr;
    }
}
