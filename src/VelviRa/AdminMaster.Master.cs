/*
 * Guards each page using this master. Page_Load redirects to the admin login page unless the
 * session holds an ADMIN_ID, and on first load it shows the ID and name in lbuser. Logout blanks
 * the session keys and redirects to the same page.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

namespace VelviRa
{
    public partial class AdminMaster : System.Web.UI.MasterPage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            string loginUrl = null;
            try
            {
                // Convert.ToString turns a missing key into "", so an absent ADMIN_ID and one
                // blanked by logout are both treated as logged out.
                if (Convert.ToString(Session["ADMIN_ID"]) == "")
                {
                    loginUrl = "/Admin/AdminLogin.aspx";
                }
                else if (!IsPostBack)
                {
                    lbuser.Text = Session["ADMIN_ID"].ToString() + " : " + Session["ADMIN_NAME"].ToString();
                }
            }
            catch (Exception)
            {
                //***Catch the error if nothing stored into session
                loginUrl = "../Admin/AdminLogin.aspx";
            }

            // The redirect sits outside the try because Redirect with true ends the response by
            // throwing, which the catch block would otherwise intercept.
            if (loginUrl != null)
            {
                Response.Redirect(loginUrl, true);
            }
        }

        protected void btnlogout_Click(object sender, EventArgs e)
        {
            try
            {
                Session["ADMIN_ID"] = "";
                Session["ADMIN_NAME"] = "";
                Session["EXAM_ID"] = "";

                Response.Redirect("../Admin/AdminLogin.aspx", false);
            }
            catch (Exception)
            {
                //***Catch the error if nothing stored into session
                Response.Redirect("../Admin/AdminLogin.aspx", false);
            }
        }
    }
}
