namespace VelviRa.Admin
{
    public partial class PubSemResult
    {
        protected global::System.Web.UI.WebControls.TextBox txtename;

        protected global::System.Web.UI.WebControls.DropDownList ddlCourse;

        protected global::System.Web.UI.WebControls.DropDownList ddlsynum;

        protected global::System.Web.UI.WebControls.FileUpload flp1;

        protected global::System.Web.UI.HtmlControls.HtmlButton btnsub;

        protected global::System.Web.UI.WebControls.Label lberr;

        protected global::System.Web.UI.WebControls.DropDownList ddlcrs;

        protected global::System.Web.UI.WebControls.DropDownList ddlexams;

        protected global::System.Web.UI.HtmlControls.HtmlButton btnshow;

        protected global::System.Web.UI.WebControls.DataList DT_EXAM;
    }
}
