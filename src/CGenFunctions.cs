/*
 * Offers date, time, title-case and financial-year text, turns amounts into words in the
 * crore/lakh system, and looks up single values about employees, departments, wards, stores,
 * patients, institutions and pages. It also marks attendance against roster shifts, assigns
 * department worklist entries in turn, and sends and logs SMS messages. Every database call goes
 * through the one DBFunctions instance, using SQL text built by concatenation. Text values pass
 * through REPLQ before they go into quoted literals. Numeric text is checked with IsWholeNumber
 * before it is placed unquoted.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Net.Mail;
using System.Net;
using VelviRa;

/// <summary>
/// Shared lookup and formatting helper. Every lookup reuses the one reader field dr and closes it
/// before it returns, which releases the reader's connection.
/// </summary>
public class CGenFunctions
{
    SqlDataReader dr;
    /// <summary>
    /// Every query in this class runs through this DBFunctions instance, which is created along
    /// with each CGenFunctions object.
    /// </summary>
    DBFunctions objGenFun = new DBFunctions();
	public CGenFunctions()
	{
	}
	/// <summary>
	/// This and the next two methods read the server's local clock. The date is day first, and hh
	/// is the 12-hour hour, so a 14:05 clock reads as 02:05 with the culture's PM designator from
	/// tt.
	/// </summary>
	public string CurrentDate()
	{
	    	string strDate=DateTime.Now.ToString("dd/MM/yyyy");
		return strDate;
	}
	public string CurrentTime()
	{
        	string strTime = DateTime.Now.ToString("hh:mm tt");
		return strTime;
	}
	public string CurrentDateTime()
	{
        	string str = DateTime.Now.ToString("dd/MM/yyyy hh:mm tt");
		return str;		    
	}
	/// <summary>
	/// The text is lowered first because TextInfo.ToTitleCase leaves words that are entirely upper
	/// case unchanged, so "JOHN SMITH" only becomes "John Smith" this way. A null str throws.
	/// </summary>
	public string ToTitleCase(string str)
    {
        TextInfo ti = new CultureInfo("en-US", false).TextInfo;
        return ti.ToTitleCase(str.ToLower());

    }
    /// <summary>
    /// The range starts in April. From April on, the current calendar year opens the range; before
    /// April, the previous year does. Substring(2) keeps the last two digits of each four-digit
    /// year, so the result looks like "YY-YY".
    /// </summary>
    public static string getFinancialYear()
    {
        int fyear, lyear;
        if (DateTime.Today.Month >= 4) { fyear = DateTime.Today.Year; } 
        else { fyear = DateTime.Today.Year - 1; }

        lyear = fyear + 1;
        string finyear = fyear.ToString().Substring(2) + "-" + lyear.ToString().Substring(2);
        return finyear;
    }
    /// <summary>
    /// Example: 12345678 gives "One Crore", then 23 "Lac", 45 "Thousand", 6 "Hundred" and 78, which
    /// reads "One Crore Twenty Three Lac Forty Five Thousand Six Hundred Seventy Eight".
    /// </summary>
    public string ConvertNumberToWord(double Amount)
    {
        
        // The cast drops any fraction, so 12.75 is read as 12. Zero or a negative amount matches
        // no branch and yields an empty string.
        long iAmt = (long)Amount;
        
        string strAmtInWord = "";
        // Anything above 99 crore is passed to GetWord as a group of 100 or more, and GetWord splits it
        // again into hundreds.
        if (iAmt >= 10000000)
        {
            strAmtInWord = strAmtInWord + " " + GetWord(iAmt / 10000000, "Crore");
            iAmt = iAmt % 10000000;
        }
        if (iAmt >= 100000)
        {
            strAmtInWord = strAmtInWord + " " + GetWord(iAmt / 100000, "Lac");
            iAmt = iAmt % 100000;
        }
        if (iAmt >= 1000)
        {
            strAmtInWord = strAmtInWord + " " + GetWord(iAmt / 1000, "Thousand");
            iAmt = iAmt % 1000;
        }
        if (iAmt >= 100)
        {
            strAmtInWord = strAmtInWord + " " + GetWord(iAmt / 100, "Hundred");
            iAmt = iAmt % 100;
        }
        // GetWord splits 20 to 99 into tens and units by itself; for example, 78 becomes "Seventy"
        // then "Eight". Whatever iAmt becomes afterwards is not read again.
        if (iAmt >= 20)
        {
            strAmtInWord = strAmtInWord + " " + GetWord(iAmt, "");
            iAmt = iAmt % 10;
        }
        else if (iAmt > 0)
        {
            strAmtInWord = strAmtInWord + " " + GetWord(iAmt, "");
            iAmt = 0;
        }

        // Each group adds a leading space, and GetWord adds another before an empty prefix, so
        // doubled spaces are collapsed and the ends trimmed.
        return strAmtInWord.Replace("  ", " ").Trim();
    }
    /// <summary>
    /// Builds the words for nNumber and then appends sPrefix. Values of 100 or more recurse with
    /// "Hundred"; for example, GetWord(250, "Crore") gives "Two Hundred", then "Fifty", then
    /// "Crore".
    /// </summary>
    private string GetWord(long nNumber, string sPrefix)
    {
        long iAmt = nNumber;
        string strWord = "";
        while (iAmt > 0)
        {
            // 100 and above are split into hundreds.
            if (iAmt >= 100)
            {
                strWord = strWord + " " + GetWord(iAmt / 100, "Hundred");
                iAmt = iAmt % 100;
            }
            else if (iAmt >= 20)
            {
                strWord = strWord + " " + GetTwentyWord(iAmt / 10);
                iAmt = iAmt % 10;
            }
            else
            {
                strWord = strWord + " " + GetLessThanTwentyWord(iAmt);
                iAmt = 0;
            }

        }
        strWord = strWord + " " + sPrefix;
        return strWord;
    }
    /// <summary>
    /// Expects the tens digit 2 to 9; any other value gives an empty string.
    /// </summary>
    private string GetTwentyWord(long nNumber)
    {
        string strWord = "";
        switch (nNumber)
        {
            case 2:
                strWord = "Twenty";
                break;
            case 3:
                strWord = "Thirty";
                break;
            case 4:
                strWord = "Forty";
                break;
            case 5:
                strWord = "Fifty";
                break;
            case 6:
                strWord = "Sixty";
                break;
            case 7:
                strWord = "Seventy";
                break;
            case 8:
                strWord = "Eighty";
                break;
            case 9:
                strWord = "Ninety";
                break;
        }
        return strWord;
    }
    /// <summary>
    /// Covers 1 to 19; 0 or anything larger gives an empty string.
    /// </summary>
    private string GetLessThanTwentyWord(long nNumber)
    {
        string strWord = "";
        switch (nNumber)
        {
            case 1:
                strWord = "One";
                break;
            case 2:
                strWord = "Two";
                break;
            case 3:
                strWord = "Three";
                break;
            case 4:
                strWord = "Four";
                break;
            case 5:
                strWord = "Five";
                break;
            case 6:
                strWord = "Six";
                break;
            case 7:
                strWord = "Seven";
                break;
            case 8:
                strWord = "Eight";
                break;
            case 9:
                strWord = "Nine";
                break;
            case 10:
                strWord = "Ten";
                break;
            case 11:
                strWord = "Eleven";
                break;
            case 12:
                strWord = "Twelve";
                break;
            case 13:
                strWord = "Thirteen";
                break;
            case 14:
                strWord = "Fourteen";
                break;
            case 15:
                strWord = "Fifteen";
                break;
            case 16:
                strWord = "Sixteen";
                break;
            case 17:
                strWord = "Seventeen";
                break;
            case 18:
                strWord = "Eighteen";
                break;
            case 19:
                strWord = "Nineteen";
                break;


        }
        return strWord;
    }

    /// <summary>
    /// Both mark as of the current server clock, as AttendanceInOutTime1 does.
    /// </summary>
    public void AttendanceInOutTime(int emplCode)
    {
        AttendanceInOutTime(emplCode, DateTime.Now);
    }
    public void AttendanceInOutTime1(int emplCode)
    {
        AttendanceInOutTime(emplCode, DateTime.Now);
    }
    /// <summary>
    /// Marks the employee's in or out time as of dtNow, based on today's roster
    /// shift and that shift's windows in ShiftDutyMaster. Shift 4 is handled as an overnight shift
    /// that ends on the following day.
    /// </summary>
    public void AttendanceInOutTime(int emplCode, DateTime dtNow)
    {

        string sqlCmd;
        // Reads yesterday's shift from the roster row with STATUS=2, parsing DUTY_DATE with style
        // 103 (dd/mm/yyyy). Yesterday comes from DateTime.Today and not from dtNow.
        sqlCmd = "SELECT Shift FROM DUTY_MASTER INNER JOIN DUTY_ROSTER ON DUTY_MASTER.DUTY_ID = DUTY_ROSTER.DUTY_ID WHERE EMP_CODE=" + emplCode.ToString() + " AND DUTY_ROSTER.STATUS=2 AND CONVERT(DATETIME,DUTY_DATE,103)='" + (DateTime.Today.AddDays(-1)).ToString("dd/MM/yyyy") + "'";
        if (objGenFun.execute_scalar(sqlCmd) == 4)
        {
            sqlCmd = "select InTime, OutTime, MinBeforeInTime, MinAfterInTime, MinBeforeOutTime, MinAfterOutTime from ShiftDutyMaster where ShiftId=4";
            DataTable dtblSchedule = objGenFun.execute_dataset("tblShif", sqlCmd).Tables[0];

            // Shift times are stored as "HH:mm" text and are combined with dtNow's date. A value
            // without a colon throws.
            DateTime dtShiftOut = new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, Convert.ToInt32(dtblSchedule.Rows[0]["OutTime"].ToString().Split(':').GetValue(0)), Convert.ToInt32(dtblSchedule.Rows[0]["OutTime"].ToString().Split(':').GetValue(1)), 0);
            DateTime sOutBeginDate = dtShiftOut.Subtract(new TimeSpan(0, Convert.ToInt32(dtblSchedule.Rows[0]["MinBeforeOutTime"]), 0));
            DateTime sOutEndDate = dtShiftOut.AddMinutes(Convert.ToInt32(dtblSchedule.Rows[0]["MinAfterOutTime"]));

            // Control does not return here, so the same call still goes on to today's shift below
            // after yesterday's out time is handled.
            if (DateTime.Compare(dtNow, sOutBeginDate) > 0 && DateTime.Compare(dtNow, sOutEndDate) < 0)
            {
                WasOnNightShift(emplCode, dtNow);
            }

        }

        // Same roster query, this time for the day that objGenFun.CurrentDate() names.
        sqlCmd = "SELECT Shift FROM DUTY_MASTER INNER JOIN DUTY_ROSTER ON DUTY_MASTER.DUTY_ID = DUTY_ROSTER.DUTY_ID WHERE EMP_CODE=" + emplCode.ToString() + " AND DUTY_ROSTER.STATUS=2 AND CONVERT(DATETIME,DUTY_DATE,103)='" + objGenFun.CurrentDate() + "'";
        DataTable dtblSchedule1 = objGenFun.execute_dataset("tblShift", sqlCmd).Tables[0];

        // With no approved roster row for today, the employee's default shift is taken.
        int shiftID = dtblSchedule1.Rows.Count == 0 ? getDefultShift(emplCode) : Convert.ToInt32(dtblSchedule1.Rows[0][0]);

        // A shift of 0 only gets the shift-4 out-window check and then returns without touching
        // today's row. If yesterday's roster shift was also 4, WasOnNightShift can run twice in
        // one call.
        if (shiftID == 0)
        {
            sqlCmd = "select InTime, OutTime, MinBeforeInTime, MinAfterInTime, MinBeforeOutTime, MinAfterOutTime from ShiftDutyMaster where ShiftId=4";
            DataTable dtblSchedule = objGenFun.execute_dataset("tblShif", sqlCmd).Tables[0];

            DateTime dtShiftOut = new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, Convert.ToInt32(dtblSchedule.Rows[0]["OutTime"].ToString().Split(':').GetValue(0)), Convert.ToInt32(dtblSchedule.Rows[0]["OutTime"].ToString().Split(':').GetValue(1)), 0);
            DateTime sOutBeginDate = dtShiftOut.Subtract(new TimeSpan(0, Convert.ToInt32(dtblSchedule.Rows[0]["MinBeforeOutTime"]), 0));
            DateTime sOutEndDate = dtShiftOut.AddMinutes(Convert.ToInt32(dtblSchedule.Rows[0]["MinAfterOutTime"]));

            if (DateTime.Compare(dtNow, sOutBeginDate) > 0 && DateTime.Compare(dtNow, sOutEndDate) < 0)
            {
                WasOnNightShift(emplCode, dtNow);
            }
            return;
        }

        // The shift must have a ShiftDutyMaster row; Rows[0] throws otherwise.
        sqlCmd = "select InTime, OutTime, MinBeforeInTime, MinAfterInTime, MinBeforeOutTime, MinAfterOutTime from ShiftDutyMaster where ShiftId=" + shiftID.ToString();
        DataTable dtblSchedule2 = objGenFun.execute_dataset("tblShif", sqlCmd).Tables[0];


        DateTime dtShiftIn = new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, Convert.ToInt32(dtblSchedule2.Rows[0]["InTime"].ToString().Split(':').GetValue(0)), Convert.ToInt32(dtblSchedule2.Rows[0]["InTime"].ToString().Split(':').GetValue(1)), 0);
        DateTime dtShiftOut2 = new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, Convert.ToInt32(dtblSchedule2.Rows[0]["OutTime"].ToString().Split(':').GetValue(0)), Convert.ToInt32(dtblSchedule2.Rows[0]["OutTime"].ToString().Split(':').GetValue(1)), 0);
        // Example: InTime "09:00" with MinBeforeInTime 30 and MinAfterInTime 15 gives an in window
        // from 08:30 to 09:15, both ends excluded.
        DateTime sInBeginDate = dtShiftIn.Subtract(new TimeSpan(0, Convert.ToInt32(dtblSchedule2.Rows[0]["MinBeforeInTime"]), 0));
        DateTime sInEndDate = dtShiftIn.AddMinutes(Convert.ToInt32(dtblSchedule2.Rows[0]["MinAfterInTime"]));
        DateTime sOutBeginDate2 = dtShiftOut2.Subtract(new TimeSpan(0, Convert.ToInt32(dtblSchedule2.Rows[0]["MinBeforeOutTime"]), 0));
        DateTime sOutEndDate2 = dtShiftOut2.AddMinutes(Convert.ToInt32(dtblSchedule2.Rows[0]["MinAfterOutTime"]));

        // Today's row is found by comparing DutyDate, rendered with style 103, as text.
        sqlCmd = "select * from AttendanceRegister where EmplCode=" + emplCode.ToString() + " and convert(varchar,DutyDate,103) ='" + objGenFun.CurrentDate() + "'";
        DataTable dtblEmployee = objGenFun.execute_dataset("tbl", sqlCmd).Tables[0];

        // With no row yet, the in window is tested first, so where the two windows overlap the
        // time is recorded as an in time.
        if (dtblEmployee.Rows.Count == 0)
        {
            if (DateTime.Compare(dtNow, sInBeginDate) > 0 && DateTime.Compare(dtNow, sInEndDate) < 0)
            {
                sqlCmd = "insert into AttendanceRegister(EmplCode, ShiftID, DutyDate, InTime, InTimeMarkedAt) VALUES(" + emplCode.ToString() + ", " + shiftID.ToString() + ", GETDATE(),'" + dtNow.ToString("hh:mm tt") + "', GETDATE())";
            }
            else if (DateTime.Compare(dtNow, sOutBeginDate2) > 0 && DateTime.Compare(dtNow, sOutEndDate2) < 0 && WasOnNightShift(emplCode, dtNow) != 1)
            {
                // Reached only inside the out window. WasOnNightShift runs as part of the
                // condition and may already write yesterday's shift-4 out time; a fresh out-only
                // row for today is inserted only when its result is not 1. DutyDate comes from
                // GETDATE() while the time text comes from dtNow.
                sqlCmd = "insert into AttendanceRegister(EmplCode, ShiftID, DutyDate, OutTime, OutTimeMarkedAt) VALUES(" + emplCode.ToString() + ", " + shiftID.ToString() + ", GETDATE(),'" + dtNow.ToString("hh:mm tt") + "', GETDATE())";
            }
        }
        else if (dtblEmployee.Rows[0]["OutTimeMarkedBy"].ToString() == "" && DateTime.Compare(dtNow, sOutBeginDate2) > 0 && DateTime.Compare(dtNow, sOutEndDate2) < 0)
        {
            // OutTimeMarkedBy is not set by this update, so each later scan inside the window
            // overwrites OutTime with the newer time.
            sqlCmd = "update AttendanceRegister set OutTime='" + dtNow.ToString("hh:mm tt") + "', OutTimeMarkedAt=GETDATE() where EmplCode=" + emplCode.ToString() + " AND convert(varchar,DutyDate,103)='" + objGenFun.CurrentDate() + "'";
        }

        // When no branch above applies, sqlCmd still holds the AttendanceRegister select, and that
        // is the text execute_non_query runs.
        objGenFun.execute_non_query(sqlCmd);




    }


    /// <summary>
    /// Uses the configured default shift. When the scalar comes back as 0, the fallback is 10 for
    /// one particular institution name from getInstituName and 1 for every other employee.
    /// </summary>
    int getDefultShift(int EmplCode)
    {
        int defultShiftId = objGenFun.execute_scalar("SELECT DEFULT_SHIFT FROM EMP_ATT_CONFIG WHERE EMP_CODE=" + EmplCode.ToString());
        if (defultShiftId == 0)
        {
            if (getInstituName(EmplCode) == "SMIT")
            {
                return 10;
            }
            else
            {
                return 1;
            }
        }
        return defultShiftId;
    }

    /// <summary>
    /// Closes yesterday's shift-4 attendance for the employee. It updates the out time on an
    /// existing row, or inserts an out-only row when yesterday's roster said shift 4, and returns
    /// what execute_non_query returns for the command it ends with.
    /// </summary>
    int WasOnNightShift(int emplCode, DateTime dtNow)
    {
        string yesterday;
        string sqlCmd;
        int AttCount;
        // Yesterday is formatted day first so that it matches DutyDate rendered with style 103,
        // and it is derived from DateTime.Today rather than from dtNow.
        yesterday = (DateTime.Today.AddDays(-1)).ToString("dd/MM/yyyy");
        sqlCmd = "select count(*) from AttendanceRegister where EmplCode=" + emplCode.ToString() + " and convert(varchar,DutyDate,103) ='" + yesterday + "' and ShiftId=4";
        AttCount = objGenFun.execute_scalar(sqlCmd);
        if (AttCount > 0)
        {
            sqlCmd = "update AttendanceRegister set OutTime='" + dtNow.ToString("hh:mm tt") + "', OutTimeMarkedAt= GETDATE() where EmplCode=" + emplCode.ToString() + " AND convert(varchar,DutyDate,103)='" + yesterday + "' and shiftID=4";
        }
        else
        {
            sqlCmd = "SELECT Shift FROM DUTY_MASTER INNER JOIN DUTY_ROSTER ON DUTY_MASTER.DUTY_ID = DUTY_ROSTER.DUTY_ID WHERE EMP_CODE=" + emplCode.ToString() + " AND DUTY_ROSTER.STATUS=2 AND CONVERT(DATETIME,DUTY_DATE,103)='" + yesterday + "'";
            if (objGenFun.execute_scalar(sqlCmd) == 4)
            {
                // The inserted DutyDate is yesterday's text, not GETDATE(), so the row lands on
                // the shift's start day.
                sqlCmd = "insert into AttendanceRegister(EmplCode, ShiftID, DutyDate, OutTime, OutTimeMarkedAt) VALUES(" + emplCode.ToString() + ",4 , '" + yesterday + "','" + dtNow.ToString("hh:mm tt") + "', GETDATE())";
            }
        }
        // When neither branch assigns a write, sqlCmd still holds the roster select, and that
        // select is what gets executed here.
        return objGenFun.execute_non_query(sqlCmd);
    }

    /// <summary>
    /// long.TryParse with default styles also accepts a sign and surrounding whitespace, so " 42"
    /// and "-3" pass. Callers rely on this before placing the text unquoted into SQL.
    /// </summary>
    private static bool IsWholeNumber(string value)
    {
        long number;
        return long.TryParse(value, out number);
    }

    /// <summary>
    /// Like the other single-value lookups below, this reads only the first row. No row gives the
    /// default (0 here); with several rows, whichever row the server returns first wins.
    /// </summary>
    public int getID(string desig_id)
    {
        int id = 0;
        string strDesig = "SELECT ID FROM DESIGNATION_MASTER WHERE DESIG_ID='" + REPLQ(desig_id ?? "") + "'";
        dr = objGenFun.dtrBindData(strDesig);
        if (dr.HasRows)
        {
            dr.Read();
            // A NULL ID would make Convert.ToInt32 throw InvalidCastException on DBNull.
            id = Convert.ToInt32(dr[0]);
        }
        dr.Close();
        return id;
    }
    /// <summary>
    /// Matches any admission for the hospital number with no date condition, so with several
    /// admissions the first row returned decides.
    /// </summary>
    public int getIP(int H_NO)
    {
        int IPNo = 0;
        string strIP = "SELECT IP_NO FROM PATIENT_ADMISSION WHERE H_No=" + H_NO.ToString();
        dr = objGenFun.dtrBindData(strIP);
        if (dr.HasRows)
        {
            dr.Read();
            IPNo = Convert.ToInt32(dr[0]);
        }
        dr.Close();
        return IPNo;
    }

    /// <summary>
    /// Finds an admission that starts strictly before aDate and is discharged strictly after it,
    /// with both dates sent as dd/MM/yyyy text. The inner join leaves out admissions that have no
    /// DISCH_SUMMARY row, and no match gives 0.
    /// </summary>
    public int getIPforaDate(int H_NO, DateTime aDate)
    {
        int IPNo = 0;
        string strIP = "SELECT PATIENT_ADMISSION.IP_NO FROM PATIENT_ADMISSION INNER JOIN DISCH_SUMMARY ON PATIENT_ADMISSION.IP_NO = DISCH_SUMMARY.IP_NO WHERE (PATIENT_ADMISSION.ADMISSION_DATE < '" + aDate.ToString("dd/MM/yyyy") + "') and DISCH_SUMMARY.DISCH_DATE>'" + aDate.ToString("dd/MM/yyyy") + "' AND PATIENT_ADMISSION.H_NO=" + H_NO.ToString();
        dr = objGenFun.dtrBindData(strIP);
        if (dr.HasRows)
        {
            dr.Read();
            IPNo = Convert.ToInt32(dr[0]);
        }
        dr.Close();
        return IPNo;
    }

    /// <summary>
    /// DeptName is trimmed before the exact match; a null DeptName throws because there is no null
    /// fallback here.
    /// </summary>
    public int getDeptID(string DeptName)
    {
        int deptid = 0;
        string strDept = "SELECT ID FROM tblDept_Master WHERE DEPT_NAME='" + REPLQ(DeptName.Trim()) + "'";
        dr = objGenFun.dtrBindData(strDept);
        if (dr.HasRows)
        {
            dr.Read();
            deptid = Convert.ToInt32(dr[0]);
        }
        dr.Close();
        return deptid;
    }
    /// <summary>
    /// Text that is not a whole number returns an empty string without any query.
    /// </summary>
    public string getDesigName(string EmpCode)
    {
        string strDesigName = string.Empty;
        if (!IsWholeNumber(EmpCode))
        {
            return strDesigName;
        }
        string strDesig = "SELECT DESIG_NAME FROM DESIGNATION_MASTER INNER JOIN EMP_MASTER ON  DESIGNATION_MASTER.DESIG_ID=EMP_MASTER.DESIG_ID WHERE EMP_ID=" + EmpCode;
        dr = objGenFun.dtrBindData(strDesig);
        if (dr.HasRows)
        {
            dr.Read();
            strDesigName = dr[0].ToString();
        }
        dr.Close();
        return strDesigName.Trim();
    }
    /// <summary>
    /// The inner join means an employee whose DESIG_ID has no DESIGNATION_MASTER row gets an empty
    /// string, even if EMP_MASTER holds a value.
    /// </summary>
    public string getDesigid(string EmpCode)
    {
        string delgnid = string.Empty;
        if (!IsWholeNumber(EmpCode))
        {
            return delgnid;
        }
        string strDesig = "SELECT EMP_MASTER.DESIG_ID FROM DESIGNATION_MASTER INNER JOIN EMP_MASTER ON  DESIGNATION_MASTER.DESIG_ID=EMP_MASTER.DESIG_ID WHERE EMP_ID=" + EmpCode;
        dr = objGenFun.dtrBindData(strDesig);
        if (dr.HasRows)
        {
            dr.Read();
            delgnid = dr[0].ToString();
        }
        dr.Close();
        return delgnid.Trim();
    }
    public string getEmpDeptid(int EmpCode)
    {
        string depmtid = string.Empty;
        string strDesig = "SELECT DEPT_ID FROM EMP_MASTER WHERE EMP_ID=" + EmpCode.ToString();
        dr = objGenFun.dtrBindData(strDesig);
        if (dr.HasRows)
        {
            dr.Read();
            depmtid = dr[0].ToString();
        }
        dr.Close();
        return depmtid.Trim();
    }
    public string getDeptName(int DeptID)
    {
        string deptname = string.Empty;
        string strDept = "SELECT DEPT_NAME FROM tblDept_Master WHERE ID=" + DeptID.ToString();
        dr = objGenFun.dtrBindData(strDept);
        if (dr.HasRows)
        {
            dr.Read();
            deptname = dr[0].ToString();
        }
        dr.Close();
        return deptname.Trim();
    }

    /// <summary>
    /// When no grade row exists, an empty string is returned.
    /// </summary>
    public string getEmpGrade(string strDesig)
    {
        // strGrade first holds the query text and is then reused for the result.
        string strGrade = "SELECT GRADE FROM DESIGNATION_MASTER WHERE DESIG_NAME ='" + REPLQ(strDesig ?? "") + "'";
        dr = objGenFun.dtrBindData(strGrade);
        if (dr.Read())
        {
            strGrade = dr[0].ToString();
        }
        else
        {
            strGrade = string.Empty;
        }
        dr.Close();
        return strGrade.Trim();
    }

    public string getDeptNameOnly(int DeptID)
    {
        string deptname = string.Empty;
        string strDept;
        // The CASE cuts the name at the first "CLINICAL", or failing that at "MEDICAL"; for
        // example, "GENERAL MEDICAL" becomes "GENERAL ", which the Trim below reduces to
        // "GENERAL".
        strDept = "SELECT DEPT_NAME=CASE WHEN (CHARINDEX('CLINICAL',DEPT_NAME)>0 ) THEN LEFT(DEPT_NAME,CHARINDEX('CLINICAL',DEPT_NAME)-1) WHEN (CHARINDEX('MEDICAL',DEPT_NAME)>0) THEN LEFT(DEPT_NAME,CHARINDEX('MEDICAL',DEPT_NAME)-1)ELSE DEPT_NAME END FROM tblDept_Master WHERE ID=" + DeptID.ToString();
        dr = objGenFun.dtrBindData(strDept);
        if (dr.HasRows)
        {
            dr.Read();
            deptname = dr[0].ToString();
        }
        dr.Close();
        return deptname.Trim();
    }
    public int getWardID(string WardName)
    {
        int wardid = 0;
        string strWard = "SELECT ID FROM tblWardMaster WHERE WARD_NAME='" + REPLQ(WardName.Trim()) + "'";
        dr = objGenFun.dtrBindData(strWard);
        if (dr.HasRows)
        {
            dr.Read();
            wardid = Convert.ToInt32(dr[0]);
        }
        dr.Close();
        return wardid;
    }

    public string getWardName(int WardID)
    {
        string wardname = string.Empty;
        string strWard = "SELECT WARD_NAME FROM tblWardMaster WHERE ID=" + WardID.ToString();
        dr = objGenFun.dtrBindData(strWard);
        if (dr.HasRows)
        {
            dr.Read();
            wardname = dr[0].ToString();
        }
        dr.Close();
        return wardname.Trim();
    }
    /// <summary>
    /// Picks a salutation in three steps: a stored INITIAL, then "Dr. " when the employee's post is
    /// "DOCTOR", then "Mr. " or "Ms. " from SEX.
    /// </summary>
    public string getInitial(int empID)
    {
        string strgender = "SELECT INITIAL FROM EMP_MASTER WHERE EMP_ID=" + empID.ToString();
        dr = objGenFun.dtrBindData(strgender);
        // A stored initial is returned as it is; the fallback values end with a space.
        if (dr.Read() && dr[0].ToString() != "")
        {
            string initial = dr[0].ToString();
            dr.Close();
            return initial;
        }
        dr.Close();
        strgender = "SELECT POST FROM EMP_POST WHERE POST_ID=(SELECT POST_ID FROM DESIGNATION_MASTER WHERE DESIG_ID=(SELECT DESIG_ID FROM EMP_MASTER WHERE EMP_ID=" + empID.ToString() + "))";
        dr = objGenFun.dtrBindData(strgender);
        if (dr.HasRows)
        {
            dr.Read();
            if (dr[0].ToString() == "DOCTOR")
            {
                dr.Close();
                return "Dr. ";
            }
        }
        dr.Close();
        strgender = "SELECT SEX FROM EMP_MASTER WHERE EMP_ID=" + empID.ToString();
        dr = objGenFun.dtrBindData(strgender);
        // This step expects the employee row to exist; reading dr[0] after a failed Read throws.
        dr.Read();
        string sex = dr[0].ToString();
        dr.Close();
        // Only "M" gives "Mr. "; any other value, including an empty one, gives "Ms. ".
        if (sex == "M")
        {
            return "Mr. ";
        }
        return "Ms. ";
    }
    /// <summary>
    /// The match is on the exact trimmed name. When names repeat, the first row returned is used,
    /// and no match gives 0.
    /// </summary>
    public int getEmpID(string EmpName)
    {
        int empcode = 0;
        string str = "SELECT EMP_ID FROM EMP_MASTER WHERE EMP_NAME='" + REPLQ(EmpName.Trim()) + "'";
        dr = objGenFun.dtrBindData(str);
        if (dr.HasRows)
        {
            dr.Read();
            empcode = Convert.ToInt32(dr[0]);
        }
        dr.Close();
        return empcode;
    }
    public string getEmpName(int EmpID)
    {
        string str = string.Empty;
        string strEmp = "SELECT EMP_NAME FROM Emp_Master WHERE EMP_ID=" + EmpID.ToString();
        dr = objGenFun.dtrBindData(strEmp);
        if (dr.HasRows)
        {
            dr.Read();
            str = dr[0].ToString();
        }
        dr.Close();
        return str.Trim();
    }
    /// <summary>
    /// The formatted name comes from the database function dbo.fn_GetEmpName, called with 0 and the
    /// employee id.
    /// </summary>
    public string getEmpNameWithInitial(int EmpID)
    {
        string str = string.Empty;
        string strEmp = "SELECT dbo.fn_GetEmpName(0,EMP_ID) AS EMP_NAME FROM Emp_Master WHERE EMP_ID=" + EmpID.ToString();
        dr = objGenFun.dtrBindData(strEmp);
        if (dr.HasRows)
        {
            dr.Read();
            str = dr[0].ToString();
        }
        dr.Close();
        return str.Trim();
    }

    /// <summary>
    /// Example: "alpha beta gamma" gives "A B G". Each space-separated piece contributes its first
    /// letter in upper case.
    /// </summary>
    public string getEmpNameInitials(int EmpID)
    {
        string str = string.Empty;
        string strEmp = "SELECT EMP_NAME FROM Emp_Master WHERE EMP_ID=" + EmpID.ToString();
        dr = objGenFun.dtrBindData(strEmp);
        if (dr.HasRows)
        {
            dr.Read();
            str = dr[0].ToString().Trim();
            // Only one pass of double-space replacement is made, so three or more spaces can leave
            // an empty piece, and Substring(0, 1) throws on it.
            str = str.Replace("  ", " ");
            string[] strTemp = str.Split(' ');
            str = "";
            for (int i = 0; i < strTemp.Length; i++)
            { str = str + strTemp[i].Substring(0, 1).ToUpper() + " "; }
        }
        dr.Close();
        return str.Trim();
    }
    /// <summary>
    /// Returns true only when exactly one PATIENT_MASTER row carries the number; zero or duplicate
    /// rows give false.
    /// </summary>
    public bool CheckHospitalNumber(string H_NO)
    {
        if (!IsWholeNumber(H_NO))
        {
            return false;
        }
        string str = "SELECT COUNT(H_NO) FROM PATIENT_MASTER WHERE H_NO =" + H_NO.Trim();
        int a;
        a = objGenFun.execute_scalar(str);
        if (a != 1)
        {
            return false;
        }
        else
        {
            return true;
        }
    }
    public int getStoreID(string StoreName)
    {
        int storeid = 0;
        string strStore = "SELECT ID FROM tblStore_MASTER WHERE STORE_NAME='" + REPLQ(StoreName.Trim()) + "'";
        dr = objGenFun.dtrBindData(strStore);
        if (dr.HasRows)
        {
            dr.Read();
            storeid = Convert.ToInt32(dr[0]);
        }
        dr.Close();
        return storeid;
    }


    public string getStoreName(int StoreID)
    {
        string storename = string.Empty;
        string strStore = "SELECT STORE_NAME FROM tblStore_Master WHERE ID=" + StoreID.ToString();
        dr = objGenFun.dtrBindData(strStore);
        if (dr.HasRows)
        {
            dr.Read();
            storename = dr[0].ToString();
        }
        dr.Close();
        return storename.Trim();


    }



    /// <summary>
    /// getDefultShift uses this name to choose the fallback shift.
    /// </summary>
    public string getInstituName(int EmpId)
    {
        string instiName = string.Empty;
        string strInsti = "SELECT INSTITUTION FROM TBLDEPT_MASTER INNER JOIN  EMP_MASTER ON DEPT_ID=ID WHERE EMP_ID=" + EmpId.ToString();
        dr = objGenFun.dtrBindData(strInsti);
        if (dr.HasRows)
        {
            dr.Read();
            instiName = dr[0].ToString();
        }
        dr.Close();
        return instiName.Trim();


    }
    /// <summary>
    /// Maps the department's INSTITUTION name to INSTITUTION.INS_ID through the join on INS_NAME.
    /// No match gives an empty string.
    /// </summary>
    public string getInstituid(int EmpId)
    {
        string instiName = string.Empty;
        string strInsti = "SELECT INSTITUTION FROM TBLDEPT_MASTER INNER JOIN  EMP_MASTER ON DEPT_ID=ID WHERE EMP_ID=" + EmpId.ToString();
        strInsti = "SELECT INSTITUTION.INS_ID FROM tblDept_Master INNER JOIN EMP_MASTER ON EMP_MASTER.DEPT_ID = tblDept_Master.ID INNER JOIN INSTITUTION ON tblDept_Master.INSTITUTION = INSTITUTION.INS_NAME WHERE     (EMP_MASTER.EMP_ID ="+EmpId.ToString()+")";
        dr = objGenFun.dtrBindData(strInsti);
        if (dr.HasRows)
        {
            dr.Read();
            instiName = dr[0].ToString();
        }
        dr.Close();
        return instiName.Trim();


    }
    /// <summary>
    /// Both columns are selected, but only the second one (INS_DESC, index 1) is returned.
    /// </summary>
    public string getFullInstituName(int EmpId)
    {
        string instiName = string.Empty;
        string strInsti = "SELECT     tblDept_Master.INSTITUTION, INSTITUTION.INS_DESC FROM tblDept_Master INNER JOIN EMP_MASTER ON EMP_MASTER.DEPT_ID = tblDept_Master.ID INNER JOIN INSTITUTION ON tblDept_Master.INSTITUTION = INSTITUTION.INS_NAME WHERE EMP_MASTER.EMP_ID=" + EmpId.ToString();
        dr = objGenFun.dtrBindData(strInsti);
        if (dr.HasRows)
        {
            dr.Read();
            instiName = dr[1].ToString();
        }
        dr.Close();
        return instiName.Trim();


    }

    public string getHOI(string m_instituteName)
    {
        string hoi = string.Empty;
        string strhoi = "SELECT HEAD FROM institution  WHERE INS_NAME='" + REPLQ(m_instituteName ?? "") + "'";
        dr = objGenFun.dtrBindData(strhoi);
        if (dr.HasRows)
        {
            dr.Read();
            hoi = dr[0].ToString();
        }
        dr.Close();
        return hoi.Trim();


    }
    /// <summary>
    /// Builds a breadcrumb for the page. With a equal to 1, the parent's PAGE_NAME is appended;
    /// otherwise the page's TITLE is appended. The page's own PAGE_NAME follows, with the entries
    /// joined by the HTML entity for ».
    /// </summary>
    public string getPageName(string url, string path,int a)
    {
        string strpagename;
        string Path = path;
        // Only the last '/' segment is kept, for example "Leave.aspx" from "x/y/Leave.aspx". The
        // LIKE '%…' patterns then match any PAGE_URL ending in that text.
        url = url.Split('/').GetValue(url.Split('/').Length - 1).ToString();
        if (a == 1)
        {
            // The parent is the row marked PAGE_RIGHT_ID '-1' whose PAGE_LEFT_ID equals the
            // current page's PAGE_RIGHT_ID.
            strpagename = "SELECT PAGE_NAME FROM PAGE_MAPING WHERE PAGE_RIGHT_ID='-1' AND PAGE_LEFT_ID IN (SELECT PAGE_RIGHT_ID FROM PAGE_MAPING WHERE PAGE_URL LIKE '%" + REPLQ(url) + "')";
        }
        else
        {
            strpagename = "SELECT TITLE FROM PAGE_MAPING WHERE PAGE_URL LIKE '%" + REPLQ(url) + "'";
        }
        dr = objGenFun.dtrBindData(strpagename);
        if (dr.HasRows)
        {
            dr.Read();
            Path = Path + "&#187;" + dr[0].ToString();
        }
        dr.Close();
        strpagename = "SELECT PAGE_NAME FROM PAGE_MAPING WHERE PAGE_URL LIKE '%" + REPLQ(url) + "'";
            
        dr = objGenFun.dtrBindData(strpagename);
        if (dr.HasRows)
        {
            dr.Read();
            Path = Path + "&#187;" + dr[0].ToString();
        }
        else
        {
            // With no mapping for the page, the whole path built so far is replaced with a fixed
            // trail chosen by the file name before its first dot, or with an empty string.
            string[] st = url.Split('.');
            if (st[0] == "Defult")
            {
                Path = "Home";
            }
            else if (st[0] == "mainpage")
            {
                Path = "Home&#187;CrhMain";
            }
            else if (st[0] == "HRDmain")
            {
                Path = "Home&#187;HrdMain";
            }
            else
            {
                Path = "";
            }
        }
        
        dr.Close();
            return Path;
    }

    /// <summary>
    /// True when at least one ECSH_PATIENT_MASTER row has this IP_NO.
    /// </summary>
    public bool EchsStatus(int IP_NO)
    {
        int yn;
        yn = objGenFun.execute_scalar("SELECT COUNT(*) FROM ECSH_PATIENT_MASTER WHERE IP_NO=" + IP_NO.ToString());
        if (yn > 0)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Expects a pager row containing image buttons btnFirst, btnPrevious, btnNext and btnLast and
    /// a drop-down ddlPageSelector; a missing control makes FindControl return null, and the next
    /// access throws.
    /// </summary>
    public static void SetPagerButtonStates(
    GridView gridView, GridViewRow gvPagerRow, System.Web.UI.Page page)
    {
        int pageIndex = gridView.PageIndex;
        int pageCount = gridView.PageCount;

        ImageButton firstButton = (ImageButton)gvPagerRow.FindControl("btnFirst");
        ImageButton previousButton = (ImageButton)gvPagerRow.FindControl("btnPrevious");
        ImageButton nextButton = (ImageButton)gvPagerRow.FindControl("btnNext");
        ImageButton lastButton = (ImageButton)gvPagerRow.FindControl("btnLast");

        firstButton.Enabled = previousButton.Enabled = (pageIndex != 0);
        // Example: with 5 pages on index 4, First and Previous stay enabled while Next and Last
        // are disabled.
        nextButton.Enabled = lastButton.Enabled = (pageIndex < pageCount - 1);

        DropDownList itemList = (DropDownList)gvPagerRow.FindControl("ddlPageSelector");

        itemList.Items.Clear();
        for (int i = 1; i <= gridView.PageCount; i++)
        {
            itemList.Items.Add(i.ToString());
        }
        // Item i sits at index i - 1, so the zero-based PageIndex selects the page's own number.
        itemList.SelectedIndex = pageIndex;
    }

    /// <summary>
    /// Doubles single quotes so the text stays inside a quoted SQL literal; "it's" becomes "it''s".
    /// A null STR throws, which is why many callers pass value ?? "".
    /// </summary>
    public string REPLQ(string STR)
    {
        return STR.Replace("'", "''");
    }

    /// <summary>
    /// Redirect ends the response by throwing ThreadAbortException, which goes on past the empty
    /// catch; the finally clears the session value in either case, so the stored URL is used only once.
    /// </summary>
    public void GotoRequestPage()
    {
        try
        {
            // A missing "rUrl" key makes ToString throw NullReferenceException, which is caught;
            // the finally then stores an empty string.
            if (HttpContext.Current.Session["rUrl"].ToString() != "")
            {
                HttpContext.Current.Response.Redirect(HttpContext.Current.Session["rUrl"].ToString());
            }
        }
        catch (Exception)
        {

        }
        finally
        {
            HttpContext.Current.Session["rUrl"] = "";
        }
    }

    public bool CheckMail(string strEmail)
    {
        Regex objNotNaturalPattern = new Regex(@"^(([^<>()[\]\\.,;:\s@\""]+(\.[^<>()[\]\\.,;:\s@\""]+)*)|(\"".+\""))@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\])|(([a-zA-Z\-0-9]+\.)+[a-zA-Z]{2,}))$", RegexOptions.Compiled);
        Match m = objNotNaturalPattern.Match(strEmail);
        return m.Success;
    }

    /// <summary>
    /// Takes the primary holder's number only when that holder is active and valid_upto is still
    /// ahead, and falls back to the patient's relative record otherwise. Any exception gives "".
    /// </summary>
    public string getMedicareNo(int m_hospital_no)
    {
        try
        {
            string strSQL = "SELECT * FROM MCR_PRIMARY_HOLDER WHERE HOSPITAL_NO=" + m_hospital_no.ToString() + "  AND ISACTIVE=1 AND valid_upto>getdate()";
            DataSet objDS = objGenFun.execute_dataset("CHECK1", strSQL);
            int sCOUNT = objDS.Tables["CHECK1"].Rows.Count;
            if (sCOUNT > 0)
            {
                // Index 2 relies on the column order of SELECT * on MCR_PRIMARY_HOLDER.
                return objDS.Tables["CHECK1"].Rows[0][2].ToString();
            }
            else
            {
                return checkRelative(m_hospital_no);
            }

        }
        catch (Exception)
        {
            return "";
        }
    }

    /// <summary>
    /// Skips the active and validity filter for primary holders, but the relative fallback still
    /// requires an active holder.
    /// </summary>
    public string getMedicareNoAll(int m_hospital_no)
    {
        try
        {
            string strSQL = "SELECT * FROM MCR_PRIMARY_HOLDER WHERE HOSPITAL_NO=" + m_hospital_no.ToString();
            DataSet objDS = objGenFun.execute_dataset("CHECK1", strSQL);
            int sCOUNT = objDS.Tables["CHECK1"].Rows.Count;
            if (sCOUNT > 0)
            {
                return objDS.Tables["CHECK1"].Rows[0][2].ToString();
            }
            else
            {
                return checkRelative(m_hospital_no);
            }

        }
        catch (Exception)
        {
            return "";
        }
    }
    private string checkRelative(int m_HNO)
    {
        try
        {
            string strSQL = "SELECT dbo.PatientName(B.H_NO) AS P_NAME, A.RELATION, A.REL_HOSPITAL_NO, C.MCR_CODE, CASE C.PLAN_TYPE WHEN 'F' THEN 'FAMILY' WHEN 'S' THEN 'SINGLE' ELSE '' END AS PLAN_TYPE, C.VALID_UPTO, A.SLNO, A.PHOTO_PATH " +
                     "FROM MCR_RELATIVE AS A INNER JOIN PATIENT_MASTER AS B ON A.REL_HOSPITAL_NO = B.H_NO INNER JOIN MCR_PRIMARY_HOLDER AS C ON A.PRI_HOSPITAL_NO = C.HOSPITAL_NO WHERE A.REL_HOSPITAL_NO=" + m_HNO.ToString() + "  AND C.ISACTIVE=1";

            DataSet dsRelative = objGenFun.execute_dataset("CHECK3", strSQL);
            int rCOUNT = dsRelative.Tables["CHECK3"].Rows.Count;
            if (rCOUNT > 0)
            {
                // Returns MCR_CODE and SLNO joined by "-".
                return dsRelative.Tables["CHECK3"].Rows[0][3].ToString() + "-" + dsRelative.Tables["CHECK3"].Rows[0][6].ToString();
            }
            else
            {
                return "";
            }
        }
        catch (Exception)
        {
            return "";
        }
    }
    public string checkInsuranceExternal(int m_HNO)
    {
        try
        {
            // Matches only forms with status 1, fewer than 6 OPD visits, today inside the validity
            // range, a positive hospital number and a FORM_NO starting with "SIK". The result is
            // FORM_NO and FAMILY_ID joined by "-".
            string strSQL = "SELECT SMSS_DETAILS.FORM_NO, SMSS_DETAILS.FAMILY_ID, SMSS_MASTER.VALID_TO FROM SMSS_MASTER INNER JOIN SMSS_DETAILS ON SMSS_MASTER.FORM_NO = SMSS_DETAILS.FORM_NO WHERE (SMSS_MASTER.STATUS = 1) AND SMSS_MASTER.OPD_COUNT<6 AND (SMSS_MASTER.VALID_FROM < GETDATE()) AND (CONVERT(DATE,GETDATE())<= CONVERT(DATE,SMSS_MASTER.VALID_TO)) AND SMSS_DETAILS.CRH_H_NO > 0 AND SMSS_DETAILS.CRH_H_NO=" + m_HNO.ToString() + "AND SMSS_MASTER.FORM_NO like 'SIK%'";

            DataSet dsRelative = objGenFun.execute_dataset("CHECK4", strSQL);
            int rCOUNT = dsRelative.Tables["CHECK4"].Rows.Count;
            if (rCOUNT > 0)
            {
                return dsRelative.Tables["CHECK4"].Rows[0][0].ToString() + "-" + dsRelative.Tables["CHECK4"].Rows[0][1].ToString();
            }
            else
            {
                return "";
            }
        }
        catch (Exception)
        {
            return "";
        }
    }
    /// <summary>
    /// True when the employee is HOD of any department; the overload below narrows this to one
    /// department ID.
    /// </summary>
    public bool isHod(string ecod)
    {
        bool hod = false;
        if (!IsWholeNumber(ecod))
        {
            return hod;
        }
        string strhod = "select * from TBLDEPT_MASTER where HOD=" + ecod;
        dr = objGenFun.dtrBindData(strhod);
        hod = dr.HasRows;
        dr.Close();
        return hod;
    }
    public bool isHod(string ecod, int deptid)
    {
        bool hod = false;
        if (!IsWholeNumber(ecod))
        {
            return hod;
        }
        string strhod = "select * from TBLDEPT_MASTER where HOD=" + ecod + " AND ID=" + deptid.ToString();
        dr = objGenFun.dtrBindData(strhod);
        hod = dr.HasRows;
        dr.Close();
        return hod;
    }
    /// <summary>
    /// Returns the HOD value of the employee's own department as text, or an empty string.
    /// </summary>
    public string getEmpDeptHOD(int EmpCode)
    {
        string depmtHOD = string.Empty;
        string strDesig = "SELECT HOD FROM EMP_MASTER INNER JOIN tblDept_Master ON EMP_MASTER.DEPT_ID = tblDept_Master.ID  WHERE EMP_MASTER.EMP_ID=" + EmpCode.ToString();
        dr = objGenFun.dtrBindData(strDesig);
        if (dr.HasRows)
        {
            dr.Read();
            depmtHOD = dr[0].ToString();
        }
        dr.Close();
        return depmtHOD.Trim();
    }
    /// <summary>
    /// Returns the first column of the FACILITY_COMPLEX row, so it depends on that table's column
    /// order.
    /// </summary>
    public string getComplexId(string COM_NAME)
    {
        string complexId = string.Empty;
        string strSQL = "SELECT * FROM FACILITY_COMPLEX WHERE COMPLEX_NAME ='" + REPLQ(COM_NAME ?? "") + "'";
        dr = objGenFun.dtrBindData(strSQL);
        if (dr.HasRows)
        {
            dr.Read();
            complexId = dr[0].ToString();
        }
        dr.Close();
        return complexId.Trim();
    }
    /// <summary>
    /// "NA" rather than an empty string marks a missing room, here and in getRoomId.
    /// </summary>
    public string getRoomNo(int Emp_Code)
    {
        dr = objGenFun.dtrBindData("SELECT ROOM_NO FROM FACILITY_ROOM_TRAN INNER JOIN FACILITY_ROOMS ON FACILITY_ROOM_TRAN.ROOM_ID = FACILITY_ROOMS.ROOM_ID WHERE EMPLCODE=" + Emp_Code.ToString());
        if (dr.HasRows)
        {
            dr.Read();
            string room = dr[0].ToString();
            dr.Close();
            return room;
        }
        else
        {
            dr.Close();
            return "NA";
        }
    }
    public string getRoomId(string Room_no, string Complex_Name)
    {
        dr = objGenFun.dtrBindData("SELECT ROOM_ID FROM FACILITY_ROOMS INNER JOIN FACILITY_COMPLEX ON ID = COMPLEX_ID WHERE ROOM_NO='" + REPLQ(Room_no ?? "") + "' AND COMPLEX_NAME='" + REPLQ(Complex_Name ?? "") + "'");
        if (dr.HasRows)
        {
            dr.Read();
            string room = dr[0].ToString();
            dr.Close();
            return room;
        }
        else
        {
            dr.Close();
            return "NA";
        }
    }
    /// <summary>
    /// Assigns the new worklist entry to the department's staff in turn and returns false on any
    /// exception.
    /// </summary>
    public bool addToPhysioWorklist(int m_deptID, string m_serviceID, char m_billType, int m_billNO, int entry_by)
    {
        try
        {

            string strGetwl;
            int round;
            // round is today's entry count for the department modulo the staff count. Staff are
            // those whose fromdate falls on the same day as the latest fromdate before now.
            // Example: 7 entries today and 3 staff give round 1.
            strGetwl = "select (select count(*) from dept_worklist where dept_id=" + m_deptID.ToString() + " and convert(varchar,ENTRY_DT,103)= convert(varchar,getdate(),103))%(SELECT    count(*) FROM EmpLocation where location=" + m_deptID.ToString() + " and convert(varchar,fromdate,103)=(select convert(varchar,max(fromdate),103) from EmpLocation where location=" + m_deptID.ToString() + " and fromdate<getdate()))";
            round = objGenFun.execute_scalar(strGetwl);
            string userID = "";
            // The same date rule selects the staff rows ordered by id, so round indexes into this
            // list; round 1 picks the second employee.
            strGetwl = "SELECT empcode FROM EmpLocation where location=" + m_deptID.ToString() + " and convert(varchar,fromdate,103)=(select convert(varchar,max(fromdate),103)  from EmpLocation where location=" + m_deptID.ToString() + " and fromdate<getdate())order by id ";
            DataSet objDS3 = objGenFun.execute_dataset("CHECK1", strGetwl);
            int h_COUNT3 = objDS3.Tables["CHECK1"].Rows.Count;
            if (h_COUNT3 > 0)
            {
                // With no staff rows, userID stays empty and the insert text gets an empty value
                // slot; the failure that follows is caught and returns false.
                userID = objDS3.Tables["CHECK1"].Rows[round][0].ToString();
            }
            strGetwl = "INSERT INTO DEPT_WORKLIST (DEPT_ID,SERVICE_ID,BILL_TYPE,BILL_NO,ASSIGNED_PT_IT,ENTRY_BY ,ENTRY_DT) VALUES(" + m_deptID.ToString() + ",'" + REPLQ(m_serviceID ?? "") + "','" + m_billType + "'," + m_billNO + "," + userID + "," + entry_by + ",getdate())";
            objGenFun.execute_scalar(strGetwl);
            return true;
        }
        catch (Exception)
        {
            return false;
        }

    }

    /// <summary>
    /// Calls the SMS gateway at once and then records the message in SMS_MASTER, whatever the
    /// outcome of the call.
    /// </summary>
    public void SendSMSforHR(int SMS_ID, string SMS_HEADER, string SMS_CONTENT, string SMS_MOBILENO, string SMS_SENTTO, DateTime SMS_SCHEDULE_DATE, int INSERT_BY)
    {
        string str = "";
        SqlCommand cmd;
        try
        {
            // The gateway URL comes from the smsGatewayUrl app setting. The number gets the prefix
            // "91", and the content is placed into the query string as is, inside single quotes.
            System.Net.WebRequest req = System.Net.WebRequest.Create(System.Configuration.ConfigurationManager.AppSettings["smsGatewayUrl"] + "&mobileno=91" + SMS_MOBILENO + "&message='" + SMS_CONTENT + "'");
            System.Net.HttpWebResponse resp = (System.Net.HttpWebResponse)req.GetResponse();
            System.IO.Stream dataStream = resp.GetResponseStream();
            System.IO.StreamReader sr = new System.IO.StreamReader(dataStream);
            str = sr.ReadToEnd();
            sr.Close();
            dataStream.Close();
            resp.Close();
        }
        catch
        {

        }
        // The SMS_ID argument is replaced by the next ID from SMS_MASTER before it is stored.
        SMS_ID = objGenFun.nextID("SMS_ID", "SMS_MASTER");
        cmd = new SqlCommand();
        cmd.Parameters.Add(new SqlParameter("@SMS_ID", SMS_ID));
        cmd.Parameters.Add(new SqlParameter("@SMS_CONTENT", SMS_CONTENT));
        cmd.Parameters.Add(new SqlParameter("@SMS_HEADER", SMS_HEADER));
        cmd.Parameters.Add(new SqlParameter("@SMS_MOBILENO", SMS_MOBILENO));
        cmd.Parameters.Add(new SqlParameter("@SMS_SENTTO", SMS_SENTTO));
        cmd.Parameters.Add(new SqlParameter("@SMS_SENTFROM", INSERT_BY));
        cmd.Parameters.Add(new SqlParameter("@SMS_DATETIME", SMS_SCHEDULE_DATE));
        // The gateway's response body becomes the stored status; when the request fails, the
        // status is stored as an empty string.
        cmd.Parameters.Add(new SqlParameter("@SMS_STATUS", str));
        objGenFun.execute_SP("SMS_MASTER_INSERT", cmd);
    }
    /// <summary>
    /// Null or empty input comes back unchanged. For example, ("abcdef", 3) gives "abc", and a
    /// negative maxLength makes Substring throw.
    /// </summary>
    public string Truncate(string value, int maxLength)
    {
        if (string.IsNullOrEmpty(value)) return value;
        return value.Length > maxLength ? value.Substring(0, maxLength) : value;
    }
}
