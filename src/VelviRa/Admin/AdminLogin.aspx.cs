/*
 * Admin sign-in page. The button handler passes the trimmed user ID and the untrimmed password to
 * GetUserDetail. If the first returned table has a row, it stores EMP_CODE and EMP_NAME in session
 * and goes to the dashboard; otherwise it shows an error in lberr.
 */
using System;
using System.Data;
using System.Web.UI;

namespace VelviRa.Admin
{
    public partial class AdminLogin : System.Web.UI.Page
    {
        UserMaster objuser = new UserMaster();
        DataTable dt = new DataTable();

        protected void Page_Load(object sender, EventArgs e)
        {
        }

        protected void btnlogin_ServerClick(object sender, EventArgs e)
        {
            try
            {
                dt = objuser.GetUserDetail(txtuserid.Text.Trim(), txtpass.Text).Tables[0];
                if (dt.Rows.Count > 0)
                {
                    Session["ADMIN_ID"] = dt.Rows[0]["EMP_CODE"].ToString();
                    Session["ADMIN_NAME"] = dt.Rows[0]["EMP_NAME"].ToString();
                    // Passing false lets the handler finish normally, instead of ending the
                    // request by aborting the thread.
                    Response.Redirect("../Admin/Dashboard.aspx", false);
                }
                else
                {
                    lberr.Text = "Invalid User ID or Password.";
                }
            }
            catch (Exception)
            {
                // Any exception, including one from the lookup, gives only this generic text, and
                // the exception itself is neither shown nor kept.
                lberr.Text = "Unable to login. Please try again.";
            }
        }
    }
}
