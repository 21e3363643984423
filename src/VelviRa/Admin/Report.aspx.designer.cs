namespace VelviRa.Admin
{
    public partial class Report
    {
        protected global::System.Web.UI.WebControls.Label lbexname;

        protected global::System.Web.UI.WebControls.Label lbexdetail;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divall;

        protected global::System.Web.UI.WebControls.GridView dtall;

        protected global::System.Web.UI.WebControls.LinkButton lnkexp;
    }
}
