/*
 * Wraps user, student, login and role-rights database calls. Each method opens its own
 * SqlConnection from the "conStr" connection string, which is read once in the constructor. Most
 * methods run a stored procedure with named parameters, while GetUserName and GetUserSecurityInfo
 * send parameterized SQL text. Results come back in three ways: a filled DataSet, a scalar read
 * from the first row, or an open SqlDataReader that the caller must close to release its
 * connection. The write methods run ExecuteNonQuery and then close the connection.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Web;
using System.Data;
using System.Data.SqlClient;

public class UserMaster
{
    string _connStr;
    public UserMaster()
    {
        // The lookup happens at construction, so a missing "conStr" entry fails when the object is
        // created rather than on the first query.
        _connStr = ConfigurationManager.ConnectionStrings["conStr"].ConnectionString;
    }

    public DataSet GetUserDetail(string userName, string password)
    {
        SqlConnection conn = new SqlConnection(_connStr);
        SqlCommand cmd = new SqlCommand("sp_User_Select", conn);
        conn.Open();
        cmd.CommandType = CommandType.StoredProcedure;

        cmd.Parameters.Add(new SqlParameter("@userid", userName));
        cmd.Parameters.Add(new SqlParameter("@pass", password));

        DataSet ds = new DataSet();
        SqlDataAdapter da = new SqlDataAdapter(cmd);
        try
        {
            // The rows land in a table named "UserMast", and callers must check it for rows to
            // tell a match from no match.
            da.Fill(ds, "UserMast");
        }
        finally
        {
            // Closing in finally releases the connection even when the procedure call fails.
            conn.Close();
        }
        return ds;
    }

    public DataSet GetStudentDetail(string admno, string password)
    {
        SqlConnection conn = new SqlConnection(_connStr);
        SqlCommand cmd = new SqlCommand("sp_STD_Select", conn);
        conn.Open();
        cmd.CommandType = CommandType.StoredProcedure;

        cmd.Parameters.Add(new SqlParameter("@userid", admno));
        cmd.Parameters.Add(new SqlParameter("@pass", password));

        DataSet ds = new DataSet();
        SqlDataAdapter da = new SqlDataAdapter(cmd);
        try
        {
            // Same pattern as GetUserDetail, except the admission number is sent as @userid and
            // the rows go into "StudentMast".
            da.Fill(ds, "StudentMast");
        }
        finally
        {
            conn.Close();
        }
        return ds;
    }


    public bool IsUserExist(string userName, int empCode)
    {
        SqlConnection conn = new SqlConnection(_connStr);
        SqlCommand cmd = new SqlCommand("sp_IsUserExist", conn);
        conn.Open();
        cmd.CommandType = CommandType.StoredProcedure;

        cmd.Parameters.Add(new SqlParameter("@userName", userName));
        cmd.Parameters.Add(new SqlParameter("@empCode", empCode));

        // CloseConnection ties the connection's lifetime to the reader, so disposing the reader at
        // the end of the using block closes it.
        using (SqlDataReader rdr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
        {
            // Existence is decided only by whether at least one row came back; the row contents
            // are never read.
            return rdr.Read();
        }
    }
    
    public string GetUserPassword(string userName)
    {
        // Stays empty when no row matches, so an empty result means either no such user or an
        // empty or NULL stored value.
        string userPass = "";
        SqlConnection conn = new SqlConnection(_connStr);
        SqlCommand cmd = new SqlCommand("sp_UserPass_Select", conn);
        conn.Open();
        cmd.CommandType = CommandType.StoredProcedure;

        cmd.Parameters.Add(new SqlParameter("@userid", userName));

        using (SqlDataReader rdr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
        {
            if (rdr.Read())
            {
                userPass = Convert.ToString(rdr["PASSWORD"]);
            }
        }
        return userPass;
    }


    public int UpdateUser(string userName, string password)
    {
        SqlConnection conn = new SqlConnection(_connStr);
        SqlCommand cmd = new SqlCommand("sp_User_Update", conn);
        conn.Open();
        cmd.CommandType = CommandType.StoredProcedure;

        cmd.Parameters.Add(new SqlParameter("@userid", userName));
        cmd.Parameters.Add(new SqlParameter("@pass", password));
        // n is the affected-row count from ExecuteNonQuery. It is 0 when no row matched, and -1 if
        // the procedure suppresses row counts.
        int n = cmd.ExecuteNonQuery();
        conn.Close();
        return n;
    }


    public string GetUserName(int empCode)
    {
        string userName = "";
        SqlConnection conn = new SqlConnection(_connStr);
        // ISNULL turns a NULL from dbo.GetUserName into an empty string, so an unknown code and a
        // missing row both return "".
        SqlCommand cmd = new SqlCommand("Select isnull(dbo.GetUserName(@empCode),'') AS uName", conn);
        conn.Open();
        cmd.CommandType = CommandType.Text;
        cmd.Parameters.Add(new SqlParameter("@empCode", empCode));
                
        using (SqlDataReader rdr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
        {
            if (rdr.Read())
            {
                userName = Convert.ToString(rdr["uName"]);
            }
        }
        return userName;
    }

    public SqlDataReader GetUserSecurityInfo(int empCode)
    {

        SqlConnection conn = new SqlConnection(_connStr);
        // Only rows with status 1 for the given EMP_CODE are returned. ISNULL substitutes fixed
        // messages for a missing question or answer, so those columns always hold display text.
        SqlCommand cmd = new SqlCommand("select login_id, password, isnull(secQuestion, 'No Security Question Defined.') as secQuestion, isnull(secAns,'No Security Answer Provided') as secAns from user_Master where status = 1 and EMP_CODE = @empCode", conn);
        conn.Open();
        cmd.CommandType = CommandType.Text;
        cmd.Parameters.Add(new SqlParameter("@empCode", empCode));

        // The reader is returned open, and closing it is the caller's job; because of
        // CloseConnection, that also closes the connection.
        SqlDataReader rdr = cmd.ExecuteReader(CommandBehavior.CloseConnection);
        return rdr;
    }

    public SqlDataReader LoadRights(int RoleID)
    {

        SqlConnection conn = new SqlConnection(_connStr);
        SqlCommand cmd = new SqlCommand("sp_LoadRights_By_Role", conn);
        conn.Open();
        cmd.CommandType = CommandType.StoredProcedure;

        cmd.Parameters.Add(new SqlParameter("@RoleID", RoleID));

        // Same ownership rule as GetUserSecurityInfo: the connection stays open until the caller
        // closes the reader.
        SqlDataReader rdr = cmd.ExecuteReader(CommandBehavior.CloseConnection);

        return rdr;
    }

    public void CreateUserName(int empCode, string username, string password, string secQ, string secA)
    {
        SqlConnection conn = new SqlConnection(_connStr);
        SqlCommand cmd = new SqlCommand("sp_User_ID_Create", conn);
        conn.Open();
        cmd.CommandType = CommandType.StoredProcedure;

        // The employee code goes out as @empid here, while the other methods call it @empCode.
        cmd.Parameters.Add(new SqlParameter("@empid", empCode));
        cmd.Parameters.Add(new SqlParameter("@userid", username));
        cmd.Parameters.Add(new SqlParameter("@pass", password));
        cmd.Parameters.Add(new SqlParameter("@secQ", secQ));
        cmd.Parameters.Add(new SqlParameter("@secA", secA));
        cmd.ExecuteNonQuery();
        conn.Close();
    }

    public void AddRemoveRights(int PageID, int RoleId)
    {
        SqlConnection conn = new SqlConnection(_connStr);
        SqlCommand cmd = new SqlCommand("sp_UserRights_AddDelete", conn);
        conn.Open();
        cmd.CommandType = CommandType.StoredProcedure;

        // Sends the same @RoleID and @PageLeftID pair as RemoveRights, but to
        // sp_UserRights_AddDelete; that procedure decides whether a right is added or deleted.
        cmd.Parameters.Add(new SqlParameter("@RoleID", RoleId));
        cmd.Parameters.Add(new SqlParameter("@PageLeftID", PageID));
        cmd.ExecuteNonQuery();
        conn.Close();
    }

    public void RemoveRights(int PageID, int RoleId)
    {
        SqlConnection conn = new SqlConnection(_connStr);
        SqlCommand cmd = new SqlCommand("sp_UserRights_Delete", conn);
        conn.Open();
        cmd.CommandType = CommandType.StoredProcedure;

        cmd.Parameters.Add(new SqlParameter("@RoleID", RoleId));
        cmd.Parameters.Add(new SqlParameter("@PageLeftID", PageID));
        cmd.ExecuteNonQuery();
        conn.Close();
    }

    public void AddEmployeeRole(int RoleID, int EmplCode, string AssignBy, string Remark)
    {
        SqlConnection conn = new SqlConnection(_connStr);
        SqlCommand cmd = new SqlCommand("sp_EmpRoleInsert", conn);
        conn.Open();
        cmd.CommandType = CommandType.StoredProcedure;

        cmd.Parameters.Add(new SqlParameter("@RoleID", RoleID));
        cmd.Parameters.Add(new SqlParameter("@EmplCode", EmplCode));
        cmd.Parameters.Add(new SqlParameter("@AssignBy", AssignBy));
        cmd.Parameters.Add(new SqlParameter("@Remark", Remark));
        cmd.ExecuteNonQuery();
        conn.Close();
    }

}
