/*
 * Shows the result report for one exam in the dtall grid and exports it to Excel. The exam ID
 * comes from the rptid query string, which is copied into Session, or from Session alone. An ID
 * containing "/" is looked up in the subject-upload tables by BINDSUBJECT. Any other ID goes to
 * BINDEXAM, which reads the exam's course code and hands off to one of several per-course binders.
 * Each binder keeps a header DataSet and a rows DataSet in ViewState, so that paging and
 * lnkexp_Click can rebuild the grid or the export file on later postbacks.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using VelviRa.AppCode;

namespace VelviRa.Admin
{
    public partial class Report : System.Web.UI.Page
    {
        DBFunctions objgen = new DBFunctions();
        FillControl objfillctrl = new FillControl();
        /// <summary>
        /// Every binder overwrites strsql, dt, dts, ds and dsn, so these fields hold whatever the
        /// last binder called in this request left.
        /// </summary>
        string strsql;
        DataTable dt = new DataTable();
        DataTable dts = new DataTable();
        /// <summary>
        /// ds holds the report rows and dsn the header row. Both are stored in ViewState so the
        /// export on a later postback can read them without querying again.
        /// </summary>
        DataSet ds = new DataSet();
        DataSet dsn = new DataSet();

        /// <summary>
        /// Doubles each single quote so the value fits inside a quoted SQL literal; null becomes an
        /// empty string.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                // Convert.ToString turns a missing session value into "", so both missing and
                // empty IDs are caught. Redirect with false does not end the response, so the
                // return is what stops the rest of Page_Load.
                if (Convert.ToString(Session["ADMIN_ID"]) == "")
                {
                    Response.Redirect("../Admin/AdminLogin.aspx", false);
                    return;
                }

                if (!String.IsNullOrEmpty(Request.QueryString["rptid"]))
                {
                    // The query-string ID replaces any earlier session value; paging and later
                    // requests read it back from Session.
                    Session["EXAM_ID"] = Request.QueryString["rptid"];
                    // Only the "/" decides which master table is checked and which binder runs.
                    if (Session["EXAM_ID"].ToString().Contains("/"))
                    {
                        if (objgen.execute_scalar("SELECT COUNT(EXAM_ID) FROM STUDENT_EXAM_SUB_MASTER WHERE EXAM_ID='" + SqlText(Session["EXAM_ID"].ToString()) + "'") == 0)
                        {
                            // The alert script sends the browser to the dashboard, but BINDSUBJECT
                            // still runs on the server; with no header row its Rows[0] read
                            // throws, and its own catch handles the exception.
                            ScriptManager.RegisterClientScriptBlock(this, GetType(), "alertMessage", "alert('Invalid Exam ID'); window.location.href='../Admin/Dashboard.aspx'", true);
                        }
                        BINDSUBJECT(Session["EXAM_ID"].ToString());
                    }
                    else
                    {
                        if (objgen.execute_scalar("SELECT COUNT(EXAM_ID) FROM STUDENT_EXAM_MASTER WHERE EXAM_ID='" + SqlText(Session["EXAM_ID"].ToString()) + "'") == 0)
                        {
                            ScriptManager.RegisterClientScriptBlock(this, GetType(), "alertMessage", "alert('Invalid Exam ID'); window.location.href='../Admin/Dashboard.aspx'", true);
                        }
                        else
                        {
                            BINDEXAM(Session["EXAM_ID"].ToString());
                        }
                    }
                    // The binders have already stored these, so this stores the same objects
                    // again; if a binder failed before assigning them, the empty DataSets created
                    // with the page are stored instead.
                    ViewState["ds"] = ds;
                    ViewState["dsname"] = dsn;
                }
                else
                {
                    // Without rptid the page relies on an exam ID left in Session by an earlier
                    // visit; if there is none, it redirects to the dashboard.
                    if (Convert.ToString(Session["EXAM_ID"]) == "")
                    {
                        Response.Redirect("../Admin/Dashboard.aspx", false);
                    }
                    else
                    {
                        if (Session["EXAM_ID"].ToString().Contains("/"))
                        {
                            BINDSUBJECT(Session["EXAM_ID"].ToString());
                        }
                        else
                        {
                            BINDEXAM(Session["EXAM_ID"].ToString());
                        }
                    }
                    ViewState["ds"] = ds;
                    ViewState["dsname"] = dsn;
                }
            }
        }

        /// <summary>
        /// Runs the header query twice, once as a table for the labels and once as a DataSet for
        /// the export name. Reading Rows[0] needs at least one match; with none, the exception goes
        /// to the catch and the alert.
        /// </summary>
        private void BINDSUBJECT(string v)
        {
            try
            {
                strsql = "SELECT STUDENT_EXAM_SUB_MASTER.EXAM_NAME, STUDENT_EXAM_COURSE.CNAME,STUDENT_EXAM_SUB_MASTER.EXAM_SEM "
                    + " ,STUDENT_EXAM_SUB_MASTER.EXAM_UP_BY + ' : ' + EMP_MASTER.EMP_NAME AS UP_BY, STUDENT_EXAM_SUB_MASTER.EXA_UP_DT "
                    + " FROM  STUDENT_EXAM_SUB_MASTER INNER JOIN STUDENT_EXAM_COURSE ON STUDENT_EXAM_COURSE.CID = STUDENT_EXAM_SUB_MASTER.EXAM_COURSE"
                    + " INNER JOIN EMP_MASTER ON EMP_MASTER.EMP_ID = STUDENT_EXAM_SUB_MASTER.EXAM_UP_BY"
                    + " WHERE EXAM_ID = '" + SqlText(v) + "'";
                dts = objgen.execute_dataset("STUDENT_EXAM_SUB_MASTER", strsql).Tables[0];
                dsn = objgen.execute_dataset("STUDENT_EXAM_SUB_MASTER", strsql);
                ViewState["dsname"] = dsn;

                lbexname.Text = dts.Rows[0]["EXAM_NAME"].ToString();
                lbexdetail.Text = "Course: " + dts.Rows[0]["CNAME"].ToString() + ", Semester: " + dts.Rows[0]["EXAM_SEM"].ToString() + ", Uploaded By: " + dts.Rows[0]["UP_BY"].ToString() + ", Dated On: " + dts.Rows[0]["EXA_UP_DT"].ToString();

                // Slno numbers students by REGNO ascending; all detail columns are shown.
                strsql = "SELECT ROW_NUMBER() OVER(ORDER BY REGNO ASC) as Slno, * from STUDENT_EXAM_SUB_DETAIL where EXAM_ID='" + SqlText(v) + "'";
                dt = objgen.execute_dataset("STUDENT_EXAM_SUB_DETAIL", strsql).Tables[0];
                ds = objgen.execute_dataset("STUDENT_EXAM_SUB_DETAIL", strsql);
                ViewState["ds"] = ds;
                dtall.DataSource = dt;
                dtall.DataBind();
                divall.Visible = true;
            }
            catch (Exception ex)
            {
                ScriptManager.RegisterClientScriptBlock(this, GetType(), "alertMessage", "alert('Unable to show the report due to " + HttpUtility.JavaScriptStringEncode(ex.Message) + "')", true);
            }
        }
        /// <summary>
        /// The header query uses the trimmed Session value while the course lookup below uses v.
        /// Callers pass the same session ID, so the two match. The inner joins need matching
        /// institute, course, batch and employee rows, or the Rows[0] read throws into the catch.
        /// </summary>
        private void BINDEXAM(string v)
        {
            try
            {
                strsql = "SELECT STUDENT_EXAM_MASTER.EXAM_NAME, STUDENT_EXAM_INS.INSTNAME, STUDENT_EXAM_COURSE.CNAME, STUDENT_EXAM_BATCH.BNAME "
                     + " ,STUDENT_EXAM_MASTER.EXAM_UP_BY + ' : ' + EMP_MASTER.EMP_NAME AS UP_BY, STUDENT_EXAM_MASTER.EXA_UP_DT,STUDENT_EXAM_MASTER.EXAM_YEAR "
                     + " FROM  STUDENT_EXAM_MASTER INNER JOIN STUDENT_EXAM_INS ON STUDENT_EXAM_INS.INSTID = STUDENT_EXAM_MASTER.EXAM_INS "
                     + " INNER JOIN STUDENT_EXAM_COURSE ON STUDENT_EXAM_COURSE.CID = STUDENT_EXAM_MASTER.EXAM_COURSE "
                     + " INNER JOIN STUDENT_EXAM_BATCH ON STUDENT_EXAM_BATCH.BID = STUDENT_EXAM_MASTER.EXAM_BATCH "
                     + " INNER JOIN EMP_MASTER ON EMP_MASTER.EMP_ID = STUDENT_EXAM_MASTER.EXAM_UP_BY "
                     + " WHERE EXAM_ID = '" + SqlText(Session["EXAM_ID"].ToString().Trim()) + "'";
                dts = objgen.execute_dataset("STUDENT_EXAM_MASTER", strsql).Tables[0];
                dsn = objgen.execute_dataset("STUDENT_EXAM_MASTER", strsql);
                ViewState["dsname"] = dsn;

                lbexname.Text = dts.Rows[0]["EXAM_NAME"].ToString();
                lbexdetail.Text = "Institute: " + dts.Rows[0]["INSTNAME"].ToString() + ", Course: " + dts.Rows[0]["CNAME"].ToString() + ", Batch: " + dts.Rows[0]["BNAME"].ToString() + ", Examination Year: " + dts.Rows[0]["EXAM_YEAR"].ToString() + ", Uploaded By: " + dts.Rows[0]["UP_BY"].ToString() + ", Dated On: " + dts.Rows[0]["EXA_UP_DT"].ToString();

                // The course code chooses the binder, because each course stores its results in
                // its own table with its own columns.
                string course = objgen.execute_dataset("STUDENT_EXAM_MASTER", "SELECT EXAM_COURSE FROM STUDENT_EXAM_MASTER WHERE EXAM_ID='" + SqlText(v) + "'").Tables[0].Rows[0]["EXAM_COURSE"].ToString();

                if (course != null)
                {
                    // A code not listed here binds nothing, so dtall stays unbound and ds keeps
                    // its empty value.
                    switch (course)
                    {
                        case "C01":
                            BINDEXAM_MBBS();
                            break;
                        case "C02":
                            BINDEXAM_MDMS();
                            break;
                        case "C05":
                            BINDEXAM_BSC();
                            break;
                        case "C06":
                            BINDEXAM_MSC();
                            break;
                        case "C07":
                            BINDEXAM_BPT();
                            break;
                        case "C08":
                            BINDEXAM_MPT();
                            break;
                        // These seven codes share one table and binder; they are the same seven
                        // course IDs the upload page offers.
                        case "C03":
                            HUM_BIO();
                            break;
                        case "C04":
                            HUM_BIO();
                            break;
                        case "C09":
                            HUM_BIO();
                            break;
                        case "C10":
                            HUM_BIO();
                            break;
                        case "C11":
                            HUM_BIO();
                            break;
                        case "C14":
                            HUM_BIO();
                            break;
                        case "C15":
                            HUM_BIO();
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                ScriptManager.RegisterClientScriptBlock(this, GetType(), "alertMessage", "alert('Unable to show the report due to " + HttpUtility.JavaScriptStringEncode(ex.Message) + "')", true);
            }
        }
        /// <summary>
        /// Selects every column of the shared table with Slno ordered by S_REGNO, and replaces ds
        /// in ViewState for export.
        /// </summary>
        private void HUM_BIO()
        {
            try
            {
                strsql = "SELECT ROW_NUMBER() OVER(ORDER BY S_REGNO ASC) as Slno, * from STUDENT_EXAM_HUMBIO_TB where EXAM_ID='" + SqlText(Session["EXAM_ID"].ToString().Trim()) + "'";
                dt = objgen.execute_dataset("STUDENT_EXAM_HUMBIO", strsql).Tables[0];
                ds = objgen.execute_dataset("STUDENT_EXAM_HUMBIO", strsql);
                ViewState["ds"] = ds;
                dtall.DataSource = dt;
                dtall.DataBind();
                divall.Visible = true;

            }
            catch (Exception ex)
            {
                ScriptManager.RegisterClientScriptBlock(this, GetType(), "alertMessage", "alert('Unable to show the report due to " + HttpUtility.JavaScriptStringEncode(ex.Message) + "')", true);
            }
        }
        /// <summary>
        /// Uses an explicit column list in four repeating groups, suffixed 1 to 4, so the grid and
        /// the export show the columns in this order.
        /// </summary>
        private void BINDEXAM_MBBS()
        {
            try
            {
                strsql = "SELECT ROW_NUMBER() OVER(ORDER BY S_REGNO ASC) as Slno,S_NAME, S_REGNO, GTTL, Remarks,S1, " +
                    " TH1, VIVA1, THIN1, THTTL1, PR1, PRIN1, PRTTL1, S2, TH2, VIVA2, THIN2, THTTL2, PR2, PRIN2, PRTTL2, S3, TH3, "
                    + " VIVA3, THIN3, THTTL3, PR3, PRIN3, PRTTL3, S4, TH4, VIVA4, THIN4, THTTL4, PR4, PRIN4, PRTTL4 from STUDENT_EXAM_MBBS_TB where EXAM_ID='" + SqlText(Session["EXAM_ID"].ToString().Trim()) + "'";
                dt = objgen.execute_dataset("STUDENT_EXAM_MBBS", strsql).Tables[0];
                ds = objgen.execute_dataset("STUDENT_EXAM_MBBS", strsql);
                ViewState["ds"] = ds;
                dtall.DataSource = dt;
                dtall.DataBind();
                divall.Visible = true;
            }
            catch (Exception ex)
            {
                ScriptManager.RegisterClientScriptBlock(this, GetType(), "alertMessage", "alert('Unable to show the report due to " + HttpUtility.JavaScriptStringEncode(ex.Message) + "')", true);
            }
        }
        /// <summary>
        /// Uses an explicit column list ordered by S_REGNO, ending with the total columns and
        /// REMARKS.
        /// </summary>
        private void BINDEXAM_MDMS()
        {
            try
            {
                strsql = "SELECT ROW_NUMBER() OVER(ORDER BY S_REGNO ASC) as Slno, EXAM_ID, S_NAME, S_REGNO, S_SPECIAL, PAPER1, PAPER2, PAPER3, PAPER4,"
                    + "TOTAL, PCV, GRANDTOTAL, REMARKS  from STUDENT_EXAM_MDMS_TB where EXAM_ID='" + SqlText(Session["EXAM_ID"].ToString().Trim()) + "'";
                dt = objgen.execute_dataset("STUDENT_EXAM_MDMS", strsql).Tables[0];
                ds = objgen.execute_dataset("STUDENT_EXAM_MDMS", strsql);
                ViewState["ds"] = ds;
                dtall.DataSource = dt;
                dtall.DataBind();
                divall.Visible = true;

            }
            catch (Exception ex)
            {
                ScriptManager.RegisterClientScriptBlock(this, GetType(), "alertMessage", "alert('Unable to show the report due to " + HttpUtility.JavaScriptStringEncode(ex.Message) + "')", true);
            }
        }
        /// <summary>
        /// Numbers rows by ID into a column named Sln rather than Slno; the MSC, BPT and MPT
        /// binders below follow the same pattern, each on its own table.
        /// </summary>
        private void BINDEXAM_BSC()
        {
            try
            {
                strsql = " SELECT ROW_NUMBER() OVER(ORDER BY ID ASC) as Sln,* FROM STUDENT_EXAM_BSC_TB "
                    + " where EXAM_ID='" + SqlText(Session["EXAM_ID"].ToString().Trim()) + "'";
                dt = objgen.execute_dataset("STUDENT_EXAM_BSC", strsql).Tables[0];
                ds = objgen.execute_dataset("STUDENT_EXAM_BSC", strsql);
                ViewState["ds"] = ds;
                dtall.DataSource = dt;
                dtall.DataBind();
                divall.Visible = true;
            }
            catch (Exception ex)
            {
                ScriptManager.RegisterClientScriptBlock(this, GetType(), "alertMessage", "alert('Unable to show the report due to " + HttpUtility.JavaScriptStringEncode(ex.Message) + "')", true);
            }
        }
        /// <summary>
        /// Same pattern as BINDEXAM_BSC, reading the MSC results table.
        /// </summary>
        private void BINDEXAM_MSC()
        {
            try
            {
                strsql = " SELECT ROW_NUMBER() OVER(ORDER BY ID ASC) as Sln,* FROM STUDENT_EXAM_MSC_TB "
                    + " where EXAM_ID='" + SqlText(Session["EXAM_ID"].ToString().Trim()) + "'";
                dt = objgen.execute_dataset("STUDENT_EXAM_MSC", strsql).Tables[0];
                ds = objgen.execute_dataset("STUDENT_EXAM_MSC", strsql);
                ViewState["ds"] = ds;
                dtall.DataSource = dt;
                dtall.DataBind();
                divall.Visible = true;
            }
            catch (Exception ex)
            {
                ScriptManager.RegisterClientScriptBlock(this, GetType(), "alertMessage", "alert('Unable to show the report due to " + HttpUtility.JavaScriptStringEncode(ex.Message) + "')", true);
            }
        }
        /// <summary>
        /// Same pattern as BINDEXAM_BSC, reading the BPT results table.
        /// </summary>
        private void BINDEXAM_BPT()
        {
            try
            {
                strsql = " SELECT ROW_NUMBER() OVER(ORDER BY ID ASC) as Sln,* FROM STUDENT_EXAM_BPT_TB "
                    + " where EXAM_ID='" + SqlText(Session["EXAM_ID"].ToString().Trim()) + "'";
                dt = objgen.execute_dataset("STUDENT_EXAM_BPT", strsql).Tables[0];
                ds = objgen.execute_dataset("STUDENT_EXAM_BPT", strsql);
                ViewState["ds"] = ds;
                dtall.DataSource = dt;
                dtall.DataBind();
                divall.Visible = true;
            }
            catch (Exception ex)
            {
                ScriptManager.RegisterClientScriptBlock(this, GetType(), "alertMessage", "alert('Unable to show the report due to " + HttpUtility.JavaScriptStringEncode(ex.Message) + "')", true);
            }
        }

        /// <summary>
        /// Same pattern as BINDEXAM_BSC, reading the MPT results table.
        /// </summary>
        private void BINDEXAM_MPT()
        {
            try
            {
                strsql = " SELECT ROW_NUMBER() OVER(ORDER BY ID ASC) as Sln,* FROM STUDENT_EXAM_MPT_TB "
                    + " where EXAM_ID='" + SqlText(Session["EXAM_ID"].ToString().Trim()) + "'";
                dt = objgen.execute_dataset("STUDENT_EXAM_MPT", strsql).Tables[0];
                ds = objgen.execute_dataset("STUDENT_EXAM_MPT", strsql);
                ViewState["ds"] = ds;
                dtall.DataSource = dt;
                dtall.DataBind();
                divall.Visible = true;
            }
            catch (Exception ex)
            {
                ScriptManager.RegisterClientScriptBlock(this, GetType(), "alertMessage", "alert('Unable to show the report due to " + HttpUtility.JavaScriptStringEncode(ex.Message) + "')", true);
            }
        }

        protected void dtall_PageIndexChanging(Object sender, GridViewPageEventArgs e)
        {
            // The new page index has to be set before rebinding. The grid data is not kept between
            // requests, so the same query runs again on each page change.
            dtall.PageIndex = e.NewPageIndex;
            // Repeats the "/" routing used in Page_Load, reading the exam ID that Page_Load left
            // in Session.
            if (Session["EXAM_ID"].ToString().Contains("/"))
            {
                BINDSUBJECT(Session["EXAM_ID"].ToString());
            }
            else
            {
                BINDEXAM(Session["EXAM_ID"].ToString());
            }
        }
        protected void lnkexp_Click(object sender, EventArgs e)
        {
            // These DataSets were stored by the first load or the last paging call, so the export
            // matches what the grid last showed.
            DataSet excelDataSet = (DataSet)ViewState["ds"];
            DataSet excelname = (DataSet)ViewState["dsname"];
            // Builds the file name from the header row. For example, EXAM_NAME "Part 1/A" becomes
            // "Part_1_A" and CNAME "X/Y" becomes "X_Y", giving "Part_1_A_X_Y". For exams from the
            // main table, EXAM_YEAR is appended with no separator; subject-upload headers have no
            // EXAM_YEAR column, so nothing is appended. Spaces in CNAME are kept.
            string fname = excelname.Tables[0].Rows[0]["EXAM_NAME"].ToString().Replace("/", "_").Replace(";", "_").Replace(":", "_").Replace(" ", "_") + "_" + excelname.Tables[0].Rows[0]["CNAME"].ToString().Replace("/", "_") + (excelname.Tables[0].Columns.Contains("EXAM_YEAR") ? excelname.Tables[0].Rows[0]["EXAM_YEAR"].ToString() : "");
            // With no report rows the click does nothing and no file is sent.
            if (excelDataSet.Tables[0].Rows.Count > 0)
            {
                GridViewExportUtil.ExportFromDs(fname + ".xls", excelDataSet);
            }
        }
    }
}
