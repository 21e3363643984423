/*
 * Serves a student exam-result lookup page: a course dropdown and a registration number are
 * checked against per-course result tables, and each matching exam is bound into one of several
 * DataLists whose ItemDataBound handlers fetch that exam's marks and reshape them. A captcha token
 * is verified by a static page method that stores the outcome in session, and each search button
 * consumes that flag through CaptchaPassed before any query runs. The course value picks a table
 * family, a COUNT query decides between that family's BINDEXAM_ method and the not-found panel,
 * and divShow switches the visible panel. The fields strsql, dt and dt2 are shared by the binders
 * and item handlers within one request, so each step overwrites what the previous one left there.
 * Searches are logged through Search_Record after the course switch, or only after a found result
 * on the subject-wise path.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Configuration;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Web.Script.Serialization;

namespace VelviRa
{
    public partial class Default : System.Web.UI.Page
    {
        /// <summary>
        /// Database helper behind every query on this page. Each execute_dataset result is read
        /// through Tables[0], so the code assumes one result table per query.
        /// </summary>
        DBFunctions objgen = new DBFunctions();
        /// <summary>
        /// Used only by BINDCOURSE to fill the course dropdown.
        /// </summary>
        FillControl objfillctrl = new FillControl();
        /// <summary>
        /// Shared SQL text buffer. Each binder and item handler assigns it just before its own
        /// query, so its value never carries over between steps.
        /// </summary>
        string strsql;
        /// <summary>
        /// Holds the exam list built by the BINDEXAM_ methods. It is read again through Rows[0]
        /// after DataBind, so the item handlers must write only dt2 and never dt, or the header
        /// labels would come from the wrong table.
        /// </summary>
        DataTable dt = new DataTable();
        /// <summary>
        /// Scratch table that each ItemDataBound handler refills per exam item. It is overwritten
        /// again when the same handler later fetches the grand total.
        /// </summary>
        DataTable dt2 = new DataTable();
        /// <summary>
        /// Read and written only by dtmsc_ItemDataBound. The BSC, BPT and MPT handlers declare a
        /// local flag of the same name that hides this field.
        /// </summary>
        bool flag;
        /// <summary>
        /// Static, so the config value is read once when the page type is first used, not on every
        /// request. A config change takes effect only after the application restarts.
        /// </summary>
        protected static string ReCaptcha_Key = ConfigurationManager.AppSettings["reCaptchaSiteKey"];
        /// <summary>
        /// Sent to the verification service by VerifyCaptcha. Because VerifyCaptcha is static, it
        /// needs this field to be static as well.
        /// </summary>
        protected static string ReCaptcha_Secret = ConfigurationManager.AppSettings["reCaptchaSecretKey"];
        
        /// <summary>
        /// On the first GET it resets the form and fills the courses. Postbacks skip this block and
        /// rely on the controls keeping their items and values across requests.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                txtRegNo.Text = "";
                // The result wrapper and the error panel both start hidden. Only divShow makes one
                // of them visible again.
                divExam.Visible = false;
                divError.Visible = false;
                // The dropdown is filled only on the first GET. If the list came back empty on a
                // postback, SelectedValue would fall through to the default branch of the course
                // switch.
                BINDCOURSE();
                btnshow.InnerText = "View Result";
                // The second button stays hidden until ddlcourse_SelectedIndexChanged picks one of
                // the course codes that use the HUMBIO tables.
                btnresult.Visible = false;
                
            }
        }
    

        /// <summary>
        /// Static page method called from client script. EnableSession is needed because the
        /// outcome is written into Session, which the button handlers read on a later postback.
        /// </summary>
        [System.Web.Services.WebMethod(EnableSession = true)]
        public static string VerifyCaptcha(string response)
        {
            // The verification URL comes from config, and the secret and the client's token are
            // appended as query parameters.
            string url = ConfigurationManager.AppSettings["reCaptchaVerifyUrl"] + "?secret=" + ReCaptcha_Secret + "&response=" + response;
            // A synchronous HTTP GET, so the request thread blocks until the service replies.
            // Network errors surface as exceptions to the calling script.
            string result = new System.Net.WebClient().DownloadString(url);
            // Stores the raw "success" value from the JSON reply, which the serializer yields as a
            // boolean. If the reply has no "success" key, the dictionary indexer throws, and
            // nothing is stored for this attempt.
            HttpContext.Current.Session["CaptchaVerified"] = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(result)["success"];
            // The full JSON reply goes back to the caller, so client script can react to a failed
            // check before the form is submitted.
            return result;
        }

        /// <summary>true once for each success of VerifyCaptcha in this session; else asks for the tick again</summary>
        bool CaptchaPassed()
        {
            // Convert.ToBoolean(null) yields false, so a session that never ran VerifyCaptcha, or
            // whose session expired, reads as not verified.
            bool passed = Convert.ToBoolean(Session["CaptchaVerified"]);
            // Cleared before returning on both outcomes. For example, two clicks after one
            // verification give true and then false, so each search needs a fresh tick.
            Session["CaptchaVerified"] = false;
            if (!passed)
            {
                // Only the message label is set here. The caller must return on false, because
                // this method does not stop the request itself.
                lbCaptchErr.Text = "Please tick the box: I am not a robot.";
            }
            return passed;
        }

        /// <summary>
        /// Doubles every single quote so the value can sit inside a '...' SQL literal; for example
        /// O'Neil becomes O''Neil. A null input becomes an empty string.
        /// </summary>
        static string SafeSql(string v)
        {
            return v == null ? "" : v.Replace("'", "''");
        }
     
        /// <summary>
        /// The course name is the display text and CID is the value. That CID value is what the
        /// switch in btnshow_ServerClick and ddlcourse_SelectedIndexChanged compares against the
        /// C-codes.
        /// </summary>
        void BINDCOURSE()
        {
            try
            {
                // btnshow_ServerClick treats index 0 as no choice, so the first item of this list
                // cannot be searched.
                objfillctrl.FillDropdownList(ddlcourse, "SELECT CNAME,CID FROM STUDENT_EXAM_COURSE", "CNAME", "CID");
            }
            catch (Exception ex)
            {
                // JavaScriptStringEncode escapes the exception text so that quotes or line breaks
                // in it stay inside the alert string literal.
                ScriptManager.RegisterClientScriptBlock(this, this.GetType(), "alertMessage", "alert('Unable to load the courses due to " + HttpUtility.JavaScriptStringEncode(ex.Message) + "')", true);
            }
        }

        /// <summary>
        /// Order of checks: captcha, then the course choice, then a COUNT query on the course's
        /// result table, then the matching BINDEXAM_ method or the not-found panel, and finally the
        /// search log.
        /// </summary>
        protected void btnshow_ServerClick(object sender, EventArgs e)
        {
            // Computed before the captcha check but used only by the COUNT queries. Unlike the
            // BINDEXAM_ queries, this value is not trimmed.
            string reg = SafeSql(txtRegNo.Text);

            // The captcha comes first, so even a click with no course selected uses up the
            // verification and the user must tick the box again.
            if (!CaptchaPassed())
            {
                return;
            }
            // An unselected course returns here before Search_Record, so no log row is written.
            if (ddlcourse.SelectedIndex == 0) {
                ScriptManager.RegisterClientScriptBlock(this, this.GetType(), "alertMessage", "alert('Select Course.')", true);
                return;
            }
            // The CID value picks the table family. Each known code runs COUNT(*) joined to
            // STUDENT_EXAM_MASTER, so only result rows whose EXAM_ID exists in the master table
            // count.
            switch (ddlcourse.SelectedValue)
            {
                 case "C01":
                    // COUNT(*) always returns exactly one row, so Tables[0].Rows[0]["NUM"] is
                    // present even when nothing matches. A result of zero sends control to the
                    // else branch.
                    if (Convert.ToInt32(objgen.execute_dataset("STUDENT_EXAM_MBBS", "SELECT count(*) AS NUM FROM STUDENT_EXAM_MBBS_TB INNER JOIN " +
                       "STUDENT_EXAM_MASTER ON STUDENT_EXAM_MASTER.EXAM_ID=STUDENT_EXAM_MBBS_TB.EXAM_ID WHERE S_REGNO='" + reg + "'").Tables[0].Rows[0]["NUM"]) > 0)
                    {
                        BINDEXAM_MBBS();
                        ddlcourse.SelectedValue = "C01";
                    }
                    else
                    {
                        // The typed number is HTML-encoded before it goes into the label, so
                        // markup characters show as text on the not-found panel.
                        lberrmsg.Text = HttpUtility.HtmlEncode(txtRegNo.Text);
                        // "ALL" matches no case in divShow, so its default branch runs: the error
                        // panel shows and every result panel hides.
                        divShow("ALL");
                    }
                    break;
                case "C02":
                    if (Convert.ToInt32(objgen.execute_dataset("STUDENT_EXAM_MDMS", "SELECT count(*) AS NUM FROM STUDENT_EXAM_MDMS_TB INNER JOIN " +
                         " STUDENT_EXAM_MASTER ON STUDENT_EXAM_MASTER.EXAM_ID=STUDENT_EXAM_MDMS_TB.EXAM_ID WHERE S_REGNO='" + reg + "'").Tables[0].Rows[0]["NUM"]) > 0)
                    {
                        BINDEXAM_MDMS();
                        ddlcourse.SelectedValue = "C02";
                    }
                    else
                    {
                        lberrmsg.Text = HttpUtility.HtmlEncode(txtRegNo.Text);
                        divShow("ALL");
                    }
                    break;
                case "C05":
                    if (Convert.ToInt32(objgen.execute_dataset("STUDENT_EXAM_BSC", "SELECT count(*) AS NUM FROM STUDENT_EXAM_BSC_TB INNER JOIN   " +
                     " STUDENT_EXAM_MASTER ON STUDENT_EXAM_MASTER.EXAM_ID=STUDENT_EXAM_BSC_TB.EXAM_ID WHERE S_REGNO='" + reg + "'").Tables[0].Rows[0]["NUM"]) > 0)
                    {
                        BINDEXAM_BSC();
                        ddlcourse.SelectedValue = "C05";
                    }
                    else
                    {
                        lberrmsg.Text = HttpUtility.HtmlEncode(txtRegNo.Text);
                        divShow("ALL");
                    }
                    break;
                case "C06":
                    if (Convert.ToInt32(objgen.execute_dataset("STUDENT_EXAM_MSC", "SELECT count(*) AS NUM FROM STUDENT_EXAM_MSC_TB INNER JOIN   " +
                     " STUDENT_EXAM_MASTER ON STUDENT_EXAM_MASTER.EXAM_ID=STUDENT_EXAM_MSC_TB.EXAM_ID WHERE S_REGNO='" + reg + "'").Tables[0].Rows[0]["NUM"]) > 0)
                    {
                        BINDEXAM_MSC();
                        ddlcourse.SelectedValue = "C06";
                    }
                    else 
                    {
                        lberrmsg.Text = HttpUtility.HtmlEncode(txtRegNo.Text);
                        divShow("ALL");
                    }
                    break;
                case "C07":
                    if (Convert.ToInt32(objgen.execute_dataset("STUDENT_EXAM_BPT", "SELECT count(*) AS NUM FROM STUDENT_EXAM_BPT_TB INNER JOIN   " +
                     " STUDENT_EXAM_MASTER ON STUDENT_EXAM_MASTER.EXAM_ID=STUDENT_EXAM_BPT_TB.EXAM_ID WHERE S_REGNO='" + reg + "'").Tables[0].Rows[0]["NUM"]) > 0)
                    {
                        BINDEXAM_BPT();
                        ddlcourse.SelectedValue = "C07";
                    }
                    else
                    {
                        lberrmsg.Text = HttpUtility.HtmlEncode(txtRegNo.Text);
                        divShow("ALL");
                    }
                    break;
                case "C08":
                    if (Convert.ToInt32(objgen.execute_dataset("STUDENT_EXAM_MPT", "SELECT count(*) AS NUM FROM STUDENT_EXAM_MPT_TB INNER JOIN   " +
                     " STUDENT_EXAM_MASTER ON STUDENT_EXAM_MASTER.EXAM_ID=STUDENT_EXAM_MPT_TB.EXAM_ID WHERE S_REGNO='" + reg + "'").Tables[0].Rows[0]["NUM"]) > 0)
                    {
                        BINDEXAM_MPT();
                        ddlcourse.SelectedValue = "C08";
                    }
                    else
                    {
                        lberrmsg.Text = HttpUtility.HtmlEncode(txtRegNo.Text);
                        divShow("ALL");
                    }
                    break;
                // These seven codes share the HUMBIO table. The same list appears in
                // ddlcourse_SelectedIndexChanged, so a code added here must be added there too.
                case "C03":
                case "C04":
                case "C09":
                case "C10":
                case "C11":
                case "C14":
                case "C15":
                    if (Convert.ToInt32(objgen.execute_dataset("STUDENT_EXAM_HUMBIO", "SELECT count(*) AS NUM FROM STUDENT_EXAM_HUMBIO_TB INNER JOIN " +
                         " STUDENT_EXAM_MASTER ON STUDENT_EXAM_MASTER.EXAM_ID=STUDENT_EXAM_HUMBIO_TB.EXAM_ID WHERE S_REGNO='" + reg + "'").Tables[0].Rows[0]["NUM"]) > 0)
                    {
                        // Unlike the other branches, the selected value is not re-set after
                        // binding.
                        BINDEXAM_HUMBIO();
                       
                    }
                    else
                    {
                        lberrmsg.Text = HttpUtility.HtmlEncode(txtRegNo.Text);
                        divShow("ALL");
                    }
                    break;
                // Codes with no case here show the not-found panel without any query.
                default:
                    lberrmsg.Text = HttpUtility.HtmlEncode(txtRegNo.Text);
                    divShow("ALL");
                    break;
            }
            // Runs for found and not-found searches alike. It is reached only after both the
            // captcha and the course checks have passed.
            Search_Record();
        }
        /// <summary>
        /// Lists the distinct exams for this number, newest EXAM_ID first; this is the only binder
        /// that sorts. DataBind fires dtmbbs_ItemDataBound once per exam, and then the header
        /// labels are filled from the first row.
        /// </summary>
        void BINDEXAM_MBBS()
        {
            try
            {
                strsql = @"SELECT DISTINCT(STUDENT_EXAM_MBBS_TB.EXAM_ID), EXAM_NAME,S_REGNO,S_NAME,EXAM_INS,EXAM_COURSE,EXAM_BATCH FROM STUDENT_EXAM_MBBS_TB  INNER JOIN STUDENT_EXAM_MASTER
                                   ON STUDENT_EXAM_MBBS_TB.EXAM_ID = STUDENT_EXAM_MASTER.EXAM_ID where S_REGNO = '" + SafeSql(txtRegNo.Text.Trim()) + "' " +
                                   "order by EXAM_ID DESC";


                // dt must hold the exam list before DataBind. The labels below read dt.Rows[0]
                // after binding, which relies on the item handler writing only dt2.
                dt = objgen.execute_dataset("STUDENT_EXAM_MASTER", strsql).Tables[0];
                if (dt.Rows.Count > 0)
                {
                    dtmbbs.DataSource = dt;
                    dtmbbs.DataBind();
                    // The panel is switched before the batch and course lookups. If a lookup
                    // throws, the list is already bound and visible, and the catch only adds an
                    // alert.
                    divShow("MBBS");
                    lbreg.Text = dt.Rows[0]["S_REGNO"].ToString();
                    lbname.Text = dt.Rows[0]["S_NAME"].ToString();
                    // Turns the batch id into its name. If no batch matches, Rows[0] throws
                    // IndexOutOfRangeException, which the catch below shows as an alert.
                    lbbatch.Text = objgen.execute_dataset("BATCH", "SELECT distinct(BNAME) FROM STUDENT_EXAM_MASTER INNER JOIN STUDENT_EXAM_BATCH ON BID=EXAM_BATCH  where EXAM_BATCH='" + dt.Rows[0]["EXAM_BATCH"].ToString() + "'").Tables[0].Rows[0]["BNAME"].ToString();
                    lbcrs.Text = objgen.execute_dataset("COURSE", "SELECT distinct(CDISPNAME) FROM STUDENT_EXAM_MASTER INNER JOIN STUDENT_EXAM_COURSE ON CID=EXAM_COURSE  where EXAM_COURSE='" + dt.Rows[0]["EXAM_COURSE"].ToString() + "'").Tables[0].Rows[0]["CDISPNAME"].ToString();
                }
                else
                {
                    lberrmsg.Text = HttpUtility.HtmlEncode(txtRegNo.Text);
                    divShow("ALL");
                }
            }
            catch (Exception ex)
            {
                ScriptManager.RegisterClientScriptBlock(this, this.GetType(), "alertMessage", "alert('Unable to show Student Result due to " + HttpUtility.JavaScriptStringEncode(ex.Message) + "')", true);
            }
        }
        /// <summary>
        /// Turns one wide MBBS row, which holds up to four subjects in slots S1..S4 with their
        /// numbered mark columns, into one row per subject in dt3. A single grand-total and remarks
        /// row goes into dt4, and each table is bound to its own nested list.
        /// </summary>
        protected void dtmbbs_ItemDataBound(object sender, DataListItemEventArgs e)
        {
            // Header, footer and separator items have no DataItem, so only data items are
            // processed.
            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
                // Counts rows added to dt4, so GTTL and REMARKS are added once. For example, if S1
                // is empty and S2 holds a subject, dt4 gets its row at S2 and S3 and S4 add only
                // to dt3.
                int i = 0;
                DataRowView drv = e.Item.DataItem as DataRowView;
                string EXAMID = drv["EXAM_ID"].ToString();

                strsql = "SELECT * FROM STUDENT_EXAM_MBBS_TB WHERE S_REGNO='" + SafeSql(txtRegNo.Text) + "' AND EXAM_ID='" + EXAMID + "'";
                dt2 = objgen.execute_dataset("STUDENT_DETAILS", strsql).Tables[0];

                DataTable dt3 = new DataTable();
                DataTable dt4 = new DataTable();
                dt3.Columns.Add("SUBJECT", typeof(String));
                dt3.Columns.Add("TH", typeof(String));
                dt3.Columns.Add("VIVA", typeof(String));
                dt3.Columns.Add("THIN", typeof(String));
                dt3.Columns.Add("THTTL", typeof(String));
                dt3.Columns.Add("PR", typeof(String));
                dt3.Columns.Add("PRIN", typeof(String));
                dt3.Columns.Add("PRTTL", typeof(String));
                dt4.Columns.Add("GTTL", typeof(String));
                dt4.Columns.Add("REMARKS", typeof(String));

                // Exactly one detail row is expected for a number and exam. Zero or several rows
                // leave dt3 and dt4 empty, so both nested lists bind with no items.
                if (dt2.Rows.Count == 1)
                {
                    DataRow dr = null;
                    DataRow dr1 = null;
                    // An empty subject name means the slot is unused, so it adds no row. If all
                    // four slots are empty, dt4 stays empty as well and no total shows.
                    if (dt2.Rows[0]["S1"].ToString() != "")
                    {
                        dr = dt3.NewRow();
                        dr1 = dt4.NewRow();
                        dr["SUBJECT"] = dt2.Rows[0]["S1"].ToString();
                        dr["TH"] = dt2.Rows[0]["TH1"].ToString();
                        dr["VIVA"] = dt2.Rows[0]["VIVA1"].ToString();
                        dr["THIN"] = dt2.Rows[0]["THIN1"].ToString();
                        dr["THTTL"] = dt2.Rows[0]["THTTL1"].ToString();
                        dr["PR"] = dt2.Rows[0]["PR1"].ToString();
                        dr["PRIN"] = dt2.Rows[0]["PRIN1"].ToString();
                        dr["PRTTL"] = dt2.Rows[0]["PRTTL1"].ToString();
                        dr1["GTTL"] = dt2.Rows[0]["GTTL"].ToString();
                        dr1["REMARKS"] = dt2.Rows[0]["Remarks"].ToString();
                        dt3.Rows.Add(dr);
                        if (i == 0)
                        {
                            dt4.Rows.Add(dr1);
                            i = i + 1;
                        }
                    }
                    // The same mapping is repeated for slots 2, 3 and 4. Columns beyond slot 4 are
                    // never read, so at most four subjects appear.
                    if (dt2.Rows[0]["S2"].ToString() != "")
                    {
                        dr = dt3.NewRow();
                        dr1 = dt4.NewRow();
                        dr["SUBJECT"] = dt2.Rows[0]["S2"].ToString();
                        dr["TH"] = dt2.Rows[0]["TH2"].ToString();
                        dr["VIVA"] = dt2.Rows[0]["VIVA2"].ToString();
                        dr["THIN"] = dt2.Rows[0]["THIN2"].ToString();
                        dr["THTTL"] = dt2.Rows[0]["THTTL2"].ToString();
                        dr["PR"] = dt2.Rows[0]["PR2"].ToString();
                        dr["PRIN"] = dt2.Rows[0]["PRIN2"].ToString();
                        dr["PRTTL"] = dt2.Rows[0]["PRTTL2"].ToString();
                        dr1["GTTL"] = dt2.Rows[0]["GTTL"].ToString();
                        dr1["REMARKS"] = dt2.Rows[0]["Remarks"].ToString();
                        dt3.Rows.Add(dr);
                        if (i == 0)
                        {
                            dt4.Rows.Add(dr1);
                            i = i + 1;
                        }
                    }
                    if (dt2.Rows[0]["S3"].ToString() != "")
                    {
                        dr = dt3.NewRow();
                        dr1 = dt4.NewRow();
                        dr["SUBJECT"] = dt2.Rows[0]["S3"].ToString();
                        dr["TH"] = dt2.Rows[0]["TH3"].ToString();
                        dr["VIVA"] = dt2.Rows[0]["VIVA3"].ToString();
                        dr["THIN"] = dt2.Rows[0]["THIN3"].ToString();
                        dr["THTTL"] = dt2.Rows[0]["THTTL3"].ToString();
                        dr["PR"] = dt2.Rows[0]["PR3"].ToString();
                        dr["PRIN"] = dt2.Rows[0]["PRIN3"].ToString();
                        dr["PRTTL"] = dt2.Rows[0]["PRTTL3"].ToString();
                        dr1["GTTL"] = dt2.Rows[0]["GTTL"].ToString();
                        dr1["REMARKS"] = dt2.Rows[0]["Remarks"].ToString();
                        dt3.Rows.Add(dr);
                        if (i == 0)
                        {
                            dt4.Rows.Add(dr1);
                            i = i + 1;
                        }
                    }
                    if (dt2.Rows[0]["S4"].ToString() != "")
                    {
                        dr = dt3.NewRow();
                        dr1 = dt4.NewRow();
                        dr["SUBJECT"] = dt2.Rows[0]["S4"].ToString();
                        dr["TH"] = dt2.Rows[0]["TH4"].ToString();
                        dr["VIVA"] = dt2.Rows[0]["VIVA4"].ToString();
                        dr["THIN"] = dt2.Rows[0]["THIN4"].ToString();
                        dr["THTTL"] = dt2.Rows[0]["THTTL4"].ToString();
                        dr["PR"] = dt2.Rows[0]["PR4"].ToString();
                        dr["PRIN"] = dt2.Rows[0]["PRIN4"].ToString();
                        dr["PRTTL"] = dt2.Rows[0]["PRTTL4"].ToString();
                        dr1["GTTL"] = dt2.Rows[0]["GTTL"].ToString();
                        dr1["REMARKS"] = dt2.Rows[0]["Remarks"].ToString();
                        dt3.Rows.Add(dr);
                        if (i == 0)
                        {
                            dt4.Rows.Add(dr1);
                            i = i + 1;
                        }
                    }
                }
                // There is no try block here. An exception, for example from a missing nested
                // control, propagates out of DataBind into the catch in BINDEXAM_MBBS.
                DataList dlst = e.Item.FindControl("dtSub_mbbs") as DataList;
                dlst.DataSource = dt3;
                dlst.DataBind();

                DataList dlst1 = e.Item.FindControl("dtgtl") as DataList;
                dlst1.DataSource = dt4;
                dlst1.DataBind();
            }
        }
        /// <summary>
        /// Same flow as BINDEXAM_MBBS but without ORDER BY, so exams appear in whatever order the
        /// database returns them.
        /// </summary>
        void BINDEXAM_MDMS()
        {
            try
            {
                strsql = @"SELECT DISTINCT(STUDENT_EXAM_MDMS_TB.EXAM_ID),  EXAM_NAME,S_REGNO,S_NAME,EXAM_INS,EXAM_COURSE,EXAM_BATCH from STUDENT_EXAM_MDMS_TB INNER JOIN STUDENT_EXAM_MASTER
                        ON STUDENT_EXAM_MDMS_TB.EXAM_ID = STUDENT_EXAM_MASTER.EXAM_ID  where S_REGNO='" + SafeSql(txtRegNo.Text.Trim()) + "'";
                // dt is set here and read again after DataBind. dtmdms_ItemDataBound writes only
                // dt2, which keeps these rows intact.
                dt = objgen.execute_dataset("STUDENT_MDMS_MASTER", strsql).Tables[0];
                if (dt.Rows.Count > 0)
                {
                    dtmdms.DataSource = dt;
                    dtmdms.DataBind();
                    divShow("MDMS");
                    lbreg.Text = dt.Rows[0]["S_REGNO"].ToString();
                    lbname.Text = dt.Rows[0]["S_NAME"].ToString();
                    lbbatch.Text = objgen.execute_dataset("BATCH", "SELECT distinct(BNAME) FROM STUDENT_EXAM_MASTER INNER JOIN STUDENT_EXAM_BATCH ON BID=EXAM_BATCH  where EXAM_BATCH='" + dt.Rows[0]["EXAM_BATCH"].ToString() + "'").Tables[0].Rows[0]["BNAME"].ToString();
                    lbcrs.Text = objgen.execute_dataset("COURSE", "SELECT distinct(CDISPNAME) FROM STUDENT_EXAM_MASTER INNER JOIN STUDENT_EXAM_COURSE ON CID=EXAM_COURSE  where EXAM_COURSE='" + dt.Rows[0]["EXAM_COURSE"].ToString() + "'").Tables[0].Rows[0]["CDISPNAME"].ToString();
                }
                else
                {
                    lberrmsg.Text = HttpUtility.HtmlEncode(txtRegNo.Text);
                    divShow("ALL");
                }
            }
            catch (Exception ex)
            {
                ScriptManager.RegisterClientScriptBlock(this, this.GetType(), "alertMessage", "alert('Unable to show Student Result due to " + HttpUtility.JavaScriptStringEncode(ex.Message) + "')", true);
            }
        }

        /// <summary>
        /// The full MDMS detail rows are passed unchanged to the nested list. Their labelling
        /// happens in dtSub_mdms_ItemDataBound, which fires during the DataBind below.
        /// </summary>
        protected void dtmdms_ItemDataBound(object sender, DataListItemEventArgs e)
        {
            DataRowView drv = e.Item.DataItem as DataRowView;
            string EXAMID = drv["EXAM_ID"].ToString();
            strsql = "SELECT * FROM STUDENT_EXAM_MDMS_TB WHERE S_REGNO='" + SafeSql(txtRegNo.Text.Trim()) + "' AND EXAM_ID='" + EXAMID + "'";
            dt2 = objgen.execute_dataset("STUDENT_DETAILS", strsql).Tables[0];

            DataList DlstSmester = e.Item.FindControl("dtSub_mdms") as DataList;
            DlstSmester.DataSource = dt2;
            DlstSmester.DataBind();
        }
        /// <summary>
        /// Maps a specialization name, with or without its MD- or MS- prefix, to a two-letter code.
        /// For example, "MD-Medicine" and "Medicine" both give "GM", and "OBG" gives "OG". Any
        /// other text gives "", so the paper labels show only the numeric suffix.
        /// </summary>
        string GETPAPERCODE(string v)
        {
            string result;
            switch (v)
            {
                case "MD-Biochemistry":
                case "Biochemistry":
                    result = "BI";
                    break;
                case "MD-Community Medicine":
                case "Community Medicine":
                    result = "CM";
                    break;
                case "MD-Medicine":
                case "Medicine":
                    result = "GM";
                    break;
                case "MD-Microbiology":
                case "Microbiology":
                    result = "MI";
                    break;
                case "MD-Paediatrics":
                case "Paediatrics":
                    result = "PD";
                    break;
                case "MD-Pharmacology":
                case "Pharmacology":
                    result = "PH";
                    break;
                case "MD-Physiology":
                case "Physiology":
                    result = "PY";
                    break;
                case "MD-Psychiatry":
                case "Psychiatry":
                    result = "PS";
                    break;
                case "MS-Obstetrics & Gynaecology":
                case "Obstetrics & Gynaecology":
                case "OBG":
                    result = "OG";
                    break;
                case "MS-Otorhinolaryngology (ENT)":
                case "Otorhinolaryngology (ENT)":
                case "Otorhinolaryngology":
                case "ENT":
                    result = "EN";
                    break;
                default:
                    result = "";
                    break;
            }
            return result;
        }

        /// <summary>
        /// Builds the paper labels from the row's S_SPECIAL value. For "Psychiatry", lb1 becomes
        /// "PAPER I(PS2301)" and lb5 becomes "PRACTICAL, CLINICAL &amp; VIVA(PS2321)".
        /// </summary>
        protected void dtSub_mdms_ItemDataBound(object sender, DataListItemEventArgs e)
        {
            try
            {
                if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
                {
                    DataRowView drv = e.Item.DataItem as DataRowView;
                    // GETPAPERCODE is called once for each label below with the same input, so
                    // every label on the item carries the same code.
                    string p = drv["S_SPECIAL"].ToString();
                    Label lb1 = e.Item.FindControl("lb1") as Label;
                    Label lb2 = e.Item.FindControl("lb2") as Label;
                    Label lb3 = e.Item.FindControl("lb3") as Label;
                    Label lb4 = e.Item.FindControl("lb4") as Label;
                    Label lb5 = e.Item.FindControl("lb5") as Label;
                    Label lb0 = e.Item.FindControl("lb0") as Label;
                    Label lbt = e.Item.FindControl("lbt") as Label;
                    Label lbgt = e.Item.FindControl("lbgt") as Label;
                    Label lbrem = e.Item.FindControl("lbrem") as Label;
                    // If a label is missing from the template, the as-cast yields null and the
                    // assignment throws. The empty catch below then leaves the rest of that item's
                    // labels unset.
                    lb1.Text = "PAPER I(" + GETPAPERCODE(p) + "2301)";
                    lb2.Text = "PAPER II(" + GETPAPERCODE(p) + "2302)";
                    lb3.Text = "PAPER III(" + GETPAPERCODE(p) + "2303)";
                    lb4.Text = "PAPER IV(" + GETPAPERCODE(p) + "2304)";
                    lb5.Text = "PRACTICAL, CLINICAL & VIVA(" + GETPAPERCODE(p) + "2321)";
                    lb0.Text = "SPECIALIZATION";
                    lbt.Text = "TOTAL";
                    lbgt.Text = "GRAND TOTAL";
                    lbrem.Text = "REMARK";
                }
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Same flow as BINDEXAM_MDMS for the BSC tables. The per-exam layout is parsed by
        /// dtbsc_ItemDataBound during DataBind.
        /// </summary>
        void BINDEXAM_BSC()
        {
            try
            {
                strsql = @"SELECT DISTINCT(STUDENT_EXAM_BSC_TB.EXAM_ID),  EXAM_NAME,S_REGNO,S_NAME,EXAM_INS,EXAM_COURSE,EXAM_BATCH from STUDENT_EXAM_BSC_TB INNER JOIN STUDENT_EXAM_MASTER
                       ON STUDENT_EXAM_BSC_TB.EXAM_ID = STUDENT_EXAM_MASTER.EXAM_ID  where S_REGNO='" + SafeSql(txtRegNo.Text.Trim()) + "'";
                dt = objgen.execute_dataset("STUDENT_BSC_MASTER", strsql).Tables[0];
                if (dt.Rows.Count > 0)
                {
                    dtbsc.DataSource = dt;
                    dtbsc.DataBind();
                    divShow("BSC");
                    lbreg.Text = dt.Rows[0]["S_REGNO"].ToString();
                    lbname.Text = dt.Rows[0]["S_NAME"].ToString();
                    lbbatch.Text = objgen.execute_dataset("BATCH", "SELECT distinct(BNAME) FROM STUDENT_EXAM_MASTER INNER JOIN STUDENT_EXAM_BATCH ON BID=EXAM_BATCH  where EXAM_BATCH='" + dt.Rows[0]["EXAM_BATCH"].ToString() + "'").Tables[0].Rows[0]["BNAME"].ToString();
                    lbcrs.Text = objgen.execute_dataset("COURSE", "SELECT distinct(CDISPNAME) FROM STUDENT_EXAM_MASTER INNER JOIN STUDENT_EXAM_COURSE ON CID=EXAM_COURSE  where EXAM_COURSE='" + dt.Rows[0]["EXAM_COURSE"].ToString() + "'").Tables[0].Rows[0]["CDISPNAME"].ToString();
                }
                else
                {
                    lberrmsg.Text = HttpUtility.HtmlEncode(txtRegNo.Text);
                    divShow("ALL");
                }
            }
            catch (Exception ex)
            {
                ScriptManager.RegisterClientScriptBlock(this, this.GetType(), "alertMessage", "alert('Unable to show Student Result due to " + HttpUtility.JavaScriptStringEncode(ex.Message) + "')", true);
            }
        }
        /// <summary>
        /// Same flow as the other binders, and it also appends the specialization to the course
        /// label. For example, "M.Sc" becomes "M.Sc(Anatomy)" when exactly one value is found.
        /// </summary>
        void BINDEXAM_MSC()
        {
            try
            {
                string spl = "";
                strsql = @"SELECT DISTINCT(STUDENT_EXAM_MSC_TB.EXAM_ID),  EXAM_NAME,S_REGNO,S_NAME,EXAM_INS,EXAM_COURSE,EXAM_BATCH from STUDENT_EXAM_MSC_TB INNER JOIN STUDENT_EXAM_MASTER
                        ON STUDENT_EXAM_MSC_TB.EXAM_ID = STUDENT_EXAM_MASTER.EXAM_ID  where S_REGNO='" + SafeSql(txtRegNo.Text.Trim()) + "'";
                dt = objgen.execute_dataset("STUDENT_MSC_MASTER", strsql).Tables[0];
                if (dt.Rows.Count > 0)
                {
                    dtmsc.DataSource = dt;
                    dtmsc.DataBind();
                    divShow("MSC");
                    lbreg.Text = dt.Rows[0]["S_REGNO"].ToString();
                    lbname.Text = dt.Rows[0]["S_NAME"].ToString();
                    lbbatch.Text = objgen.execute_dataset("BATCH", "SELECT distinct(BNAME) FROM STUDENT_EXAM_MASTER INNER JOIN STUDENT_EXAM_BATCH ON BID=EXAM_BATCH  where EXAM_BATCH='" + dt.Rows[0]["EXAM_BATCH"].ToString() + "'").Tables[0].Rows[0]["BNAME"].ToString();
                    lbcrs.Text = objgen.execute_dataset("COURSE", "SELECT distinct(CDISPNAME) FROM STUDENT_EXAM_MASTER INNER JOIN STUDENT_EXAM_COURSE ON CID=EXAM_COURSE  where EXAM_COURSE='" + dt.Rows[0]["EXAM_COURSE"].ToString() + "'").Tables[0].Rows[0]["CDISPNAME"].ToString();
                    // COUNT(S_SPECIAL) counts only non-null values across every MSC row for this
                    // number, not just one exam. A student with two exam rows that both hold a
                    // specialization therefore gets no suffix.
                    if (objgen.execute_scalar("SELECT COUNT(S_SPECIAL) FROM STUDENT_EXAM_MSC_TB WHERE S_REGNO='" + SafeSql(txtRegNo.Text.Trim()) + "'") == 1)
                    {
                        // The query returns every row for the number and reads the first one. If
                        // that first value is DBNull, spl becomes "" and no suffix is added.
                        spl = objgen.execute_dataset("specialization", "SELECT S_SPECIAL FROM STUDENT_EXAM_MSC_TB WHERE S_REGNO='" + SafeSql(txtRegNo.Text.Trim()) + "'").Tables[0].Rows[0][0].ToString();
                    }
                    lbcrs.Text = spl != "" ? lbcrs.Text + "(" + spl + ")" : lbcrs.Text;
                }
                else
                {
                    lberrmsg.Text = HttpUtility.HtmlEncode(txtRegNo.Text);
                    divShow("ALL");
                }
            }
            catch (Exception ex)
            {
                ScriptManager.RegisterClientScriptBlock(this, this.GetType(), "alertMessage", "alert('Unable to show Student Result due to " + HttpUtility.JavaScriptStringEncode(ex.Message) + "')", true);
            }
        }
        /// <summary>
        /// Same flow as BINDEXAM_BSC for the BPT tables. Unlike the MSC and MPT binders, it adds no
        /// specialization suffix.
        /// </summary>
        void BINDEXAM_BPT()
        {
            try
            {
                strsql = "SELECT DISTINCT(STUDENT_EXAM_BPT_TB.EXAM_ID),  EXAM_NAME,S_REGNO,S_NAME,EXAM_INS,EXAM_COURSE,EXAM_BATCH from STUDENT_EXAM_BPT_TB INNER JOIN STUDENT_EXAM_MASTER ON STUDENT_EXAM_BPT_TB.EXAM_ID = STUDENT_EXAM_MASTER.EXAM_ID  where S_REGNO='" + SafeSql(txtRegNo.Text.Trim()) + "'";
                dt = objgen.execute_dataset("STUDENT_BPT_MASTER", strsql).Tables[0];
                if (dt.Rows.Count > 0)
                {
                    dtbpt.DataSource = dt;
                    dtbpt.DataBind();
                    divShow("BPT");
                    lbreg.Text = dt.Rows[0]["S_REGNO"].ToString();
                    lbname.Text = dt.Rows[0]["S_NAME"].ToString();
                    lbbatch.Text = objgen.execute_dataset("BATCH", "SELECT distinct(BNAME) FROM STUDENT_EXAM_MASTER INNER JOIN STUDENT_EXAM_BATCH ON BID=EXAM_BATCH  where EXAM_BATCH='" + dt.Rows[0]["EXAM_BATCH"].ToString() + "'").Tables[0].Rows[0]["BNAME"].ToString();
                    lbcrs.Text = objgen.execute_dataset("COURSE", "SELECT distinct(CDISPNAME) FROM STUDENT_EXAM_MASTER INNER JOIN STUDENT_EXAM_COURSE ON CID=EXAM_COURSE  where EXAM_COURSE='" + dt.Rows[0]["EXAM_COURSE"].ToString() + "'").Tables[0].Rows[0]["CDISPNAME"].ToString();
                }
                else
                {
                    lberrmsg.Text = HttpUtility.HtmlEncode(txtRegNo.Text);
                    divShow("ALL");
                }
            }
            catch (Exception ex)
            {
                ScriptManager.RegisterClientScriptBlock(this, this.GetType(), "alertMessage", "alert('Unable to show Student Result due to " + HttpUtility.JavaScriptStringEncode(ex.Message) + "')", true);
            }
        }
        /// <summary>
        /// Same as BINDEXAM_MSC, but it reads from the MPT tables.
        /// </summary>
        void BINDEXAM_MPT()
        {
            try
            {
                string spl = "";
                strsql = @"SELECT DISTINCT(STUDENT_EXAM_MPT_TB.EXAM_ID),  EXAM_NAME,S_REGNO,S_NAME,EXAM_INS,EXAM_COURSE,EXAM_BATCH from STUDENT_EXAM_MPT_TB INNER JOIN STUDENT_EXAM_MASTER
                    ON STUDENT_EXAM_MPT_TB.EXAM_ID = STUDENT_EXAM_MASTER.EXAM_ID  where S_REGNO='" + SafeSql(txtRegNo.Text.Trim()) + "'";
                dt = objgen.execute_dataset("STUDENT_MPT_MASTER", strsql).Tables[0];
                if (dt.Rows.Count > 0)
                {
                    dtmpt.DataSource = dt;
                    dtmpt.DataBind();
                    divShow("MPT");
                    lbreg.Text = dt.Rows[0]["S_REGNO"].ToString();
                    lbname.Text = dt.Rows[0]["S_NAME"].ToString();
                    lbbatch.Text = objgen.execute_dataset("BATCH", "SELECT distinct(BNAME) FROM STUDENT_EXAM_MASTER INNER JOIN STUDENT_EXAM_BATCH ON BID=EXAM_BATCH  where EXAM_BATCH='" + dt.Rows[0]["EXAM_BATCH"].ToString() + "'").Tables[0].Rows[0]["BNAME"].ToString();
                    lbcrs.Text = objgen.execute_dataset("COURSE", "SELECT distinct(CDISPNAME) FROM STUDENT_EXAM_MASTER INNER JOIN STUDENT_EXAM_COURSE ON CID=EXAM_COURSE  where EXAM_COURSE='" + dt.Rows[0]["EXAM_COURSE"].ToString() + "'").Tables[0].Rows[0]["CDISPNAME"].ToString();

                    // The suffix is added only when exactly one non-null S_SPECIAL exists across
                    // all MPT rows for this number.
                    if (objgen.execute_scalar("SELECT COUNT(S_SPECIAL) FROM STUDENT_EXAM_MPT_TB WHERE S_REGNO='" + SafeSql(txtRegNo.Text.Trim()) + "'") == 1)
                    {
                        spl = objgen.execute_dataset("specialization", "SELECT S_SPECIAL FROM STUDENT_EXAM_MPT_TB WHERE S_REGNO='" + SafeSql(txtRegNo.Text.Trim()) + "'").Tables[0].Rows[0][0].ToString();
                    }
                    lbcrs.Text = spl != "" ? lbcrs.Text + "(" + spl + ")" : lbcrs.Text;
                } else
                {
                    lberrmsg.Text = HttpUtility.HtmlEncode(txtRegNo.Text);
                    divShow("ALL");
                }
            }
            catch (Exception ex)
            {
                ScriptManager.RegisterClientScriptBlock(this, this.GetType(), "alertMessage", "alert('Unable to show Student Result due to " + HttpUtility.JavaScriptStringEncode(ex.Message) + "')", true);
            }
        }
        /// <summary>
        /// Scans cells C1..C31 of each non-heading row. A cell longer than ten characters is taken
        /// as a subject name, and the cells after it as that subject's marks. For example,
        /// C1="Human Anatomy", C2="100", C3="20", C4="65", C5="80", C6="20", C7="90" gives one row
        /// with SUBJECT=C1, UM..TH_TTL=C2..C4 and PRA..PRA_TTL=C5..C7.
        /// </summary>
        protected void dtbsc_ItemDataBound(object sender, DataListItemEventArgs e)
        {
            try
            {
                DataRowView drv = e.Item.DataItem as DataRowView;
                string EXAMID = drv["EXAM_ID"].ToString();

                strsql = "SELECT C1, C2, C3, C4, C5, C6, C7, C8, C9, C10, C11, C12, C13, C14, C15, C16, C17, C18, C19, C20, C21, C22, C23, C24, C25, C26, C27, C28, C29, C30, C31 " +
                  "FROM STUDENT_EXAM_BSC_TB WHERE S_REGNO='" + SafeSql(txtRegNo.Text.Trim()) + "' AND EXAM_ID='" + EXAMID + "' AND S_NAME!='Heading'";
                dt2 = objgen.execute_dataset("STUDENT_DETAILS", strsql).Tables[0];

                DataTable dt3 = new DataTable();
                dt3.Columns.Add("SUBJECT", typeof(String));
                dt3.Columns.Add("UM", typeof(String));
                dt3.Columns.Add("TH_I", typeof(String));
                dt3.Columns.Add("TH_TTL", typeof(String));
                dt3.Columns.Add("PRA", typeof(String));
                dt3.Columns.Add("PRA_I", typeof(String));
                dt3.Columns.Add("PRA_TTL", typeof(String));
                DataRow dr2 = null;
                // A local variable that hides the class field. It is set and cleared within the
                // same loop pass, so it only records whether the current cell is long.
                bool flag = false;
                for (int j = 0; j < dt2.Rows.Count; j++)
                {
                    for (int col = 0; col < dt2.Columns.Count; col++)
                    {
                        // The length test is the only way a subject is recognised. A subject name
                        // of ten characters or fewer, such as "Physiology", is read as a mark cell
                        // and starts no row.
                        if (dt2.Rows[j][col].ToString().Length > 10)
                        {
                            dr2 = dt3.NewRow();
                            flag = true;
                        }
                        if (flag == true)
                        {
                            // The limit 23 keeps col+6 at or below 29, inside the 31 selected
                            // columns (indexes 0–30).
                            if (col <= 23)
                            {
                                dr2["SUBJECT"] = dt2.Rows[j][col].ToString().Trim();
                                dr2["UM"] = dt2.Rows[j][col + 1].ToString().Trim();
                                dr2["TH_I"] = dt2.Rows[j][col + 2].ToString().Trim();
                                dr2["TH_TTL"] = dt2.Rows[j][col + 3].ToString().Trim();
                                // If the fifth cell after the subject is long, it is the next
                                // subject's name. The practical fields stay blank, and the next
                                // pass of the loop starts a new row at that cell.
                                bool noPractical = dt2.Rows[j][col + 4].ToString().Length > 10;
                                if (noPractical)
                                {
                                    dr2["PRA"] = dr2["PRA_I"] = dr2["PRA_TTL"] = "";
                                }
                                else
                                {
                                    dr2["PRA"] = dt2.Rows[j][col + 4].ToString().Trim();
                                    dr2["PRA_I"] = dt2.Rows[j][col + 5].ToString().Trim();
                                    dr2["PRA_TTL"] = dt2.Rows[j][col + 6].ToString().Trim();
                                }
                            }
                            else if (col <= 27)
                            {
                                dr2["SUBJECT"] = dt2.Rows[j][col].ToString();
                                dr2["UM"] = dt2.Rows[j][col + 1].ToString().Length > 10 ? String.Empty : dt2.Rows[j][col + 1].ToString();
                                dr2["TH_I"] = dt2.Rows[j][col + 2].ToString().Length > 10 ? String.Empty : dt2.Rows[j][col + 2].ToString();
                                dr2["TH_TTL"] = dt2.Rows[j][col + 3].ToString().Length > 10 ? String.Empty : dt2.Rows[j][col + 3].ToString();                              
                            }
                            // A long cell at index 28–30 matches neither branch but still adds a
                            // row here, with every field empty.
                            flag = false;
                            dt3.Rows.Add(dr2);
                        }
                    }
                }
                DataList dlst1 = e.Item.FindControl("dtSub_bsc") as DataList;
                dlst1.DataSource = dt3;
                dlst1.DataBind();

                // TOP 1 without the heading filter reads the first row's totals. If no row exists,
                // Rows[0] throws, and the catch shows "Student Record Not Found".
                strsql = "SELECT TOP 1 GRANDTOTAL, REMARKS FROM STUDENT_EXAM_BSC_TB WHERE S_REGNO='" + SafeSql(txtRegNo.Text.Trim()) + "' AND EXAM_ID='" + EXAMID + "'";
                dt2 = objgen.execute_dataset("Grandtotal", strsql).Tables[0];

                DataTable dt4 = new DataTable();
                dt4.Columns.Add("GTTL", typeof(String));
                dt4.Columns.Add("REMARKS", typeof(String));
                DataRow dr4 = dt4.NewRow();
                dr4["GTTL"] = dt2.Rows[0]["GRANDTOTAL"].ToString();
                dr4["REMARKS"] = dt2.Rows[0]["REMARKS"].ToString();

                dt4.Rows.Add(dr4);
                DataList dlst2 = e.Item.FindControl("dtbsc_gtl") as DataList;
                dlst2.DataSource = dt4;
                dlst2.DataBind();
            }
            catch (Exception)
            {
                ScriptManager.RegisterClientScriptBlock(this, this.GetType(), "alertMessage", "alert('Student Record Not Found')", true);
            }

        }
        /// <summary>
        /// The same parsing as dtbsc_ItemDataBound over C1..C22, with limits 15 and 18 so that
        /// col+6 and col+3 stay at or below index 21. This handler uses the class field flag
        /// instead of a local one.
        /// </summary>
        protected void dtmsc_ItemDataBound(object sender, DataListItemEventArgs e)
        {
            try
            {
                DataRowView drv = e.Item.DataItem as DataRowView;
                string EXAMID = drv["EXAM_ID"].ToString();
                strsql = "SELECT C1, C2, C3, C4, C5, C6, C7, C8, C9, C10, C11, C12, C13, C14, C15, C16, C17, C18, C19, C20, C21, C22 FROM STUDENT_EXAM_MSC_TB WHERE S_REGNO='" + SafeSql(txtRegNo.Text.Trim()) + "' AND EXAM_ID='" + EXAMID + "' AND S_NAME!='Heading'";

                dt2 = objgen.execute_dataset("STUDENT_DETAILS", strsql).Tables[0];

                DataTable dt3 = new DataTable();
                dt3.Columns.Add("SUBJECT", typeof(String));
                dt3.Columns.Add("UM", typeof(String));
                dt3.Columns.Add("TH_I", typeof(String));
                dt3.Columns.Add("TH_TTL", typeof(String));
                dt3.Columns.Add("PRA", typeof(String));
                dt3.Columns.Add("PRA_I", typeof(String));
                dt3.Columns.Add("PRA_TTL", typeof(String));
                DataRow dr2 = null;
                // Reset here because the field keeps its value from the previous exam item on the
                // same page instance.
                flag = false;
                for (int j = 0; j < dt2.Rows.Count; j++)
                {
                    for (int col = 0; col < dt2.Columns.Count; col++)
                    {
                        if (dt2.Rows[j][col].ToString().Length > 10)
                        {
                            dr2 = dt3.NewRow();
                            flag = true;
                        }
                        if (flag == true)
                        {
                            if (col <= 15)
                            {
                                dr2["SUBJECT"] = dt2.Rows[j][col].ToString().Trim();
                                dr2["UM"] = dt2.Rows[j][col + 1].ToString().Trim();
                                dr2["TH_I"] = dt2.Rows[j][col + 2].ToString().Trim();
                                dr2["TH_TTL"] = dt2.Rows[j][col + 3].ToString().Trim();
                                bool noPractical = dt2.Rows[j][col + 4].ToString().Length > 10;
                                if (noPractical)
                                {
                                    dr2["PRA"] = dr2["PRA_I"] = dr2["PRA_TTL"] = "";
                                }
                                else
                                {
                                    dr2["PRA"] = dt2.Rows[j][col + 4].ToString().Trim();
                                    dr2["PRA_I"] = dt2.Rows[j][col + 5].ToString().Trim();
                                    dr2["PRA_TTL"] = dt2.Rows[j][col + 6].ToString().Trim();
                                }
                            }
                            else if (col <= 18)
                            {
                                dr2["SUBJECT"] = dt2.Rows[j][col].ToString().Trim();
                                dr2["UM"] = dt2.Rows[j][col + 1].ToString().Length > 10 ? String.Empty : dt2.Rows[j][col + 1].ToString().Trim();
                                dr2["TH_I"] = dt2.Rows[j][col + 2].ToString().Length > 10 ? String.Empty : dt2.Rows[j][col + 2].ToString().Trim();
                                dr2["TH_TTL"] = dt2.Rows[j][col + 3].ToString().Length > 10 ? String.Empty : dt2.Rows[j][col + 3].ToString().Trim();
                            }                          
                            flag = false;
                            dt3.Rows.Add(dr2);
                        }
                    }
                }
                DataList dlst1 = e.Item.FindControl("dtSub_msc") as DataList;
                dlst1.DataSource = dt3;
                dlst1.DataBind();

                // Heading rows are not excluded here, so the total comes from whichever row the
                // database returns first.
                strsql = "SELECT TOP 1 GRANDTOTAL, REMARKS FROM STUDENT_EXAM_MSC_TB WHERE S_REGNO='" + SafeSql(txtRegNo.Text.Trim()) + "' AND EXAM_ID='" + EXAMID + "'";
                dt2 = objgen.execute_dataset("Grandtotal", strsql).Tables[0];

                DataTable dt4 = new DataTable();
                dt4.Columns.Add("GTTL", typeof(String));
                dt4.Columns.Add("REMARKS", typeof(String));
                DataRow dr4 = dt4.NewRow();
                dr4["GTTL"] = dt2.Rows[0]["GRANDTOTAL"].ToString();
                dr4["REMARKS"] = dt2.Rows[0]["REMARKS"].ToString();

                dt4.Rows.Add(dr4);
                DataList dlst2 = e.Item.FindControl("dtmsc_gtl") as DataList;
                dlst2.DataSource = dt4;
                dlst2.DataBind();
            }
            catch (Exception)
            {
                ScriptManager.RegisterClientScriptBlock(this, this.GetType(), "alertMessage", "alert('Student Record Not Found')", true);
            }
        }
        /// <summary>
        /// The same parsing over C1..C33, with limits 26 and 29 so that col+6 and col+3 stay at or
        /// below index 32. Unlike BSC and MSC, rows are not filtered on S_NAME, and there is no try
        /// block, so errors reach the catch in BINDEXAM_BPT through DataBind.
        /// </summary>
        protected void dtbpt_ItemDataBound(object sender, DataListItemEventArgs e)
        {
            DataRowView drv = e.Item.DataItem as DataRowView;
            string EXAMID = drv["EXAM_ID"].ToString();
            strsql = "SELECT C1, C2, C3, C4, C5, C6, C7, C8, C9, C10, C11, C12, C13, C14, C15, C16, C17, C18, C19, C20, C21, C22, C23, C24, C25, C26, C27, C28, C29, C30,C31,C32,C33 FROM STUDENT_EXAM_BPT_TB WHERE S_REGNO='" + SafeSql(txtRegNo.Text.Trim()) + "' AND EXAM_ID='" + EXAMID + "'";
            dt2 = objgen.execute_dataset("STUDENT_DETAILS", strsql).Tables[0];

            DataTable dt3 = new DataTable();
            dt3.Columns.Add("SUBJECT", typeof(String));
            dt3.Columns.Add("TH", typeof(String));
            dt3.Columns.Add("TH_I", typeof(String));
            dt3.Columns.Add("TH_TTL", typeof(String));
            dt3.Columns.Add("PRA", typeof(String));
            dt3.Columns.Add("PRA_I", typeof(String));
            dt3.Columns.Add("PRA_TTL", typeof(String));
            DataRow dr2 = null;
            bool flag = false;
            for (int j = 0; j < dt2.Rows.Count; j++)
            {
                for (int col = 0; col < dt2.Columns.Count; col++)
                {
                    if (dt2.Rows[j][col].ToString().Length > 10)
                    {
                        dr2 = dt3.NewRow();
                        flag = true;
                    }
                    if (flag == true)
                    {
                        // Here the column after the subject fills TH rather than UM, matching the
                        // BPT template's column names.
                        if (col <= 26)
                        {
                            dr2["SUBJECT"] = dt2.Rows[j][col].ToString().Trim();
                            dr2["TH"] = dt2.Rows[j][col + 1].ToString().Trim();
                            dr2["TH_I"] = dt2.Rows[j][col + 2].ToString().Trim();
                            dr2["TH_TTL"] = dt2.Rows[j][col + 3].ToString().Trim();
                            bool noPractical = dt2.Rows[j][col + 4].ToString().Length > 10;
                            if (noPractical)
                            {
                                dr2["PRA"] = dr2["PRA_I"] = dr2["PRA_TTL"] = "";
                            }
                            else
                            {
                                dr2["PRA"] = dt2.Rows[j][col + 4].ToString().Trim();
                                dr2["PRA_I"] = dt2.Rows[j][col + 5].ToString().Trim();
                                dr2["PRA_TTL"] = dt2.Rows[j][col + 6].ToString().Trim();
                            }
                        }
                        else if (col <= 29)
                        {
                            dr2["SUBJECT"] = dt2.Rows[j][col].ToString();
                            dr2["TH"] = dt2.Rows[j][col + 1].ToString().Length > 10 ? String.Empty : dt2.Rows[j][col + 1].ToString();
                            dr2["TH_I"] = dt2.Rows[j][col + 2].ToString().Length > 10 ? String.Empty : dt2.Rows[j][col + 2].ToString();
                            dr2["TH_TTL"] = dt2.Rows[j][col + 3].ToString().Length > 10 ? String.Empty : dt2.Rows[j][col + 3].ToString();                         
                        }
                        flag = false;
                        dt3.Rows.Add(dr2);
                    }
                }
            }
            DataList dlst1 = e.Item.FindControl("dtSub_bpt") as DataList;
            dlst1.DataSource = dt3;
            dlst1.DataBind();

            strsql = "SELECT TOP 1 GRANDTOTAL, REMARKS FROM STUDENT_EXAM_BPT_TB WHERE S_REGNO='" + SafeSql(txtRegNo.Text.Trim()) + "' AND EXAM_ID='" + EXAMID + "'";
            dt2 = objgen.execute_dataset("Grandtotal", strsql).Tables[0];

            DataTable dt4 = new DataTable();
            dt4.Columns.Add("GTTL", typeof(String));
            dt4.Columns.Add("REMARKS", typeof(String));
            DataRow dr4 = dt4.NewRow();
            dr4["GTTL"] = dt2.Rows[0]["GRANDTOTAL"].ToString();
            dr4["REMARKS"] = dt2.Rows[0]["REMARKS"].ToString();

            dt4.Rows.Add(dr4);
            DataList dlst2 = e.Item.FindControl("dtbpt_gtl") as DataList;
            dlst2.DataSource = dt4;
            dlst2.DataBind();
        }
        /// <summary>
        /// The same parsing over C1..C14, with limits 7 and 10 keeping col+6 and col+3 at or below
        /// index 13. After the subjects, one DISSERTATION row is appended from a separate query.
        /// </summary>
        protected void dtmpt_ItemDataBound(object sender, DataListItemEventArgs e)
        {

            DataRowView drv = e.Item.DataItem as DataRowView;
            string EXAMID = drv["EXAM_ID"].ToString();
            strsql = "SELECT C1, C2, C3, C4, C5, C6, C7, C8, C9, C10, C11, C12, C13, C14 FROM STUDENT_EXAM_MPT_TB WHERE S_REGNO='" + SafeSql(txtRegNo.Text.Trim()) + "' AND EXAM_ID='" + EXAMID + "'";

            dt2 = objgen.execute_dataset("STUDENT_DETAILS", strsql).Tables[0];

            DataTable dt3 = new DataTable();
            dt3.Columns.Add("SUBJECT", typeof(String));
            dt3.Columns.Add("TH", typeof(String));
            dt3.Columns.Add("TH_I", typeof(String));
            dt3.Columns.Add("TH_TTL", typeof(String));
            dt3.Columns.Add("PRA", typeof(String));
            dt3.Columns.Add("PRA_I", typeof(String));
            dt3.Columns.Add("PRA_TTL", typeof(String));
            DataRow dr2 = null;
            bool flag = false;
            for (int j = 0; j < dt2.Rows.Count; j++)
            {
                for (int col = 0; col < dt2.Columns.Count; col++)
                {
                    if (dt2.Rows[j][col].ToString().Length > 10)
                    {
                        dr2 = dt3.NewRow();
                        flag = true;
                    }
                    if (flag == true)
                    {
                        if (col <= 7)
                        {
                            dr2["SUBJECT"] = dt2.Rows[j][col].ToString().Trim();
                            dr2["TH"] = dt2.Rows[j][col + 1].ToString().Trim();
                            dr2["TH_I"] = dt2.Rows[j][col + 2].ToString().Trim();
                            dr2["TH_TTL"] = dt2.Rows[j][col + 3].ToString().Trim();
                            bool noPractical = dt2.Rows[j][col + 4].ToString().Length > 10;
                            if (noPractical)
                            {
                                dr2["PRA"] = dr2["PRA_I"] = dr2["PRA_TTL"] = "";
                            }
                            else
                            {
                                dr2["PRA"] = dt2.Rows[j][col + 4].ToString().Trim();
                                dr2["PRA_I"] = dt2.Rows[j][col + 5].ToString().Trim();
                                dr2["PRA_TTL"] = dt2.Rows[j][col + 6].ToString().Trim();
                            }
                        }
                        else if (col <= 10)
                        {
                            dr2["SUBJECT"] = dt2.Rows[j][col].ToString();
                            dr2["TH"] = dt2.Rows[j][col + 1].ToString().Length > 10 ? String.Empty : dt2.Rows[j][col + 1].ToString();
                            dr2["TH_I"] = dt2.Rows[j][col + 2].ToString().Length > 10 ? String.Empty : dt2.Rows[j][col + 2].ToString();
                            dr2["TH_TTL"] = dt2.Rows[j][col + 3].ToString().Length > 10 ? String.Empty : dt2.Rows[j][col + 3].ToString();                           
                        }
                        flag = false;
                        dt3.Rows.Add(dr2);
                    }
                }
            }

            // Runs once per exam item after the subject loop, so the dissertation row is always
            // the last row of dt3.
            strsql = "SELECT DISSERTATION FROM STUDENT_EXAM_MPT_TB WHERE S_REGNO='" + SafeSql(txtRegNo.Text.Trim()) + "' AND EXAM_ID='" + EXAMID + "'";
            dt2 = objgen.execute_dataset("STUDENT_DETAILS", strsql).Tables[0];
            // True whenever any MPT row exists for this number and exam, so the row is added even
            // when the DISSERTATION value is empty.
            if (dt2.Rows.Count > 0)
            {
                dr2 = dt3.NewRow();
                dr2["SUBJECT"] = "DISSERTATION";
                // The raw cell object is stored in the TH column. A DBNull there shows as an empty
                // field in the list.
                dr2["TH"] = dt2.Rows[0]["DISSERTATION"];
                dr2["TH_I"] = dr2["TH_TTL"] = "";
                dr2["PRA"] = dr2["PRA_I"] = dr2["PRA_TTL"] = "";
               
                dt3.Rows.Add(dr2);
            }

            DataList dlst1 = e.Item.FindControl("dtSub_mpt") as DataList;
            dlst1.DataSource = dt3;
            dlst1.DataBind();

            strsql = "SELECT TOP 1 GRANDTOTAL, REMARKS FROM STUDENT_EXAM_MPT_TB WHERE S_REGNO='" + SafeSql(txtRegNo.Text.Trim()) + "' AND EXAM_ID='" + EXAMID + "'";
            dt2 = objgen.execute_dataset("Grandtotal", strsql).Tables[0];

            DataTable dt4 = new DataTable();
            dt4.Columns.Add("GTTL", typeof(String));
            dt4.Columns.Add("REMARKS", typeof(String));
            DataRow dr4 = dt4.NewRow();
            dr4["GTTL"] = dt2.Rows[0]["GRANDTOTAL"].ToString();
            dr4["REMARKS"] = dt2.Rows[0]["REMARKS"].ToString();

            dt4.Rows.Add(dr4);
            DataList dlst2 = e.Item.FindControl("dtmpt_gtl") as DataList;
            dlst2.DataSource = dt4;
            dlst2.DataBind();
        }
        /// <summary>
        /// Same flow as BINDEXAM_BSC for the HUMBIO table, which serves all seven course codes
        /// grouped in btnshow_ServerClick.
        /// </summary>
        void BINDEXAM_HUMBIO()
        {
            try
            {
                strsql = "SELECT DISTINCT(STUDENT_EXAM_HUMBIO_TB.EXAM_ID),  EXAM_NAME,S_REGNO,S_NAME,EXAM_INS,EXAM_COURSE,EXAM_BATCH from STUDENT_EXAM_HUMBIO_TB INNER JOIN STUDENT_EXAM_MASTER ON STUDENT_EXAM_HUMBIO_TB.EXAM_ID = STUDENT_EXAM_MASTER.EXAM_ID  where S_REGNO='" + SafeSql(txtRegNo.Text.Trim()) + "'";

                dt = objgen.execute_dataset("STUDENT_HUMBIO_MASTER", strsql).Tables[0];
                if (dt.Rows.Count > 0)
                { 
                    dthumbio.DataSource = dt;
                    dthumbio.DataBind();

                    divShow("HUMBIO");
                    lbreg.Text = dt.Rows[0]["S_REGNO"].ToString();
                    lbname.Text = dt.Rows[0]["S_NAME"].ToString();
                    lbbatch.Text = objgen.execute_dataset("BATCH", "SELECT distinct(BNAME) FROM STUDENT_EXAM_MASTER INNER JOIN STUDENT_EXAM_BATCH ON BID=EXAM_BATCH  where EXAM_BATCH='" + dt.Rows[0]["EXAM_BATCH"].ToString() + "'").Tables[0].Rows[0]["BNAME"].ToString();
                    lbcrs.Text = objgen.execute_dataset("COURSE", "SELECT distinct(CDISPNAME) FROM STUDENT_EXAM_MASTER INNER JOIN STUDENT_EXAM_COURSE ON CID=EXAM_COURSE  where EXAM_COURSE='" + dt.Rows[0]["EXAM_COURSE"].ToString() + "'").Tables[0].Rows[0]["CDISPNAME"].ToString();
                }
                else
                {
                    lberrmsg.Text = HttpUtility.HtmlEncode(txtRegNo.Text);
                    divShow("ALL");
                }
            }
            catch (Exception ex)
            {
                ScriptManager.RegisterClientScriptBlock(this, this.GetType(), "alertMessage", "alert('Unable to show Student Result due to " + HttpUtility.JavaScriptStringEncode(ex.Message) + "')", true);
            }
        }
        /// <summary>
        /// Binds S_SEM, the twelve CD_n/GR_n pairs and the CD, GPA, CGPA, TCD, NF, TNF and RESULT
        /// columns straight into the nested list. This is done for each semester row of the exam,
        /// with no reshaping.
        /// </summary>
        protected void dthumbio_ItemDataBound(object sender, DataListItemEventArgs e)
        {
            try
            {
                DataRowView drv = e.Item.DataItem as DataRowView;
                string EXAMID = drv["EXAM_ID"].ToString();
                strsql = "SELECT S_SEM,  CD_1 , GR_1,  CD_2 , GR_2,  CD_3, GR_3,   CD_4, GR_4,  CD_5  , GR_5,   CD_6, GR_6,  CD_7 , GR_7,  CD_8, GR_8,  CD_9  , GR_9,  CD_10, GR_10,  CD_11  , GR_11,   CD_12, GR_12, CD, GPA, CGPA, TCD, NF, TNF, RESULT FROM STUDENT_EXAM_HUMBIO_TB WHERE S_REGNO='" + SafeSql(txtRegNo.Text.Trim()) + "' AND EXAM_ID='" + EXAMID + "'";
                dt2 = objgen.execute_dataset("STUDENT_DETAILS", strsql).Tables[0];

                DataList dlst1 = e.Item.FindControl("dtSub_humbio") as DataList;
                dlst1.DataSource = dt2;
                dlst1.DataBind();
            }
            catch (Exception ex)
            {
                ScriptManager.RegisterClientScriptBlock(this, this.GetType(), "alertMessage", "alert('Unable to show Student Result due to " + HttpUtility.JavaScriptStringEncode(ex.Message) + "')", true);
            }
        }
       

        /// <summary>
        /// Switches the button captions and shows the second button only for the HUMBIO course
        /// codes, which must match the list in btnshow_ServerClick.
        /// </summary>
        protected void ddlcourse_SelectedIndexChanged(object sender, EventArgs e)
        {
            switch (ddlcourse.SelectedValue)
            {
                case "C03":
                case "C04":
                case "C09":
                case "C10":
                case "C11":
                case "C14":
                case "C15":
                    btnshow.InnerText = "View CGPA";
                    btnresult.InnerText = "View Result";
                    btnresult.Visible = true;
                    break;
                default:
                    btnshow.InnerText = "View Result";
                    btnresult.Visible = false;
                    break;
            }
            // Clearing the number and hiding the results stops an old result from staying on
            // screen next to a new course choice. The captcha flag in session is left untouched.
            divExam.Visible = false;
            txtRegNo.Text = "";
        }

        /// <summary>
        /// The second search path, shown only for the HUMBIO courses. It also consumes the captcha
        /// flag first, but it does not check the dropdown index.
        /// </summary>
        protected void btnresult_ServerClick(object sender, EventArgs e)
        {
            if (!CaptchaPassed())
            {
                return;
            }
            try
            {
                // Filters on the registration number only, not the selected course. The course
                // label is taken from the first returned row's EXAM_COURSE instead.
                strsql = @"  SELECT DISTINCT(STUDENT_EXAM_SUB_DETAIL.EXAM_ID),  EXAM_NAME,REGNO,EXAM_COURSE from STUDENT_EXAM_SUB_DETAIL INNER JOIN STUDENT_EXAM_SUB_MASTER
                        ON STUDENT_EXAM_SUB_DETAIL.EXAM_ID = STUDENT_EXAM_SUB_MASTER.EXAM_ID WHERE REGNO = '" + SafeSql(txtRegNo.Text.Trim()) + "'";
                dt = objgen.execute_dataset("STUDENT_EXAM_SUB_MASTER", strsql).Tables[0];
                if (dt.Rows.Count > 0)
                {
                    dtSubj.DataSource = dt;
                    dtSubj.DataBind();
                    divShow("SubjectWise");
                    lbreg.Text = dt.Rows[0]["REGNO"].ToString();
                    // The name is looked up in the HUMBIO table by the number from the first row.
                    // If no row is found, the name is "" and the name block is hidden.
                    DataTable dtName = objgen.execute_dataset("NAME", "SELECT S_NAME FROM STUDENT_EXAM_HUMBIO_TB WHERE S_REGNO='" + dt.Rows[0]["REGNO"].ToString() + "'").Tables[0];
                    lbname.Text = dtName.Rows.Count>0? dtName.Rows[0]["S_NAME"].ToString():"";
                    if(lbname.Text=="")
                    {
                        divSname.Visible = false;
                    }
                    else
                    {
                        divSname.Visible = true; 
                    }
                    lbcrs.Text = objgen.execute_dataset("COURSE", "SELECT distinct(CDISPNAME) FROM STUDENT_EXAM_SUB_MASTER INNER JOIN STUDENT_EXAM_COURSE ON CID=EXAM_COURSE  where EXAM_COURSE='" + dt.Rows[0]["EXAM_COURSE"].ToString() + "'").Tables[0].Rows[0]["CDISPNAME"].ToString();
                    // Logging happens only on this found path, so a not-found search from this
                    // button writes no log row.
                    Search_Record();
                }
                else
                {
                    lberrmsg.Text = HttpUtility.HtmlEncode(txtRegNo.Text);
                    divShow("ALL");
                }
            }
            catch (Exception ex)
            {
                ScriptManager.RegisterClientScriptBlock(this, this.GetType(), "alertMessage", "alert('Unable to show Student Result due to " + HttpUtility.JavaScriptStringEncode(ex.Message) + "')", true);
            }
        }

        /// <summary>
        /// Binds every STUDENT_EXAM_SUB_DETAIL row for this number and exam unchanged into the
        /// nested list.
        /// </summary>
        protected void dtSubj_ItemDataBound(object sender, DataListItemEventArgs e)
        {
            try
            {
                DataRowView drv = e.Item.DataItem as DataRowView;
                string EXAMID = drv["EXAM_ID"].ToString();
                strsql = "SELECT * FROM STUDENT_EXAM_SUB_DETAIL WHERE REGNO='" + SafeSql(txtRegNo.Text.Trim()) + "' AND EXAM_ID='" + EXAMID + "'";
                dt2 = objgen.execute_dataset("STUDENT_DETAILS", strsql).Tables[0];

                DataList DlstSem = e.Item.FindControl("dtSub_subj") as DataList;
                DlstSem.DataSource = dt2;
                DlstSem.DataBind();
            }
            catch (Exception ex)
            {
                ScriptManager.RegisterClientScriptBlock(this, this.GetType(), "alertMessage", "alert('Unable to show Student Result due to " + HttpUtility.JavaScriptStringEncode(ex.Message) + "')", true);
            }
        }
        /// <summary>
        /// Makes at most one result panel visible. Every named case shows divExam and hides
        /// divError. Any other value, including the "ALL" that callers pass, hides every panel and
        /// divExam and shows the error panel. A new course needs its own case here, with its div
        /// added to every other case.
        /// </summary>
        void divShow(string v)
        {
            switch (v)
            {
                case "MBBS":
                    divmbbs.Visible = true;
                    divmdms.Visible = false;
                    divbsc.Visible = false;
                    divmsc.Visible = false;
                    divbpt.Visible = false;
                    divmpt.Visible = false;
                    divhumbio.Visible = false; divsubjectwise.Visible = false;
                    divExam.Visible = true;
                    divError.Visible = false;
                    break;
                case "MDMS":
                    divmbbs.Visible = false;
                    divmdms.Visible = true;
                    divbsc.Visible = false;
                    divmsc.Visible = false;
                    divbpt.Visible = false;
                    divmpt.Visible = false;
                    divhumbio.Visible = false; divsubjectwise.Visible = false;
                    divExam.Visible = true;
                    divError.Visible = false;
                    break;
                case "BSC":
                    divmbbs.Visible = false;
                    divmdms.Visible = false;
                    divbsc.Visible = true;
                    divmsc.Visible = false;
                    divbpt.Visible = false;
                    divmpt.Visible = false;
                    divhumbio.Visible = false; divsubjectwise.Visible = false;
                    divExam.Visible = true;
                    divError.Visible = false;
                    break;
                case "MSC":
                    divmbbs.Visible = false;
                    divmdms.Visible = false;
                    divbsc.Visible = false;
                    divmsc.Visible = true;
                    divbpt.Visible = false;
                    divmpt.Visible = false;
                    divhumbio.Visible = false; divsubjectwise.Visible = false;
                    divExam.Visible = true;
                    divError.Visible = false;
                    break;
                case "BPT":
                    divmbbs.Visible = false;
                    divmdms.Visible = false;
                    divbsc.Visible = false;
                    divmsc.Visible = false;
                    divbpt.Visible = true;
                    divmpt.Visible = false;
                    divhumbio.Visible = false; divsubjectwise.Visible = false;
                    divExam.Visible = true;
                    divError.Visible = false;
                    break;
                case "MPT":
                    divmbbs.Visible = false;
                    divmdms.Visible = false;
                    divbsc.Visible = false;
                    divmsc.Visible = false;
                    divbpt.Visible = false;
                    divmpt.Visible = true;
                    divhumbio.Visible = false; divsubjectwise.Visible = false;
                    divExam.Visible = true;
                    divError.Visible = false;
                    break;
                case "HUMBIO":
                    divmbbs.Visible = false;
                    divmdms.Visible = false;
                    divbsc.Visible = false;
                    divmsc.Visible = false;
                    divbpt.Visible = false;
                    divmpt.Visible = false;
                    divhumbio.Visible = true; divsubjectwise.Visible = false;
                    divExam.Visible = true;
                    divError.Visible = false;
                    break;
                    // This case sets the same flags as the others but in a different order; the
                    // order of assignment makes no difference.
                    case "SubjectWise":
                    divmbbs.Visible = false;
                    divmdms.Visible = false;
                    divbsc.Visible = false;
                    divmsc.Visible = false;
                    divbpt.Visible = false;
                    divmpt.Visible = false;
                    divhumbio.Visible = false;
                    divExam.Visible = true;
                    divError.Visible = false;
                    divsubjectwise.Visible = true;
                    break;
                default:
                    divmbbs.Visible = false;
                    divmdms.Visible = false;
                    divbsc.Visible = false;
                    divmsc.Visible = false;
                    divbpt.Visible = false;
                    divmpt.Visible = false;
                    divhumbio.Visible = false; divsubjectwise.Visible = false;
                    divExam.Visible = false;
                    divError.Visible = true;
                    break;
            }
        }
        /// <summary>
        /// Writes one log row with the client address, the trimmed registration number, the course
        /// display text and the database time. Any error is ignored, so a failed insert does not
        /// change what the user sees.
        /// </summary>
        void Search_Record()
        {
            try
            {
                ipad = getipadd();
                // "::1" is the IPv6 loopback address, so requests from the same machine are logged
                // as "localhost".
                ipad = ipad == "::1" ? "localhost" : ipad;
                // SelectedItem.Text records the course name as shown in the list, not the CID
                // value.
                strsql = "INSERT INTO STUDENT_SEARCH_RECORD(USE_IP,USE_REGNO,USE_COURSE,USE_DATETIME) " +
                "VALUES('" + SafeSql(ipad) + "','" + SafeSql(txtRegNo.Text.Trim()) + "','" + SafeSql(ddlcourse.SelectedItem.Text) + "',GETDATE())";
                objgen.execute_non_query(strsql);
            }
            catch (Exception)
            { }
        }
        /// <summary>
        /// Written by getipadd and then overwritten in Search_Record with the mapped value, so it
        /// holds the last address looked up on this page instance.
        /// </summary>
        string ipad;
        string getipadd()
        {
            // X-Forwarded-For takes precedence when present and is stored whole, so a header
            // listing several addresses is logged as one comma-separated string. REMOTE_ADDR is
            // used only when the header is missing or empty.
            ipad = Request.ServerVariables["HTTP_X_FORWARDED_FOR"];

            if (string.IsNullOrEmpty(ipad))
            {
                ipad = Request.ServerVariables["REMOTE_ADDR"];
            }
            return ipad;
        }


    }
}
