namespace VelviRa.Admin
{
    public partial class PublishSubject
    {
        protected global::System.Web.UI.WebControls.TextBox txtename;

        protected global::System.Web.UI.WebControls.DropDownList ddlExam;

        protected global::System.Web.UI.WebControls.DropDownList ddlCourse;

        protected global::System.Web.UI.WebControls.DropDownList ddlsynum;

        protected global::System.Web.UI.WebControls.DataList DT_EXAM;
    }
}
