/*
 * Lets an admin create exam entries, upload HTML files for one exam, course and semester, and list
 * what has been uploaded. btncreate_ServerClick adds a master row and refills the exam dropdown.
 * btnsub_ServerClick first checks that no detail row exists for the exam, course and semester, and
 * rejects the whole batch if any file is not .htm or .html. It then inserts the detail row, reads
 * back its SUBID, saves the files under an UpFiles folder and records one file row per file.
 * BINDREPORT lists the detail rows in DT_EXAM, and DT_EXAM_ItemDataBound runs one query per listed
 * row to turn its files into links.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using System.Web;
using System.IO;

namespace VelviRa.Admin
{
    public partial class PublishSubject : System.Web.UI.Page
    {
        /// <summary>
        /// path is set in btnsub_ServerClick and used both to save the files and as the stored
        /// SUBPATH; strsql is reused by every method, so its value only means something inside the
        /// method that just set it.
        /// </summary>
        string path, strsql;

        DBFunctions objgen = new DBFunctions();
        FillControl objfillctrl = new FillControl();
        /// <summary>
        /// Filled by BINDREPORT; DT_EXAM_ItemDataBound declares its own local dt that hides this
        /// field.
        /// </summary>
        DataTable dt = new DataTable();

        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' SQL literal, e.g. O'Neil
        /// becomes O''Neil; null becomes an empty string.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Only the first request fills the dropdowns and the list; on postbacks view state
            // keeps them, and refilling would reset the user's selections.
            if (!IsPostBack)
            {
                BINDEXAM();
                BINDREPORT();
            }
        }

        protected void DT_EXAM_ItemDataBound(object sender, DataListItemEventArgs e)
        {
            // Headers, footers and separators carry no DataItem, so only data rows run the file
            // query.
            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
                DataRowView rowView = e.Item.DataItem as DataRowView;
                string examId = rowView["EXAM_ID"].ToString();
                string subId = rowView["SUBID"].ToString();
                // Filters on both EXAM_ID and SUBID, so only the files of this one detail row come
                // back.
                strsql = "SELECT STUDENT_EXAM_SUB_FILE.SUBCODE,STUDENT_EXAM_SUB_FILE.SUBPATH FROM STUDENT_EXAM_SUB_DETAIL INNER JOIN STUDENT_EXAM_SUB_FILE ON STUDENT_EXAM_SUB_DETAIL.SUBID=STUDENT_EXAM_SUB_FILE.SUBID WHERE STUDENT_EXAM_SUB_DETAIL.EXAM_ID='" + SqlText(examId) + "' AND STUDENT_EXAM_SUB_FILE.SUBID='" + SqlText(subId) + "'";
                DataTable dt = objgen.execute_dataset("STUDENT_EXAM_SUB_FILE", strsql).Tables[0];
                Literal lt = e.Item.FindControl("lit1") as Literal;
                string links = "";
                for (int k = 0; k < dt.Rows.Count; k++)
                {
                    // Each file becomes an anchor that opens its stored relative path in a new
                    // tab, labelled with the file name without extension, followed by a comma.
                    links = links + "<a href='" + dt.Rows[k]["SUBPATH"].ToString() + "' target='_blank'>" + dt.Rows[k]["SUBCODE"].ToString() + "</a>,";
                }
                // Drops the trailing comma, e.g. "a,b," becomes "a,b"; with no files the literal
                // is left empty.
                lt.Text = links.Length > 0 ? links.Substring(0, links.Length - 1) : "";
            }
        }
        private void BINDEXAM()
        {
            // Newest exam first by upload date, so an exam just created by btncreate_ServerClick
            // is at the top.
            objfillctrl.FillDropdownList(ddlExam, "SELECT EXAM_NAME, EXAM_ID FROM STUDENT_EXAM_SUB_MASTER order by EXA_UP_DT DESC", "EXAM_NAME", "EXAM_ID");
            // Course choices are limited to seven fixed course IDs.
            objfillctrl.FillDropdownList(ddlCourse, "SELECT CID,CNAME FROM STUDENT_EXAM_COURSE WHERE CID IN('C03','C04','C09','C10','C11','C14','C15')", "CNAME", "CID");
        }

        protected void btnsub_ServerClick(object sender, EventArgs e)
        {
            try
            {
                string targetPath = "";
                int invalidFiles = 0;
                // Each exam, course and semester combination may have only one detail row; a
                // non-zero count leads to the "Already Exists" alert and nothing is saved.
                strsql = "SELECT COUNT(*) FROM STUDENT_EXAM_SUB_DETAIL WHERE EXAM_ID='" + SqlText(ddlExam.SelectedValue) + "' AND COURSE_NAME='" + SqlText(ddlCourse.SelectedValue) + "' AND SEM='" + SqlText(ddlsynum.SelectedValue) + "'";
                if (objgen.execute_scalar(strsql) == 0)
                {
                    HttpFileCollection files = Request.Files;

                    if (files.Count != 0)
                    {
                        // This first pass only validates, so one bad file means no file in the
                        // batch is saved. The comparison is case-sensitive, so "page.HTML" counts
                        // as invalid.
                        for (int k = 0; k < files.Count; k++)
                        {
                            HttpPostedFile postedfile = files[k];
                            string extension = Path.GetExtension(postedfile.FileName);
                            if (extension == ".htm" || extension == ".html")
                            {
                                continue;
                            }
                            else
                            {
                                invalidFiles = invalidFiles + 1;
                            }
                        }
                        if (invalidFiles != 0)
                        {
                            ScriptManager.RegisterClientScriptBlock(this, GetType(), "alertMessage", "alert('You have selected invalid file format. Unable to upload it.')", true);
                        }
                        else
                        {
                            //Insert begin here
                            strsql = "INSERT INTO STUDENT_EXAM_SUB_DETAIL(EXAM_ID, COURSE_NAME, SEM) VALUES('" + SqlText(ddlExam.SelectedValue) + "','" + SqlText(ddlCourse.SelectedValue) + "','" + SqlText(ddlsynum.SelectedValue) + "')";
                            // The detail row has to exist before its SUBID can be read back by the
                            // next query.
                            objgen.execute_non_query(strsql);

                            strsql = " SELECT SUBID FROM STUDENT_EXAM_SUB_DETAIL WHERE EXAM_ID = '" + SqlText(ddlExam.SelectedValue) + "' AND COURSE_NAME = '" + SqlText(ddlCourse.SelectedValue) + "' AND SEM = '" + SqlText(ddlsynum.SelectedValue) + "'";
                            // Looks the SUBID up by the same three values; the count check above
                            // is what makes this row the one just inserted.
                            int subid = objgen.execute_scalar(strsql);

                            // The folder name is the exam's display text with / and ; replaced by
                            // _, then the semester value, e.g. exam "A/B" with semester "3" gives
                            // "../UpFiles/A_B_3".
                            path = "../UpFiles/" + ddlExam.SelectedItem.Text.Replace('/', '_').Replace(';', '_') + "_" + ddlsynum.SelectedValue;
                            targetPath = Server.MapPath(path);
                            // The folder is created only on first use; later uploads for the same
                            // exam and semester text reuse it.
                            if (!Directory.Exists(targetPath))
                            {
                                Directory.CreateDirectory(targetPath);
                            }

                            for (int k = 0; k < files.Count; k++)
                            {
                                HttpPostedFile postedfile1 = files[k];
                                string filename = Path.GetFileNameWithoutExtension(postedfile1.FileName);
                                // GetFileName keeps only the bare name, dropping any client
                                // directory part, so the file lands directly in the upload folder.
                                string fileName1 = Path.GetFileName(postedfile1.FileName);
                                string fl = Server.MapPath(path + "/") + fileName1;
                                postedfile1.SaveAs(fl);
                                // SUBPATH keeps the relative path that DT_EXAM_ItemDataBound uses
                                // as the link target, and SUBCODE keeps the name without extension
                                // as the link text.
                                strsql = "INSERT INTO STUDENT_EXAM_SUB_FILE(SUBID, SUBCODE, SUBPATH) VALUES('" + subid.ToString() + "','" + SqlText(filename) + "','" + SqlText(path + "/" + fileName1) + "')";
                                objgen.execute_non_query(strsql);
                            }
                            // Rebinds so the new upload appears in the list on this same postback.
                            BINDREPORT();
                        }
                    }
                    else
                    {
                        ScriptManager.RegisterClientScriptBlock(this, GetType(), "alertMessage", "alert('Select atleast one file.')", true);
                    }
                }
                else
                {
                    ScriptManager.RegisterClientScriptBlock(this, GetType(), "alertMessage", "alert('Already Exists.')", true);
                }
            }
            catch (Exception ex)
            {
                // JavaScriptStringEncode escapes the exception message so quotes in it cannot end
                // the alert string early.
                ScriptManager.RegisterClientScriptBlock(this, GetType(), "alertMessage", "alert('Unable to upload the files due to " + HttpUtility.JavaScriptStringEncode(ex.Message) + "')", true);
            }
        }

        protected void btncreate_ServerClick(object sender, EventArgs e)
        {
            string examId = objgen.GetYearlyNextID("EXAM_ID", "STUDENT_EXAM_SUB_MASTER");

            // The name is trimmed both here and in the insert, so the check compares the same text
            // that gets stored.
            if (objgen.execute_scalar("SELECT COUNT(*) FROM STUDENT_EXAM_SUB_MASTER WHERE EXAM_NAME='" + SqlText(txtename.Text.Trim()) + "'") == 0)
            {
                // The uploader comes from Session["ADMIN_ID"], and GETDATE() sets EXA_UP_DT, which
                // orders both the exam dropdown and the report numbering.
                strsql = "INSERT INTO STUDENT_EXAM_SUB_MASTER(EXAM_ID, EXAM_NAME, EXAM_UP_BY, EXA_UP_DT) VALUES('" + examId + "','" + SqlText(txtename.Text.Trim()) + "','" + Session["ADMIN_ID"].ToString() + "',GETDATE())";
                objgen.execute_non_query(strsql);
                txtename.Text = "";
                // Refills the dropdown so the new exam shows at the top.
                BINDEXAM();
            }
            else
            {
                ScriptManager.RegisterClientScriptBlock(this, GetType(), "alertMessage", "alert('Exam with the same name already Exists.')", true);
            }

        }
        private void BINDREPORT()
        {
            try
            {
                // rcount numbers rows from the oldest exam upload. The inner joins leave out any
                // detail row without a matching master, employee or course row.
                strsql = "SELECT ROW_NUMBER() OVER(ORDER BY STUDENT_EXAM_SUB_MASTER.EXA_UP_DT ASC) as rcount,"
                    + "STUDENT_EXAM_SUB_MASTER.EXAM_ID,STUDENT_EXAM_SUB_MASTER.EXAM_NAME, STUDENT_EXAM_SUB_DETAIL.COURSE_NAME + ' - ' + STUDENT_EXAM_COURSE.CNAME AS COURSE_NAME,"
                    + "STUDENT_EXAM_SUB_DETAIL.SUBID, STUDENT_EXAM_SUB_DETAIL.SEM,"
                    + "STUDENT_EXAM_SUB_MASTER.EXAM_UP_BY + ': ' + EMP_MASTER.EMP_NAME AS UP_BY,"
                    + "STUDENT_EXAM_SUB_MASTER.EXA_UP_DT"
                    + " FROM STUDENT_EXAM_SUB_DETAIL "
                    + " INNER JOIN STUDENT_EXAM_SUB_MASTER ON STUDENT_EXAM_SUB_DETAIL.EXAM_ID = STUDENT_EXAM_SUB_MASTER.EXAM_ID"
                    + " INNER JOIN EMP_MASTER ON EMP_MASTER.EMP_ID = STUDENT_EXAM_SUB_MASTER.EXAM_UP_BY"
                    + " INNER JOIN STUDENT_EXAM_COURSE ON STUDENT_EXAM_COURSE.CID = STUDENT_EXAM_SUB_DETAIL.COURSE_NAME ";                
                dt = objgen.execute_dataset("STUDENT_EXAM_SUB_MASTER", strsql).Tables[0];
                // An empty result hides the list rather than binding an empty one.
                if (dt.Rows.Count > 0)
                {
                    DT_EXAM.DataSource = dt;
                    DT_EXAM.DataBind();
                    DT_EXAM.Visible = true;
                }
                else
                {
                    DT_EXAM.Visible = false;
                }
            }
            catch (Exception)
            {

            }
        }
    }

}
