/*
 * Sends a DataSet's first table to the browser as an Excel download. It clears the current
 * response, sets the Excel content type and attachment header, and renders a throwaway GridView
 * bound to that table into HTML. It then writes the markup and ends the response.
 */
using System.Data;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace VelviRa.AppCode
{
    public class GridViewExportUtil
    {
        /// <summary>
        /// sends the first table of the data set to the browser as an Excel file
        /// </summary>
        public static void ExportFromDs(string fileName, DataSet ds)
        {
            HttpResponse response = HttpContext.Current.Response;
            response.Clear();
            response.ContentType = "application/vnd.ms-excel";
            response.AddHeader("Content-Disposition", "attachment; filename=" + fileName);

            GridView grid = new GridView();
            // A data set with no tables makes this index throw before anything is written.
            grid.DataSource = ds.Tables[0];
            grid.DataBind();

            using (StringWriter sw = new StringWriter())
            using (HtmlTextWriter htw = new HtmlTextWriter(sw))
            {
                grid.RenderControl(htw);
                response.Write(sw.ToString());
            }
            // Ending the response here keeps the page's own markup from following the table.
            response.End();
        }
    }
}
