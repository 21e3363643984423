/*
 * Fills ASP.NET list and grid controls from SQL query results obtained through the DBFunctions
 * instance in objGenFun. Each list-style method clears the control, reads every row of a
 * SqlDataReader, copies the named text and value columns into one ListItem per row, and closes the
 * reader in a finally block even if the loop throws. The drop-down variants differ only in how a
 * leading or default item is added. The grid methods bind a whole DataSet instead of reading row
 * by row.
 */
using System.Data;
using System.Web;
using System.Web.UI.WebControls;
using System.Data.SqlClient;
using VelviRa;

public class FillControl
{
    /// <summary>
    /// One DBFunctions instance is shared by all calls on this object.
    /// </summary>
    DBFunctions objGenFun = new DBFunctions();
	public FillControl()
	{
	}

    public void FillList(ListBox lstBox, string strSql, string strText, string strValue)
    {
        // Clearing first means a repeated call, such as on a postback, replaces the items instead
        // of appending a second copy.
        lstBox.Items.Clear();

        ListItem lstItem;
        SqlDataReader rdr = objGenFun.dtrBindData(strSql);
        try
        {
            while (rdr.Read())
            {
                lstItem = new ListItem();
                // Columns are looked up by name, so strText and strValue must match columns in the
                // query's result. A database NULL becomes an empty string through DBNull.ToString.
                lstItem.Text = rdr[strText].ToString();
                lstItem.Value = rdr[strValue].ToString();
                lstBox.Items.Add(lstItem);
            }
        }
        finally
        {
            rdr.Close();
        }
    }

    public void FillCheckList(CheckBoxList lstBox, string strSql, string strText, string strValue)
    {
        lstBox.Items.Clear();

        ListItem lstItem;
        SqlDataReader rdr = objGenFun.dtrBindData(strSql);
        try
        {
            while (rdr.Read())
            {
                lstItem = new ListItem();
                lstItem.Text = rdr[strText].ToString();
                lstItem.Value = rdr[strValue].ToString();
                lstBox.Items.Add(lstItem);
            }
        }
        finally
        {
            rdr.Close();
        }
    }


    public void FillDropdownList(DropDownList ddl, string strSql, string strText, string strValue)
    {
        ddl.Items.Clear();
        // The prompt is added before the rows, so it lands at index 0 with text and value both
        // "Select". With three rows the list ends with four items.
        ddl.Items.Add("Select");
        
        ListItem lstItem;
        SqlDataReader rdr = objGenFun.dtrBindData(strSql);
        try
        {
            while (rdr.Read())
            {
                lstItem = new ListItem();
                lstItem.Text = rdr[strText].ToString();
                lstItem.Value = rdr[strValue].ToString();
                ddl.Items.Add(lstItem);
            }
        }
        finally
        {
            rdr.Close();
        }
    }

    public void FillDropdownList(DropDownList ddl, string strSql, string strText, string strValue, int defIndex, string defText, string defValue)
    {
        ddl.Items.Clear();

        ListItem lstItem;
        SqlDataReader rdr = objGenFun.dtrBindData(strSql);
        try
        {
            while (rdr.Read())
            {
                lstItem = new ListItem();
                lstItem.Text = rdr[strText].ToString();
                lstItem.Value = rdr[strValue].ToString();
                ddl.Items.Add(lstItem);
            }
            // The default is inserted after all rows are read, so defIndex may range from 0 up to
            // the row count. With three rows and defIndex 0, the default sits first and the rows
            // move to indexes 1 to 3. An out-of-range index throws, but the finally block still
            // closes the reader.
            ddl.Items.Insert(defIndex, new ListItem(defText, defValue));
        }
        finally
        {
            rdr.Close();
        }
    }

    public void FillDropdownListNew(DropDownList ddl, string strSql, string strText, string strValue, string strFirstVal)
    {
        ddl.Items.Clear();

        // An empty strFirstVal means no leading item is added.
        if (strFirstVal != "")
        {
            ddl.Items.Add(strFirstVal);
        }

        ListItem lstItem;
        SqlDataReader rdr = objGenFun.dtrBindData(strSql);
        try
        {
            while (rdr.Read())
            {
                lstItem = new ListItem();
                lstItem.Text = rdr[strText].ToString();
                lstItem.Value = rdr[strValue].ToString();
                ddl.Items.Add(lstItem);
            }
        }
        finally
        {
            rdr.Close();
        }
    }

    public void FillDropdownTableFunc(DropDownList ddl, SqlCommand cmd, string strSql, string strText, string strValue, int defIndex, string defText, string defValue)
    {
        ddl.Items.Clear();

        ListItem lstItem;
        // Here the caller supplies the SqlCommand, which is passed on together with strSql.
        SqlDataReader rdr = objGenFun.dtrBindDataFromTableFunc(cmd, strSql);
        try
        {
            while (rdr.Read())
            {
                lstItem = new ListItem();
                lstItem.Text = rdr[strText].ToString();
                lstItem.Value = rdr[strValue].ToString();
                ddl.Items.Add(lstItem);
            }
            ddl.Items.Insert(defIndex, new ListItem(defText, defValue));
        }
        finally
        {
            rdr.Close();
        }
    }


    public void FillDataGrid(DataGrid dg, string strSql, string tblName)
    {
        DataSet ds = objGenFun.execute_dataset(tblName, strSql);
        // No DataMember is set, so the grid binds to the DataSet's first table.
        dg.DataSource = ds;
        dg.DataBind();
    }

    public void FillGridView(System.Web.UI.WebControls.GridView gridView, string strSql)
    {
        DataSet ds = objGenFun.execute_dataset("tbl", strSql);
        gridView.DataSource = ds;
        gridView.DataBind();
    }

   
}
