/*
 * Lets an administrator upload an .xlsx sheet of semester results for a course and semester, store
 * it as one master row plus one detail row per result line, and list or delete such uploads. On
 * submit, the inputs are checked and the exam name, course and semester must not already exist.
 * The file is then saved under a random prefix, every entry in the workbook's schema table is read
 * through the ACE OLE DB provider and merged into one table, and the rows are inserted under a new
 * exam ID. Once that ID has been issued, any exception removes the master and detail rows already
 * written for it. BINDREPORT rebuilds the exam grid on first load, on the show button and after a
 * deletion, using the shared strsql and dtreport fields.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.IO;
using System.Configuration;

namespace VelviRa.Admin
{
    public partial class PubSemResult : System.Web.UI.Page
    {
        /// <summary>
        /// objgen runs the SQL text built here and issues exam IDs, and objfillctrl fills a
        /// dropdown from a query with a text column and a value column.
        /// </summary>
        DBFunctions objgen = new DBFunctions();
        FillControl objfillctrl = new FillControl();
        private string path;
        string connString;
        string ext;
        string strsql;
        /// <summary>
        /// ds and dt are reused across worksheets during one upload, and after the first sheet is
        /// read dt points at ds's first table.
        /// </summary>
        DataSet ds = new DataSet();
        DataTable dt = new DataTable();
        DataTable dtreport = new DataTable();
        int affectedRows;
        /// <summary>
        /// These values are gathered for the master insert. eid stays null until an ID has been
        /// issued, and the catch block uses that to decide whether any rows need to be removed.
        /// </summary>
        string eid, ename, ecourse, esem, fname, furl, upby;
        /// <summary>
        /// msg and errcnt collect validation failures; a page object serves a single request, so
        /// both start empty on each submit.
        /// </summary>
        String msg = "";
        int errcnt = 0;
        Random ran = new Random();
        protected void Page_Load(object sender, EventArgs e)
        {
            // Binding only on the first request keeps the dropdowns from being refilled, and their
            // selections reset, before postback handlers read them.
            if (!IsPostBack)
            {
                BINDEXAM();
                BINDREPORT();
            }

        }
        /// <summary>
        /// Doubles each single quote so a value can sit inside a quoted SQL literal, e.g. B'Sc
        /// becomes B''Sc; null is returned unchanged.
        /// </summary>
        private static string SqlEscape(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }
        private void BINDEXAM()
        {
            // The upload course list and the report filter list are drawn from the same seven
            // course IDs.
            objfillctrl.FillDropdownList(ddlCourse, "SELECT CID,CNAME FROM STUDENT_EXAM_COURSE WHERE CID IN('C03','C04','C09','C10','C11','C14','C15')", "CNAME", "CID");
            objfillctrl.FillDropdownList(ddlcrs, "SELECT CID,CNAME FROM STUDENT_EXAM_COURSE WHERE CID IN('C03','C04','C09','C10','C11','C14','C15')", "CNAME", "CID");
        }
        protected void btnsub_ServerClick(object sender, EventArgs e)
        {
            OleDbConnection connection = null;
            try
            {
                // Index 0 of each dropdown is treated as no selection. All three checks run, so
                // one submit can report several messages together.
                if (ddlCourse.SelectedIndex == 0)
                {
                    errcnt++;
                    msg += " Please Select Course. ";
                }
                if (ddlsynum.SelectedIndex == 0)
                {
                    errcnt++;
                    msg += " Please Select Semester. ";
                }
                if (txtename.Text.Trim() == "")
                {
                    errcnt++;
                    msg += " Please Mention Exam Name. ";
                }
                if (errcnt != 0)
                {
                    lberr.Text = msg;
                }
                else
                {

                    // The duplicate check uses the trimmed name, the same value that is later
                    // stored as EXAM_NAME.
                    strsql = "SELECT COUNT(*) FROM STUDENT_EXAM_SUB_MASTER WHERE EXAM_NAME='" + SqlEscape(txtename.Text.Trim()) + "' AND EXAM_COURSE='" + SqlEscape(ddlCourse.SelectedValue) + "' AND EXAM_SEM='" + SqlEscape(ddlsynum.SelectedValue) + "'";
                    if (objgen.execute_scalar(strsql) == 0)
                    {
                        string prefix = ran.Next(0, 999).ToString();
                        // A random number from 0 to 998 is prefixed to the uploaded name, e.g. 417
                        // and marks.xlsx give 417marks.xlsx; a prefix whose file is already stored is
                        // drawn again, so no earlier exam's file is replaced.
                        while (File.Exists(Server.MapPath("../UpFiles/SubjectWiseFiles/") + prefix + Path.GetFileName(flp1.PostedFile.FileName)))
                        {
                            prefix = ran.Next(0, 999).ToString();
                        }
                        fname = prefix + Path.GetFileName(flp1.PostedFile.FileName);
                        path = Server.MapPath("../UpFiles/SubjectWiseFiles/") + prefix + Path.GetFileName(flp1.PostedFile.FileName);
                        // The extension is lowered before the check, so MARKS.XLSX is accepted as
                        // well.
                        ext = Path.GetExtension(flp1.PostedFile.FileName).ToLower();
                        if (ext != ".xlsx")
                        {
                            lberr.Text = "Select Excel File Format. Other Format not supported.";
                        }
                        else
                        {
                            // The file is stored before it is read, since the OLE DB connection
                            // opens it from disk by path.
                            flp1.SaveAs(path);
                            furl = path;
                            if (ext == ".xls")
                            {
                                connString = "Microsoft.ACE.OLEDB.4.0;Data Source=" + path + ";Extended Properties=\"Excel 8.0;HDR=Yes;IMEX=1\"";
                            }
                            else
                            {
                                // HDR=NO makes the provider name the columns F1, F2 and so on and
                                // return the header line as data; IMEX=1 reads mixed columns as
                                // text.
                                connString = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + path + ";Extended Properties=\"Excel 12.0 Xml;HDR=NO;IMEX=1;\"";
                            }
                            connection = new OleDbConnection(connString);
                            connection.Open();
                            // The schema table lists the workbook's sheets and named ranges, and
                            // the loop below reads every entry it returns.
                            DataTable worksheets = connection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, null);
                            connection.Close();
                            DataTable dt1 = new DataTable();
                            foreach (DataRow dataRow in worksheets.Rows)
                            {
                                // After the first sheet, dt is the mapped RESULT_TB table inside
                                // ds, so clearing it stops Fill from appending the new sheet to
                                // the previous sheet's rows.
                                dt.Clear();
                                string sheetQuery = "select * from [" + dataRow["TABLE_NAME"].ToString() + "]";
                                OleDbDataAdapter m_oleAdpt = new OleDbDataAdapter(sheetQuery, connection);
                                connection.Open();
                                m_oleAdpt.TableMappings.Add("Table", "RESULT_TB");
                                m_oleAdpt.Fill(ds);
                                dt = ds.Tables[0];
                                // The first row of each sheet is its header line and is dropped. A
                                // sheet with no rows throws here, before any ID is issued.
                                dt.Rows.Remove(dt.Rows[0]);

                                //merge to single table
                                dt1.Merge(dt);
                                connection.Close();
                                m_oleAdpt.Dispose();
                            }
                            // When the sheets hold only header rows, nothing is stored and an
                            // alert is shown.
                            if (dt1.Rows.Count > 0)
                            {
                                ename = txtename.Text.Trim();
                                ecourse = ddlCourse.SelectedValue;
                                esem = ddlsynum.SelectedValue;
                                // A missing ADMIN_ID session value throws here while eid is still
                                // null, so the catch has nothing to delete.
                                upby = Session["ADMIN_ID"].ToString();
                                eid = objgen.GetYearlyNextID("EXAM_ID", "STUDENT_EXAM_SUB_MASTER");
                                strsql = "INSERT INTO STUDENT_EXAM_SUB_MASTER(EXAM_ID, EXAM_NAME,  EXAM_COURSE, EXAM_SEM, EXAM_FILE_NAME,EXAM_UPLOADED_FILE_PATH,EXAM_UP_BY, EXA_UP_DT) VALUES('" + SqlEscape(eid) + "','" + SqlEscape(ename) + "','" + SqlEscape(ecourse) + "','" + SqlEscape(esem) + "','" + SqlEscape(fname) + "','" + SqlEscape(furl) + "','" + SqlEscape(upby) + "',GETDATE())";
                                affectedRows = objgen.execute_non_query(strsql);
                                // Detail rows are written only when the master insert reports a
                                // changed row.
                                if (affectedRows != 0)
                                {
                                    // Every merged row gets the same exam ID, which the detail
                                    // insert reads back from this column.
                                    dt1.Columns.Add("EXAM_ID", typeof(string));
                                    foreach (DataRow row in dt1.Rows)
                                    {
                                        row["EXAM_ID"] = eid;
                                    }
                                    for (int i = 0; i < dt1.Rows.Count; i++)
                                    {

                                        // Rows whose first column is empty, such as blank lines
                                        // between blocks, are skipped.
                                        if (dt1.Rows[i]["F1"].ToString() != "")
                                        {

                                            // Columns are read by position: 0 registration number,
                                            // 1 subject, 2 UM, 3 INTA, 4 total, 5 grade, 6 credit,
                                            // 7 remark. A sheet with fewer than eight columns
                                            // throws partway through; the catch then removes the
                                            // master row and the detail rows already stored.
                                            strsql = "INSERT INTO STUDENT_EXAM_SUB_DETAIL(EXAM_ID, REGNO, SUBJECT, UM, INTA, TOTAL, GRADE,CREDIT, REMARK)VALUES('" + SqlEscape(dt1.Rows[i]["EXAM_ID"].ToString()) + "','" + SqlEscape(dt1.Rows[i][0].ToString().Trim()) + "','" + SqlEscape(dt1.Rows[i][1].ToString().Trim()) + "','" + SqlEscape(dt1.Rows[i][2].ToString().Trim()) + "','" + SqlEscape(dt1.Rows[i][3].ToString().Trim()) + "','" + SqlEscape(dt1.Rows[i][4].ToString().Trim()) + "','" + SqlEscape(dt1.Rows[i][5].ToString().Trim()) + "','" + SqlEscape(dt1.Rows[i][6].ToString().Trim()) + "','" + SqlEscape(dt1.Rows[i][7].ToString().Trim()) + "')";
                                            objgen.execute_non_query(strsql);
                                       }
                                    }
                                }
                                Session["EXAM_ID"] = eid;
                                // Passing false keeps Redirect from aborting the thread. An abort
                                // inside this try would reach the catch below and delete the exam
                                // just stored.
                                Response.Redirect("../Admin/Report.aspx", false);
                            }
                            else
                            {
                                ScriptManager.RegisterClientScriptBlock(this, this.GetType(), "alertMessage", "alert('Unable to insert data.')", true);
                            }
                        }

                    }
                    else
                    {
                        ScriptManager.RegisterClientScriptBlock(this, this.GetType(), "alertMessage", "alert('Exam Already exists.')", true);
                    }
                }

            }
            catch (Exception ex)
            {
                // A sheet that could not be read is released with its connection.
                if (connection != null)
                {
                    connection.Dispose();
                }
                // An exam whose results were stored only in part is removed again, so it is not
                // recorded as existing.
                if (eid != null)
                {
                    // Detail rows are removed first, then the master row for the same ID.
                    using (SqlConnection con = new SqlConnection(ConfigurationManager.ConnectionStrings["conStr"].ConnectionString))
                    {
                        con.Open();
                        SqlCommand cmd = new SqlCommand("DELETE FROM STUDENT_EXAM_SUB_DETAIL WHERE EXAM_ID=@EXAM_ID", con);
                        cmd.Parameters.AddWithValue("@EXAM_ID", eid);
                        cmd.ExecuteNonQuery();
                        cmd.CommandText = "DELETE FROM STUDENT_EXAM_SUB_MASTER WHERE EXAM_ID=@EXAM_ID";
                        cmd.ExecuteNonQuery();
                    }
                }
                // JavaScriptStringEncode escapes quotes and line breaks in the exception text so
                // they cannot end the alert's string early.
                ScriptManager.RegisterClientScriptBlock(this, this.GetType(), "alertMessage", "alert('Invalid Template.+" + HttpUtility.JavaScriptStringEncode(ex.Message) + "')", true);
            }

        }
        /// <summary>
        /// Fills the exam grid. With no course chosen, every upload is listed; otherwise the list
        /// is limited to that course and, when one is picked, to a single exam. rcount numbers the
        /// rows 1, 2, 3 in EXAM_ID order for display, and errors are shown as an alert instead of
        /// being thrown.
        /// </summary>
        private void BINDREPORT()
        {
            try
            {
                if (ddlcrs.SelectedIndex == 0)
                {
                    strsql = "SELECT ROW_NUMBER() OVER(ORDER BY STUDENT_EXAM_SUB_MASTER.EXAM_ID ASC) as rcount,STUDENT_EXAM_SUB_MASTER.EXAM_ID,STUDENT_EXAM_SUB_MASTER.EXAM_NAME, STUDENT_EXAM_COURSE.CNAME,STUDENT_EXAM_SUB_MASTER.EXAM_SEM  ,STUDENT_EXAM_SUB_MASTER.EXAM_UP_BY + ' : ' + EMP_MASTER.EMP_NAME AS UP_BY, STUDENT_EXAM_SUB_MASTER.EXA_UP_DT,STUDENT_EXAM_SUB_MASTER.EXAM_FILE_NAME  FROM  STUDENT_EXAM_SUB_MASTER INNER JOIN STUDENT_EXAM_COURSE ON STUDENT_EXAM_COURSE.CID = STUDENT_EXAM_SUB_MASTER.EXAM_COURSE INNER JOIN EMP_MASTER ON EMP_MASTER.EMP_ID = STUDENT_EXAM_SUB_MASTER.EXAM_UP_BY order by EXAM_ID";
                }
                else
                {
                    strsql = "SELECT ROW_NUMBER() OVER(ORDER BY STUDENT_EXAM_SUB_MASTER.EXAM_ID ASC) as rcount,STUDENT_EXAM_SUB_MASTER.EXAM_ID,STUDENT_EXAM_SUB_MASTER.EXAM_NAME, STUDENT_EXAM_COURSE.CNAME,STUDENT_EXAM_SUB_MASTER.EXAM_SEM  ,STUDENT_EXAM_SUB_MASTER.EXAM_UP_BY + ' : ' + EMP_MASTER.EMP_NAME AS UP_BY, STUDENT_EXAM_SUB_MASTER.EXA_UP_DT,STUDENT_EXAM_SUB_MASTER.EXAM_FILE_NAME  FROM  STUDENT_EXAM_SUB_MASTER INNER JOIN STUDENT_EXAM_COURSE ON STUDENT_EXAM_COURSE.CID = STUDENT_EXAM_SUB_MASTER.EXAM_COURSE INNER JOIN EMP_MASTER ON EMP_MASTER.EMP_ID = STUDENT_EXAM_SUB_MASTER.EXAM_UP_BY WHERE EXAM_COURSE='" + SqlEscape(ddlcrs.SelectedValue) + "'";
                    if (ddlexams.SelectedIndex > 0)
                    {
                        strsql += " AND EXAM_ID='" + SqlEscape(ddlexams.SelectedValue) + "'";
                    }
                    strsql += " order by EXAM_ID";

                }
                dtreport = objgen.execute_dataset("STUDENT_EXAM_SUB_MASTER", strsql).Tables[0];
                DT_EXAM.DataSource = dtreport;
                DT_EXAM.DataBind();
            }
            catch (Exception ex)
            {
                ScriptManager.RegisterClientScriptBlock(this, this.GetType(), "alertMessage", "alert('Unable to list the exams due to " + HttpUtility.JavaScriptStringEncode(ex.Message) + "')", true);
            }
        }
        protected void DT_EXAM_DeleteCommand(object source, System.Web.UI.WebControls.DataListCommandEventArgs e)
        {
            try
            {
                // The exam ID and the stored file name come from labels inside the clicked grid
                // item.
                string eid = ((Label)e.Item.FindControl("idexam")).Text;
                string fname = ((Label)e.Item.FindControl("idfile")).Text;
                string fileName = Server.MapPath("../UpFiles/SubjectWiseFiles/" + fname);
                // The file is removed before the database rows. File.Delete does not throw for a
                // file that is already missing, so the rows are still deleted in that case.
                File.Delete(fileName);
                affectedRows = objgen.execute_non_query("DELETE FROM STUDENT_EXAM_SUB_MASTER WHERE EXAM_ID='" + SqlEscape(eid) + "'");
                if (affectedRows != 0)
                {
                    // Detail rows are deleted only when a master row matched the ID, and the grid
                    // is then rebound without the removed exam.
                    affectedRows = objgen.execute_non_query("DELETE FROM STUDENT_EXAM_SUB_DETAIL WHERE EXAM_ID='" + SqlEscape(eid) + "'");
                    BINDREPORT();
                    DT_EXAM.EditItemIndex = e.Item.ItemIndex;
                }
            }
            catch (Exception)
            {
                ScriptManager.RegisterClientScriptBlock(this, this.GetType(), "alertMessage", "alert('Unable to delete Exam.')", true);
            }
        }

        protected void ddlcourse_SelectedIndexChanged(object sender, EventArgs e)
        {
            // With no course chosen, the exam list keeps its previous items.
            if (ddlcrs.SelectedIndex > 0)
            {
                objfillctrl.FillDropdownList(ddlexams, "SELECT EXAM_NAME,EXAM_ID FROM STUDENT_EXAM_SUB_MASTER where EXAM_COURSE='" + SqlEscape(ddlcrs.SelectedValue) + "' order by EXAM_ID", "EXAM_NAME", "EXAM_ID");

            }
        }

        /// <summary>
        /// Rebuilds the grid from the current course and exam filters.
        /// </summary>
        protected void btnshow_ServerClick(object sender, EventArgs e)
        {
            BINDREPORT();
        }
    }
}
