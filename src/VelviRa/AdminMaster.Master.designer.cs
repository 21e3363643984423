namespace VelviRa
{
    public partial class AdminMaster
    {
        protected global::System.Web.UI.WebControls.ContentPlaceHolder StylescriptContent;

        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.ScriptManager mngUser;

        protected global::System.Web.UI.WebControls.Label lbuser;

        protected global::System.Web.UI.WebControls.LinkButton btnlogout;

        protected global::System.Web.UI.WebControls.ContentPlaceHolder MainContent;
    }
}
