/*
 * Wraps ADO.NET access to the SQL Server database named by the "conStr" connection string, and
 * adds helpers for generating IDs, formatting the current date and time, spelling amounts in words
 * and checking page rights. Almost every method first calls Conn_Str or Conn_Open, which builds a
 * new connection in the shared conGen field, so each call replaces the connection object of the
 * previous one. Most raw-SQL methods run SET DATEFORMAT DMY on the open connection before the real
 * statement, because the setting lasts only for that session. Methods that return a SqlDataReader
 * open it with CommandBehavior.CloseConnection, so the caller closing the reader is what closes
 * the connection. Session values EMP_CODE and LOGIN_ID are read from the current HttpContext.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.Sql;
using System.Data.SqlClient;
using System.Configuration;
using System.Globalization;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Text.RegularExpressions;

namespace VelviRa
{
    /// <summary>
    /// Calls on one instance share conGen and cmdGen, and each later call overwrites them, so a
    /// method that runs while an earlier reader is still open works on a new connection.
    /// </summary>
    class DBFunctions
    {
        /// <summary>
        /// Rebuilt by Conn_Str at the start of almost every method; Conn_Close closes and disposes
        /// whichever connection it holds at that moment.
        /// </summary>
        SqlConnection conGen;
        SqlCommand cmdGen;

        public System.Globalization.CultureInfo ruRU = new System.Globalization.CultureInfo("ru-RU");

        public DBFunctions()
        {
        }

        /// <summary>
        /// Each call creates a fresh, closed connection and drops the reference to the previous one
        /// without closing it. If no "conStr" entry exists, the indexer yields null and the
        /// property access throws.
        /// </summary>
        public void Conn_Str()
        {
            conGen = new SqlConnection(ConfigurationManager.ConnectionStrings["conStr"].ConnectionString);
        }

        /// <summary>
        /// Because Conn_Str has just created a closed connection, the state check always passes and
        /// the connection is opened.
        /// </summary>
        public void Conn_Open()
        {
            Conn_Str();
            if (conGen.State != ConnectionState.Open)
            {
                conGen.Open();
            }
        }

        /// <summary>
        /// Disposes only when the connection is not already closed; one that is already closed is
        /// left undisposed.
        /// </summary>
        public void Conn_Close()
        {
            if (conGen.State != ConnectionState.Closed)
            {
                conGen.Close();
                conGen.Dispose();
            }
        }

        /// <summary>
        /// returns IDENTITY of last inserted rows
        /// </summary>
        /// <param name="cmdText">
        /// name of stored procedure
        /// </param>
        /// <returns>
        /// return int
        /// </returns>
        public int execute_SP_RET_IDENTITY(string cmdText)
        {
            // The stored procedure must declare an int OUTPUT parameter named exactly @myIDENTITY.
            // Any failure, including an exception raised inside the procedure, returns -1, so
            // callers cannot tell an error apart from the procedure itself setting -1.
            Conn_Str();
            int myIDENTITY;
            // Create a SqlCommand to represent the stored procedure.
            SqlCommand myCommand = new SqlCommand();
            // Create a SqlParameter and set the DIRECTION = Parameter: OUT for the IDENTITY value.
            SqlParameter parameterIDENTITY = new SqlParameter("@myIDENTITY", SqlDbType.Int);
            parameterIDENTITY.Direction = ParameterDirection.Output;
            // Add Parameters to SqlCommand
            myCommand.CommandText = cmdText;
            myCommand.CommandType = CommandType.StoredProcedure;
            myCommand.Connection = conGen;
            myCommand.Parameters.Add(parameterIDENTITY);
            try
            {
                // Execute the procedure.
                myCommand.Connection.Open();
                myCommand.ExecuteNonQuery();
                // If the procedure leaves the output as NULL, the value is DBNull and this cast
                // throws, which routes to the catch and returns -1.
                myIDENTITY = (int)parameterIDENTITY.Value;
                myCommand.Connection.Close();
                return (myIDENTITY);
            }
            catch
            {
                // The connection is closed on the error path too, because the open connection is
                // not otherwise released.
                myCommand.Connection.Close();
                return (-1);
            }
        }

        /// <summary>
        /// EXECUTES STORED PROCEDURE WITH ALL SPECIFIED PARAMETERS
        /// </summary>
        /// <param name="cmdText"></param>
        /// <param name="cmd"></param>
        public void execute_SP(string cmdText, SqlCommand cmd)
        {
            // The caller builds cmd and adds its parameters; this method only attaches the
            // procedure name, a new connection and the command type, then runs it. There is no try
            // block, so an exception from ExecuteNonQuery reaches the caller directly.
            Conn_Str();
            cmd.CommandText = cmdText;
            cmd.Connection = conGen;
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Connection.Open();
            cmd.ExecuteNonQuery();
            cmd.Connection.Close();
        }
        /// <summary>
        /// EXECUTES STORED PROCEDURE WITH ALL SPECIFIED PARAMETERS
        /// </summary>
        /// <param name="cmdText"></param>
        /// <param name="cmd"></param>
        /// <returns></returns>
        public int execute_SP_New(string cmdText, SqlCommand cmd)
        {
            // Returns ExecuteNonQuery's count of affected rows. This is -1 when the procedure runs
            // with SET NOCOUNT ON or performs no insert, update or delete.
            int n = 0;
            Conn_Str();
            cmd.CommandText = cmdText;
            cmd.Connection = conGen;
            cmd.CommandType = CommandType.StoredProcedure;
            // Raises the timeout to 120 seconds from the default of 30, for procedures that run
            // long.
            cmd.CommandTimeout = 120;
            cmd.Connection.Open();
            n = cmd.ExecuteNonQuery();
            cmd.Connection.Close();
            return n;
        }

        /// <summary>
        /// delete/update/insert records
        /// </summary>
        /// <param name="strsql"></param> 
        /// <returns></returns>
        public int execute_non_query(string strSql)
        {
            // Runs one raw SQL text (insert, update or delete) and returns its affected-row count.
            // The finally block closes the connection even when a statement throws.
            int n = 0;
            Conn_Open();
            try
            {
                // Must run on the same open connection before strSql. With it, a day-first date
                // literal whose first part is above 12 parses as a day instead of failing as an
                // out-of-range month.
                cmdGen = new SqlCommand("SET DATEFORMAT DMY", conGen);
                cmdGen.ExecuteNonQuery();
                cmdGen.Dispose();
                cmdGen = new SqlCommand(strSql, conGen);
                n = cmdGen.ExecuteNonQuery();
                cmdGen.Dispose();
            }
            finally
            {
                Conn_Close();
            }
            return (n);
        }

        /// <summary>
        /// Stores SQL Query In a Table
        /// </summary>
        /// <param name="strsql"></param>
        /// <returns></returns>
        public int save_query(string strsql)
        {
            // Records the given SQL text and the session's EMP_CODE through sp_QUERY_LIST_INSERT,
            // and returns the procedure's affected-row count.
            int n = 0;
            Conn_Str();
            // This local cmdGen hides the field of the same name, so the shared command field is
            // left untouched.
            SqlCommand cmdGen = conGen.CreateCommand();
            cmdGen.CommandType = CommandType.StoredProcedure;
            cmdGen.CommandText = "sp_QUERY_LIST_INSERT";
            cmdGen.Connection.Open();
            cmdGen.Parameters.Add(new SqlParameter("@QUERY_TEXT", SqlDbType.Text));
            cmdGen.Parameters.Add(new SqlParameter("@QUERY_BY", SqlDbType.VarChar, 50));
            cmdGen.Parameters["@QUERY_TEXT"].Value = strsql;
            cmdGen.Parameters["@QUERY_BY"].Value = HttpContext.Current.Session["EMP_CODE"];
            n = cmdGen.ExecuteNonQuery();
            cmdGen.Dispose();
            Conn_Close();
            return (n);
        }

        /// <summary>
        /// returns SqlDataAdepter object 
        /// </summary>
        /// <param name="sqlString"></param>
        /// <returns></returns>
        public SqlDataAdapter dataAdepter(string sqlProc)
        {
            // Returns an adapter whose connection is not opened here. SqlDataAdapter.Fill opens a
            // closed connection itself and closes it again afterwards. Callers add any procedure
            // parameters to SelectCommand before filling.
            Conn_Str();
            SqlDataAdapter dtAdp = new SqlDataAdapter(sqlProc, conGen);
            dtAdp.SelectCommand.CommandType = CommandType.StoredProcedure;
            return (dtAdp);
        }

        /// <summary>
        /// returns SqlDataReader object 
        /// </summary>
        /// <param name="sqlString"></param>
        /// <returns></returns>
        public SqlDataReader dtrBindData(string sqlStr)
        {
            // The connection stays open after return. Only closing the returned reader closes it,
            // through CloseConnection.
            Conn_Open();
            cmdGen = new SqlCommand("SET DATEFORMAT DMY", conGen);
            cmdGen.ExecuteNonQuery();
            cmdGen.Dispose();
            SqlDataReader dtrGen;
            cmdGen = new SqlCommand(sqlStr, conGen);
            dtrGen = cmdGen.ExecuteReader(CommandBehavior.CloseConnection);
            return (dtrGen);
        }

        /// <summary>
        /// returns SqlDataReader object
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="sqlStr"></param>
        /// <returns></returns>
        public SqlDataReader dtrBindDataFromTableFunc(SqlCommand cmd, string sqlStr)
        {
            // Like dtrBindData, but it runs a caller-built command, so values can be passed as
            // parameters. The command type is left as Text, so sqlStr is a query, not a procedure
            // name. CheckRights reads both of its lookups this way.
            Conn_Open();
            cmdGen = new SqlCommand("SET DATEFORMAT DMY", conGen);
            cmdGen.ExecuteNonQuery();
            cmdGen.Dispose();
            SqlDataReader dtrGen;
            cmd.CommandText = sqlStr;
            cmd.Connection = conGen;
            dtrGen = cmd.ExecuteReader(CommandBehavior.CloseConnection);
            return (dtrGen);
        }

        /// <summary>
        /// returns SqlDataReader object for specified procedure and parameters
        /// </summary>
        /// <param name="storedProcedureName"></param>
        /// <param name="Vars"></param>
        /// <returns></returns>
        public SqlDataReader ExecuteSPDataFact(string storedProcedureName, object[] Vars)
        {
            // Returns null on any failure instead of throwing, so callers must check for null
            // before reading.
            try
            {
                Conn_Str();
                SqlCommand Command = conGen.CreateCommand();
                Command.CommandType = CommandType.StoredProcedure;
                Command.CommandText = storedProcedureName;
                // The connection must be open here because DeriveParameters asks the server for
                // the procedure's parameter list.
                Command.Connection.Open();

                // The derived list starts with @RETURN_VALUE, whose direction is ReturnValue, so
                // it is skipped. OUTPUT parameters are reported as InputOutput and do take a
                // value. Example: for a procedure with (@a, @b, @c OUTPUT), Vars[0] goes to @a,
                // Vars[1] to @b and Vars[2] to @c.
                SqlCommandBuilder.DeriveParameters(Command);
                int i = 0;
                foreach (SqlParameter Parameter in Command.Parameters)
                {
                    if (Parameter.Direction == ParameterDirection.Input ||
                    Parameter.Direction == ParameterDirection.InputOutput)
                    {
                        // Vars must hold one entry per input parameter, in declaration order. Too
                        // few entries throws IndexOutOfRangeException, which the catch turns into
                        // null. Extra entries are ignored.
                        Parameter.Value = Vars[i];
                        i++;
                    }
                }

                SqlDataReader res = Command.ExecuteReader(CommandBehavior.CloseConnection);
                return (res);
            }
            catch (Exception)
            {
                // On failure the reader never takes ownership of the connection, so it is closed
                // here explicitly.
                if (conGen != null && conGen.State == ConnectionState.Open)
                {
                    conGen.Close();
                }

                return null;
            }
        }

        /// <summary>
        /// returns dataset
        /// </summary>
        /// <param name="strSql"></param>
        /// <param name="tablename"></param>
        /// <returns></returns>
        public DataSet execute_dataset(string tableName, string strSql)
        {
            // Fills the first result set into a table named tableName. Further result sets from
            // the same batch become tableName1, tableName2 and so on, following the adapter's
            // naming.
            Conn_Open();
            DataSet dsGen = new DataSet();
            try
            {
                cmdGen = new SqlCommand("SET DATEFORMAT DMY", conGen);
                cmdGen.ExecuteNonQuery();
                cmdGen.Dispose();
                SqlDataAdapter dAdp = new SqlDataAdapter(strSql, conGen);
                dAdp.SelectCommand.CommandTimeout = 120;
                // Because the connection is already open, Fill leaves it open; the finally block
                // is what closes it.
                dAdp.Fill(dsGen, tableName);
            }
            finally
            {
                Conn_Close();
            }
            return (dsGen);
        }


        // this method is similar to execute_dataset method only difference is that it does not contain tableName Parameter
        public DataSet execute_dataset2(string strSql)
        {
            // With no name given, the adapter names the tables Table, Table1 and so on.
            Conn_Open();
            DataSet dsGen = new DataSet();
            try
            {
                cmdGen = new SqlCommand("SET DATEFORMAT DMY", conGen);
                cmdGen.ExecuteNonQuery();
                cmdGen.Dispose();
                SqlDataAdapter dAdp = new SqlDataAdapter(strSql, conGen);
                dAdp.SelectCommand.CommandTimeout = 120;
                dAdp.Fill(dsGen);
            }
            finally
            {
                Conn_Close();
            }
            return (dsGen);
        }

        /// <summary>
        /// returns dataset of app module list for menu
        /// </summary>
        /// <param name="strSql"></param>
        /// <param name="tablename"></param>
        /// <returns></returns>
        public DataSet execute_SpMenu()
        {
            // Loads the menu rows for the session's LOGIN_ID through proc_GetMENU_TEST.
            Conn_Str();
            SqlCommand cmdGen = conGen.CreateCommand();
            cmdGen.CommandType = CommandType.StoredProcedure;
            cmdGen.CommandText = "proc_GetMENU_TEST";
            cmdGen.Connection.Open();
            cmdGen.Parameters.Add(new SqlParameter("@LOGIN_ID", SqlDbType.VarChar, 20));
            cmdGen.Parameters["@LOGIN_ID"].Value = HttpContext.Current.Session["LOGIN_ID"];
            // The return sits inside the using block, so the reader, and through CloseConnection
            // its connection, is closed once the DataSet has been built.
            using (SqlDataReader objDR = cmdGen.ExecuteReader(CommandBehavior.CloseConnection))
            {
                return (convertDataReaderToDataSet(objDR));
            }
        }

        /// <summary>
        /// EXECUTES STORED PROCEDURE WITH ALL SPECIFIED PARAMETERS
        /// </summary>
        /// <param name="cmdText"></param>
        /// <param name="cmd"></param>
        public DataSet execute_SP_RETURN_DS(string cmdText, SqlCommand cmd)
        {
            // Same reader-to-DataSet path as execute_SpMenu, but with a procedure name and
            // parameters supplied by the caller.
            Conn_Str();
            cmd.CommandText = cmdText;
            cmd.Connection = conGen;
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Connection.Open();
            using (SqlDataReader objDR = cmd.ExecuteReader(CommandBehavior.CloseConnection))
            {
                return (convertDataReaderToDataSet(objDR));
            }
        }

        /// <summary>
        /// CONVERTS DATA READER TO DATA SET
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        public static DataSet convertDataReaderToDataSet(SqlDataReader reader)
        {
            // Copies every result set of the reader into its own DataTable, in order. The do-while
            // handles the current result set first and then advances with NextResult until none
            // remain.
            DataSet ds = new DataSet();
            do
            {
                // Create new data table
                DataTable schemaTable = reader.GetSchemaTable();
                DataTable dataTable = new DataTable();

                // A null schema table means the current statement returned no row set, as with an
                // UPDATE. That case becomes a one-row table holding RecordsAffected.
                if (schemaTable != null)
                {
                    //A query returning records was executed
                    for (int i = 0; i < schemaTable.Rows.Count; i++)
                    {
                        DataRow datarow = schemaTable.Rows[i];
                        string columnName = (string)datarow["ColumnName"];
                        // Create new DataColumn, set DataType, ColumnName and add to DataTable
                        DataColumn column = new DataColumn(columnName, (Type)datarow["DataType"]);
                        dataTable.Columns.Add(column);
                    }
                    // Add the new DataTable to the DataSet
                    ds.Tables.Add(dataTable);
                    // Fill the DataTable with records from the DataReader
                    while (reader.Read())
                    {
                        DataRow dataRow = dataTable.NewRow();
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            // Values are copied by position, so column order matches the schema
                            // loop above. NULLs arrive as DBNull, which the row accepts.
                            dataRow[i] = reader.GetValue(i);
                        }
                        dataTable.Rows.Add(dataRow);
                    }
                }
                else
                {
                    //No records were returned
                    DataColumn column = new DataColumn("RowsAffected");
                    dataTable.Columns.Add(column);
                    ds.Tables.Add(dataTable);
                    DataRow dataRow = dataTable.NewRow();
                    dataRow[0] = reader.RecordsAffected;
                    dataTable.Rows.Add(dataRow);
                }
            } while (reader.NextResult());
            return ds;
        }


        /// <summary>
        /// executes an sql query and return the value
        /// </summary>
        /// <param name="strSql"></param>
        /// <returns></returns>
        public int execute_scalar(string strSql)
        {
            // Returns the first column of the first row converted to int. No rows gives null,
            // which Convert turns into 0. A NULL value gives DBNull, which throws
            // InvalidCastException. A decimal such as 2.5 rounds to even, giving 2.
            int ret = 0;
            Conn_Open();
            try
            {
                cmdGen = new SqlCommand("SET DATEFORMAT DMY", conGen);
                cmdGen.ExecuteNonQuery();
                cmdGen.Dispose();
                cmdGen = new SqlCommand(strSql, conGen);
                ret = Convert.ToInt32(cmdGen.ExecuteScalar());
            }
            finally
            {
                Conn_Close();
            }
            return (ret);
        }

        /// <summary>
        /// executes an sql query and return the value
        /// </summary>
        /// <param name="strSql"></param>
        /// <returns></returns>
        public int execute_scalar_DATEFIRST(string strSql)
        {
            int ret = 0;
            Conn_Open();
            try
            {
                // Makes Monday day 1 of the week for this session, so DATEPART(weekday, ...) in
                // strSql returns 1 for Monday and 7 for Sunday.
                cmdGen = new SqlCommand("SET DATEFIRST 1 ", conGen);
                cmdGen.ExecuteNonQuery();
                cmdGen.Dispose();
                cmdGen = new SqlCommand(strSql, conGen);
                ret = Convert.ToInt32(cmdGen.ExecuteScalar());
            }
            finally
            {
                Conn_Close();
            }
            return (ret);
        }
        /// <summary>
        /// returns the next id of the specified fields
        /// </summary>
        /// <param name="fldName"></param>
        /// <param name="tlbName"></param>
        /// <returns></returns>
        public int nextID(string fldName, string tlbName)
        {
            Conn_Open();
            // Converting the column to INT before MAX makes text values compare as numbers, so
            // '10' beats '9'. An empty table yields 0+1 = 1; a current maximum of 41 yields 42.
            cmdGen = new SqlCommand("SELECT ISNULL(MAX(CONVERT(INT," + fldName + ")),0)+1 FROM " + tlbName, conGen);
            SqlDataReader dtrGen = cmdGen.ExecuteReader(CommandBehavior.CloseConnection);
            dtrGen.Read();
            int n = Convert.ToInt32(dtrGen[0]);
            // The reader is not closed itself; closing conGen, which the reader shares, ends it.
            Conn_Close();
            return (n);
        }

        public int prevID(string fldName, string tlbName)
        {
            Conn_Open();
            // Mirror of nextID, but taking MIN minus one and with no INT conversion. An empty
            // table gives -1; a current minimum of -3 gives -4.
            cmdGen = new SqlCommand("SELECT ISNULL(MIN(" + fldName + "),0)-1 FROM " + tlbName, conGen);
            SqlDataReader dtrGen = cmdGen.ExecuteReader(CommandBehavior.CloseConnection);
            dtrGen.Read();
            int n = Convert.ToInt32(dtrGen[0]);
            Conn_Close();
            return (n);
        }

        /// <summary>
        /// returns the next string id
        /// </summary>
        /// <param name="txtField"></param>
        /// <param name="tlbName"></param>
        /// <param name="fldName"></param>
        /// <returns></returns>
        public string strNextID(string txtField, string tblField, string tblName)
        {
            Conn_Open();
            SqlDataReader dtrGen;
            long fldVal = 0;
            string retVal = "";
            string myVal = "";
            // The prefix is the first up to three letters A–Z of the trimmed, upper-cased input;
            // digits, spaces and other characters are skipped. Example: "ab-Cd 9" becomes "ABCD
            // 9", giving the prefix "ABC".
            string newVal = txtField.Trim().ToUpper();
            int i = 0;
            string code = "";
            for (; i < newVal.Length && code.Length < 3; i++)
            {
                if (newVal[i] >= 'A' && newVal[i] <= 'Z')
                    code = code + newVal[i];
            }
            // Matches existing values made of the prefix followed by a digit. With an empty
            // prefix, the pattern matches every value that starts with a digit.
            cmdGen = new SqlCommand("SELECT [" + tblField + "] FROM [" + tblName + "] WHERE [" + tblField + "] LIKE '" + code + "[0-9]%'", conGen);
            dtrGen = cmdGen.ExecuteReader(CommandBehavior.CloseConnection);
            if (dtrGen.HasRows)
            {
                while (dtrGen.Read())
                {
                    retVal = dtrGen[0].ToString();
                    // Everything after the prefix must be digits. A matching value such as ABC12X
                    // makes Convert.ToInt64 throw FormatException.
                    myVal = retVal.Substring(code.Length, retVal.Length - code.Length);
                    long num = Convert.ToInt64(myVal);
                    if (fldVal < num) fldVal = num;
                }
            }
            dtrGen.Close();
            fldVal += 1;
            string myLenVal = fldVal.ToString();
            // Pads the counter so that prefix plus number is six characters long. Example: with
            // ABC007 and ABC012 present, the maximum is 12, so 13 becomes "013" and the result is
            // "ABC013". PadLeft never truncates, so counter 1000 gives "ABC1000".
            myLenVal = myLenVal.PadLeft(6 - code.Length, '0');
            code = code + myLenVal;
            return (code);
        }

        public string strNextID(string txtField, string tblField, string tblName, int m_ini_char, int m_total_char)
        {
            Conn_Open();
            SqlDataReader dtrGen;
            long fldVal = 0;
            string retVal = "";
            string myVal = "";
            // This overload takes the first m_ini_char characters exactly as given, without
            // trimming or upper-casing. The input must be at least that long, or Substring throws
            // ArgumentOutOfRangeException.
            string code = txtField.Substring(0, m_ini_char);
            cmdGen = new SqlCommand("SELECT [" + tblField + "] FROM [" + tblName + "] WHERE [" + tblField + "] LIKE @CODE + '[0-9]%'", conGen);
            cmdGen.Parameters.AddWithValue("@CODE", code);
            dtrGen = cmdGen.ExecuteReader(CommandBehavior.CloseConnection);
            if (dtrGen.HasRows)
            {
                while (dtrGen.Read())
                {
                    retVal = dtrGen[0].ToString();
                    myVal = retVal.Substring(code.Length, retVal.Length - code.Length);
                    long num = Convert.ToInt64(myVal);
                    if (fldVal < num) fldVal = num;
                }
            }
            dtrGen.Close();
            fldVal += 1;
            string myLenVal = fldVal.ToString();
            // Example: txtField "INV-2", m_ini_char 3, m_total_char 8. The prefix is "INV"; if
            // INV00041 is the highest existing value, 42 is padded to five digits and the result
            // is "INV00042".
            myLenVal = myLenVal.PadLeft(m_total_char - code.Length, '0');
            code = code + myLenVal;
            return (code);
        }

        public string GetYearlyNextID(string tblField, string tblName)
        {
            Conn_Open();
            // Values are expected as a number, a slash, then a two-digit year. The maximum is
            // taken over every row regardless of year, so the counter does not restart each year.
            // A value without '/' makes CHARINDEX return 0, and LEFT with length -1 raises an SQL
            // error.
            String strSQL = "SELECT ISNULL(MAX(CONVERT(NUMERIC,LEFT(" + tblField + ",CHARINDEX('/'," + tblField + ")-1))),0)+1 FROM " + tblName + "";
            cmdGen = new SqlCommand(strSQL, conGen);
            using (SqlDataReader dtrGen = cmdGen.ExecuteReader(CommandBehavior.CloseConnection))
            {
                dtrGen.Read();
                // Example: stored values 7/23 and 12/24 give a maximum of 12, so the result is
                // "13/" followed by the current two-digit year.
                return dtrGen[0].ToString() + "/" + DateTime.Today.ToString("yy");
            }
        }

        public string CurrentDate()
        {
            // In custom formats "/" is the current culture's date separator, so the output changes
            // with the thread culture; ru-RU, for instance, gives dots.
            return (DateTime.Now.ToString("dd/MM/yyyy"));
        }

        public string CurrentTime()
        {
            // "hh" is the 12-hour clock, and "tt" takes the AM/PM designator of the current
            // culture, which may be empty in some cultures.
            return (DateTime.Now.ToString("hh:mm tt"));
        }

        public string CurrentDateTime()
        {
            return (DateTime.Now.ToString("dd/MM/yyyy hh:mm tt"));
        }

        #region "Conversion Number into Words"
        public string ConvertNumberToWord(double Amount)
        {
            // The cast drops any fractional part, so amounts are spelled in whole units only. Zero
            // or a negative amount passes none of the checks and returns an empty string.
            long i = (Int64)Amount;
            string s = "";
            if (i >= 10000000)
            {
                // Uses Indian grouping: a crore is 10,000,000 and a lac is 100,000. Example:
                // 12345678 becomes One Crore, Twenty Three Lac, Forty Five Thousand, Six Hundred,
                // then Seventy Eight.
                s += " " + GetWord(i / 10000000, "Crore");
                i %= 10000000;
            }
            if (i >= 100000)
            {
                s += " " + GetWord(i / 100000, "Lac");
                i %= 100000;
            }
            if (i >= 1000)
            {
                s += " " + GetWord(i / 1000, "Thousand");
                i %= 1000;
            }
            if (i >= 100)
            {
                s += " " + GetWord(i / 100, "Hundred");
                i %= 100;
            }
            if (i >= 20)
            {
                // GetWord receives the whole remainder below 100 here and spells both digits
                // itself, as in 78 giving "Seventy Eight".
                s += " " + GetWord(i, "");
                i %= 10;
            }
            else if (i > 0)
            {
                s += " " + GetWord(i, "");
                i = 0;
            }
            // The pieces are joined with a leading space, and GetWord also adds one before its
            // prefix. This leaves doubled and trailing spaces, which are collapsed and trimmed
            // here.
            return s.Replace("  ", " ").Trim();

        }

        /// <summary>
        /// Word value according to the given number
        /// </summary>
        /// <param name="nNumber"></param>
        /// <param name="sPrefix"></param>
        /// <returns>Word Value</returns>
        private String GetWord(Int64 nNumber, String sPrefix)
        {
            /// Convert the number to words
            Int64 number = nNumber;
            String sWord = "";

            // Recursion covers group counts of 100 or more. Example: 150 crore spells its count as
            // "One Hundred Fifty" before "Crore". An input of 0 skips the loop and returns only
            // the prefix.
            while (number > 0)
            {
                if (number >= 100)
                {
                    sWord += " " + GetWord(number / 100, "Hundred");
                    number %= 100;
                }
                else if (number >= 20)
                {
                    sWord += " " + GetTwentyWord(number / 10);
                    number %= 10;
                }
                else
                {
                    sWord += " " + GetLessThanTwentyWord(number);
                    number = 0;
                }

            }
            sWord += " " + sPrefix;
            return sWord;
        }

        /// <summary>
        /// Word for tens digit
        /// </summary>
        /// <param name="nNumber"></param>
        /// <returns>Word Value for tens digit</returns>
        private string GetTwentyWord(Int64 nNumber)
        {
            string r = "";
            // Expects the tens digit from 2 to 9; any other value returns an empty string.
            switch (nNumber)
            {
                case 2:
                    r = "Twenty";
                    break;
                case 3:
                    r = "Thirty";
                    break;
                case 4:
                    r = "Forty";
                    break;
                case 5:
                    r = "Fifty";
                    break;
                case 6:
                    r = "Sixty";
                    break;
                case 7:
                    r = "Seventy";
                    break;
                case 8:
                    r = "Eighty";
                    break;
                case 9:
                    r = "Ninety";
                    break;
            }
            return r;
        }

        /// <summary>
        /// Word for units digit
        /// </summary>
        /// <param name="nNumber"></param>
        /// <returns>Word Value for units digit</returns>
        private string GetLessThanTwentyWord(Int64 nNumber)
        {
            string r = "";
            // Covers 1 to 19 only; 0 and any other value return an empty string.
            switch (nNumber)
            {
                case 1:
                    r = "One";
                    break;
                case 2:
                    r = "Two";
                    break;
                case 3:
                    r = "Three";
                    break;
                case 4:
                    r = "Four";
                    break;
                case 5:
                    r = "Five";
                    break;
                case 6:
                    r = "Six";
                    break;
                case 7:
                    r = "Seven";
                    break;
                case 8:
                    r = "Eight";
                    break;
                case 9:
                    r = "Nine";
                    break;
                case 10:
                    r = "Ten";
                    break;
                case 11:
                    r = "Eleven";
                    break;
                case 12:
                    r = "Twelve";
                    break;
                case 13:
                    r = "Thirteen";
                    break;
                case 14:
                    r = "Fourteen";
                    break;
                case 15:
                    r = "Fifteen";
                    break;
                case 16:
                    r = "Sixteen";
                    break;
                case 17:
                    r = "Seventeen";
                    break;
                case 18:
                    r = "Eighteen";
                    break;
                case 19:
                    r = "Nineteen";
                    break;
            }
            return r;
        }
        #endregion

        /// <summary>
        /// checks if value is numeric 
        /// </summary>
        /// <param name="strTextEntry"></param>
        /// <returns></returns>
        public bool IsTextNumeric(String strTextEntry)
        {
            // Matches any character outside 0–9, so a minus sign, decimal point or space makes the
            // result false. A null argument throws ArgumentNullException from Regex.IsMatch.
            Regex objNotNumberPattern = new Regex("[^0-9]");
            return !objNotNumberPattern.IsMatch(strTextEntry);
        }

        /// <summary>
        /// CHECKS RIGHTS
        /// </summary>
        /// <param name="pageUrl"></param>
        /// <returns></returns>
        public bool CheckRights(string pageUrl)
        {
            string sqlStr;
            bool getPermission = true;

            // First step: find out whether the page is registered in Menu_Links at all. The
            // comparison upper-cases both sides, so URL case does not matter.
            sqlStr = "Select PAGE_LEFT_ID,upper(Page_Url) from Menu_Links Where Page_Url is not null and upper(Page_Url) = @PAGE_URL";
            SqlCommand cmdPage = new SqlCommand();
            cmdPage.Parameters.AddWithValue("@PAGE_URL", pageUrl.ToUpper());
            SqlDataReader dtrSql = dtrBindDataFromTableFunc(cmdPage, sqlStr);
            // A page that is not registered is always allowed; only registered pages go on to the
            // role check.
            if (dtrSql.Read())
            {
                // A registered page is allowed only if at least one active role (Status = 1) held
                // by the session's employee has a USER_RIGHTS row for that page's PAGE_LEFT_ID.
                sqlStr = "SELECT MENU_LINKS.PAGE_LEFT_ID, upper(MENU_LINKS.PAGE_URL) " +
                      "FROM   MENU_LINKS INNER JOIN " +
                      "(SELECT DISTINCT USER_RIGHTS.PageLeftID FROM RoleDetail INNER JOIN " +
                      "USER_RIGHTS  ON RoleDetail.RoleID = USER_RIGHTS.RoleID WHERE " +
                      "(RoleDetail.EmplCode = @EMP_CODE) AND (RoleDetail.Status = 1))  AS empPages ON MENU_LINKS.PAGE_LEFT_ID = empPages.PageLeftID " +
                      "WHERE MENU_LINKS.PAGE_URL is not null AND upper(MENU_LINKS.PAGE_URL) = @PAGE_URL";
                SqlCommand cmdRights = new SqlCommand();
                // Throws NullReferenceException when the session has no EMP_CODE.
                cmdRights.Parameters.AddWithValue("@EMP_CODE", HttpContext.Current.Session["EMP_CODE"].ToString());
                cmdRights.Parameters.AddWithValue("@PAGE_URL", pageUrl.ToUpper());
                // This call replaces conGen with a new connection, so dtrSql keeps its own
                // connection and is closed by dtrSql.Close at the end.
                SqlDataReader dtrRights = dtrBindDataFromTableFunc(cmdRights, sqlStr);
                getPermission = dtrRights.HasRows;
                dtrRights.Close();
            }
            else
            {
                getPermission = true;
            }
            dtrSql.Close();

            return (getPermission);
        }

        public bool isDate(string dateString, string dateformat)
        {
            try
            {
                // Requires an exact match to dateformat under the current culture. Any failure,
                // including a null string or a day outside the month, is caught and returns false.
                DateTime.ParseExact(dateString, dateformat, System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void getApprovers(System.Web.UI.WebControls.DropDownList ddl)
        {
            // Looks up the setting whose key_field is DISCOUNT_BY; its first row's key_data
            // decides which query fills the list.
            string sqlstr = "select key_data from sft_key_kettings where key_field='DISCOUNT_BY'";
            Conn_Open();
            cmdGen = new SqlCommand("SET DATEFORMAT DMY", conGen);
            cmdGen.ExecuteNonQuery();
            cmdGen.Dispose();
            Conn_Close();

            SqlDataReader dtrGen = dtrBindData(sqlstr);
            if (dtrGen.Read())
            {
                // The setting's text is inserted as-is inside IN (...), so it must be a
                // comma-separated list of EMP_ID values. Example: "101,205" yields IN (101,205).
                // Institution heads are always added to that list.
                sqlstr = string.Format("SELECT EMP_ID, upper(dbo.fn_GetEmpName(1,EMP_ID)) AS EMP_NAME " +
                                              "FROM EMP_MASTER " +
                                              "WHERE EMP_ID IN ({0}) OR EMP_ID IN (Select HEAD From Institution)", dtrGen[0]);
            }
            else
            {
                //ALLOWED ONLY BY INSTITUTION HEAD
                sqlstr = "SELECT INSTITUTION.HEAD AS EMP_ID, upper(dbo.fn_GetEmpName(1,INSTITUTION.HEAD)) AS EMP_NAME FROM EMP_MASTER " +
                    "INNER JOIN INSTITUTION ON EMP_MASTER.EMP_ID = INSTITUTION.HEAD WHERE (EMP_MASTER.STATUS = 1)";
            }
            // The chosen query goes to FillControl, with EMP_NAME as the display column and EMP_ID
            // as the value column.
            FillControl fillControl = new FillControl();
            fillControl.FillDropdownListNew(ddl, sqlstr, "EMP_NAME", "EMP_ID", "Select");
            // By this point conGen is the connection opened by dtrBindData for the reader above,
            // so this is the line that closes it.
            Conn_Close();
        }


    }//Class Ends
}
