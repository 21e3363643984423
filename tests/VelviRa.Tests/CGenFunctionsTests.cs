/*
 * Tests CGenFunctions, the shared helper of the hospital pages, by calling its public methods on
 * rows each test inserts through Db.Execute, then comparing the return values or the rows read
 * back. Each test keeps to its own key range (8201 staff, 8301 patients, 8401 wards, 8601
 * attendance, 9xxx for misses and the worklist), so tests can share one database without seeing
 * each other's rows. Calls that need a paged GridView or a current HttpContext run inside
 * Domain.Run. Domain.Run hands back the string the called method stores under "result" in its
 * AppDomain data.
 */
using System;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.SessionState;
using System.Web.UI.WebControls;
using NUnit.Framework;

namespace VelviRa.Tests
{
    /// <summary>CGenFunctions as the hospital pages call it, on rows each test inserts (keys 8xxx/9xxx by test).</summary>
    [TestFixture]
    public class CGenFunctionsTests
    {
        /// <summary>
        /// One instance is shared by every test in the fixture. Its methods need no setup beyond
        /// the inserted rows.
        /// </summary>
        readonly CGenFunctions gen = new CGenFunctions();
        /// <summary>
        /// This is read once when the class loads, so every date in a run uses the same day.
        /// Attendance times are offsets from its midnight: for example, AddHours(9.1) is 09:06 and
        /// AddHours(17.1) is 17:06.
        /// </summary>
        static readonly DateTime Today = DateTime.Today;

        /// <summary>
        /// Gives the day-first text form, used where a column gets the date as a string (the roster
        /// row) instead of as a DateTime.
        /// </summary>
        static string Dmy(DateTime d) { return d.ToString("dd/MM/yyyy"); }

        [Test]
        public void FinancialYearAndTitleCase()
        {
            // The financial year starts in April. Before April it still belongs to the previous
            // calendar year, so fy is Year-1; from April on, fy is Year.
            int fy = Today.Month >= 4 ? Today.Year : Today.Year - 1;
            // Both years are cut to two digits, so an fy ending in 24 gives "24-25". One ending in
            // 99 gives "99-00", because (fy+1)%100 wraps.
            Assert.AreEqual((fy % 100).ToString("00") + "-" + ((fy + 1) % 100).ToString("00"), CGenFunctions.getFinancialYear());
            // Each word gets an upper-case first letter and a lower-case rest, whatever its input
            // case.
            Assert.AreEqual("Ravi Kumar", gen.ToTitleCase("RAVI kumar"));
        }

        [Test]
        public void ConvertNumberToWord_SpellsIndianUnits()
        {
            // Indian grouping splits 12345678 as 1 crore (10^7), 23 lac (10^5), 45 thousand, 6
            // hundred and 78. Each part is spelled in turn, and the result is trimmed before
            // comparing, so outer spaces are not checked here.
            Assert.AreEqual("One Crore Twenty Three Lac Forty Five Thousand Six Hundred Seventy Eight",
                new CGenFunctions().ConvertNumberToWord(12345678).Trim());
            // Crore is the largest unit, so 1000000014 is 100 crore (spelled "One Hundred Crore")
            // followed by 14. This result is compared untrimmed.
            Assert.AreEqual("One Hundred Crore Fourteen", gen.ConvertNumberToWord(1000000014));
        }

        /// <summary>
        /// Lists every attendance row of one employee as "ShiftID|InTime|OutTime", with rows joined
        /// by ";". A NULL column becomes empty text, so a row without an out time ends in "|".
        /// </summary>
        static string Att(int emp)
        {
            return string.Join(";", Db.Table("SELECT ShiftID, InTime, OutTime FROM AttendanceRegister WHERE EmplCode=@p0", emp)
                .Rows.Cast<System.Data.DataRow>().Select(r => string.Join("|", r.ItemArray)));
        }

        [Test]
        public void AttendanceInOutTime_MarksByShiftWindows()
        {
            // windows: shifts 1, 7, 10 in 08:30-09:30 and out 16:00-18:00; night shift 4 out 07:00-09:00
            Db.Execute("INSERT INTO ShiftDutyMaster VALUES(1,'09:00','17:00',30,30,60,60),(7,'09:00','17:00',30,30,60,60),"
                + "(10,'09:00','17:00',30,30,60,60),(4,'20:00','08:00',60,60,60,60)");
            // no roster, no config: shift 1; in, then the second punch closes the row
            gen.AttendanceInOutTime(8601, Today.AddHours(9.1));
            // 09:06 falls in shift 1's in window (08:30-09:30), so the punch opens a row holding
            // only InTime.
            Assert.AreEqual("1|09:06 AM|", Att(8601));
            // 17:06 falls in the out window (16:00-18:00), so it fills OutTime on the open row
            // instead of adding a second row.
            gen.AttendanceInOutTime(8601, Today.AddHours(17.1));
            Assert.AreEqual("1|09:06 AM|05:06 PM", Att(8601));
            // first punch in the out window
            gen.AttendanceInOutTime(8602, Today.AddHours(17.1));
            Assert.AreEqual("1||05:06 PM", Att(8602));
            // approved night shift 4 yesterday: closed this morning on yesterday's row
            Db.Execute("INSERT INTO DUTY_MASTER VALUES(8603, 8603)");
            // The roster puts 8603 on shift 4 for yesterday. The date goes in as day-first text
            // through Dmy.
            Db.Execute("INSERT INTO DUTY_ROSTER VALUES(8603, @p0, 4, 2)", Dmy(Today.AddDays(-1)));
            // Yesterday's night-shift row is left open, with only its 08:00 PM in time.
            Db.Execute("INSERT INTO AttendanceRegister(EmplCode, ShiftID, DutyDate, InTime) VALUES(8603, 4, @p0, '08:00 PM')", Today.AddDays(-1));
            // 08:06 lies in shift 4's out window (07:00-09:00), so the punch closes yesterday's
            // row instead of opening one for today.
            gen.AttendanceInOutTime(8603, Today.AddHours(8.1));
            // There is still one row: the output holds no ";".
            Assert.AreEqual("4|08:00 PM|08:06 AM", Att(8603));
            // default shift: the config row, and 10 for SMIT staff
            Db.Execute("INSERT INTO EMP_ATT_CONFIG VALUES(8604, 7)");
            Db.Execute("INSERT INTO tblDept_Master(ID, DEPT_NAME, INSTITUTION) VALUES(8605, 'PHYSIOTHERAPY', 'SMIT')");
            Db.Execute("INSERT INTO EMP_MASTER(EMP_ID, EMP_NAME, DEPT_ID) VALUES(8605, 'Smit Staff', 8605)");
            // Both punches at 09:06 fit the in window of shifts 7 and 10 alike, so only the choice
            // of default shift tells the two rows apart.
            gen.AttendanceInOutTime(8604, Today.AddHours(9.1));
            gen.AttendanceInOutTime(8605, Today.AddHours(9.1));
            Assert.AreEqual("7|09:06 AM|", Att(8604));
            // 8605 has no config row; the institution of its department leads to shift 10.
            Assert.AreEqual("10|09:06 AM|", Att(8605));
        }

        [Test]
        public void StaffDepartmentInstitutionLookups()
        {
            // The rows chain by key: employee 8201 holds designation 'D8201' and department 8201,
            // whose institution is 'SMC8201'. The last columns of the INSTITUTION and department
            // rows (8203, 8202) are what getHOI and getEmpDeptHOD return.
            Db.Execute("INSERT INTO INSTITUTION VALUES(8201, 'SMC8201', 'Sri Medical College', 8203)");
            Db.Execute("INSERT INTO tblDept_Master VALUES(8201, 'ANATOMY MEDICAL', 'SMC8201', 8202)");
            Db.Execute("INSERT INTO DESIGNATION_MASTER VALUES(8201, 'D8201', 'PROFESSOR 8201', 'G1', NULL)");
            Db.Execute("INSERT INTO EMP_MASTER VALUES(8201, 'ravi  kumar sen', 'D8201', 8201, 'Dr.', 'M')");
            // getID maps a designation code to its numeric ID. getDesigName and getDesigid go the
            // other way, taking the ID as text.
            Assert.AreEqual(8201, gen.getID("D8201"));
            Assert.AreEqual(8201, gen.getDeptID("ANATOMY MEDICAL"));
            Assert.AreEqual(8201, gen.getEmpID("ravi  kumar sen"));
            Assert.AreEqual("PROFESSOR 8201", gen.getDesigName("8201"));
            Assert.AreEqual("D8201", gen.getDesigid("8201"));
            Assert.AreEqual("8201", gen.getEmpDeptid(8201));
            Assert.AreEqual("ANATOMY MEDICAL", gen.getDeptName(8201));
            // Only 'ANATOMY' is kept from 'ANATOMY MEDICAL'.
            Assert.AreEqual("ANATOMY", gen.getDeptNameOnly(8201));
            // The grade is looked up by designation name, not by code or ID.
            Assert.AreEqual("G1", gen.getEmpGrade("PROFESSOR 8201"));
            Assert.AreEqual("ravi  kumar sen", gen.getEmpName(8201));
            // The stored initial 'Dr.' goes before the name with one space.
            Assert.AreEqual("Dr. ravi  kumar sen", gen.getEmpNameWithInitial(8201));
            // Each word gives one upper-case letter, and the double space in the name adds no
            // empty initial.
            Assert.AreEqual("R K S", gen.getEmpNameInitials(8201));
            Assert.AreEqual("SMC8201", gen.getInstituName(8201));
            Assert.AreEqual("8201", gen.getInstituid(8201));
            Assert.AreEqual("Sri Medical College", gen.getFullInstituName(8201));
            // The head of the institution is looked up by institution name and comes back as text.
            Assert.AreEqual("8203", gen.getHOI("SMC8201"));
            Assert.AreEqual("8202", gen.getEmpDeptHOD(8201));
            // nothing found
            Assert.AreEqual(0, gen.getID("D8299"));
            Assert.AreEqual("", gen.getEmpGrade("NO SUCH 8299"));
            Assert.AreEqual("", gen.getDesigName("8299"));
        }

        [Test]
        public void Lookups_ReleaseTheirConnections()
        {
            // The calls go through the connection pool set up by Domain.RunOnSmallPool. If a
            // lookup kept its connection, later calls would have to share what is left.
            Domain.RunOnSmallPool(EachLookupThrice);
        }

        /// <summary>each reader lookup three times, mostly on keys that find nothing</summary>
        static void EachLookupThrice()
        {
            var gen = new CGenFunctions();
            // Three rounds make each lookup run again while any connection an earlier round kept
            // is still held.
            for (int i = 0; i < 3; i++)
            {
                // Keys such as 9999 and "NONE" find nothing, so each lookup takes its empty-reader
                // path. getInitial(1001) is the one call on another key.
                gen.getID("D9999"); gen.getIP(9999); gen.getIPforaDate(9999, Today); gen.getDeptID("NONE");
                gen.getDesigName("9999"); gen.getDesigid("9999"); gen.getEmpDeptid(9999); gen.getDeptName(9999);
                gen.getEmpGrade("NONE"); gen.getDeptNameOnly(9999); gen.getWardID("NONE"); gen.getWardName(9999);
                gen.getInitial(1001); gen.getEmpID("NONE"); gen.getEmpName(9999); gen.getEmpNameWithInitial(9999);
                gen.getEmpNameInitials(9999); gen.getStoreID("NONE"); gen.getStoreName(9999); gen.getInstituName(9999);
                gen.getInstituid(9999); gen.getFullInstituName(9999); gen.getHOI("NONE"); gen.getPageName("/x/None.aspx", "", 1);
                gen.getEmpDeptHOD(9999); gen.getComplexId("NONE"); gen.getRoomNo(9999); gen.getRoomId("NONE", "NONE");
            }
        }

        [Test]
        public void IsHod_AnyDepartmentOrTheGivenOne()
        {
            // Employee 9201 is HOD of department 9201 only.
            Db.Execute("INSERT INTO tblDept_Master(ID, DEPT_NAME, HOD) VALUES(9201, 'CARDIOLOGY 9201', 9201)");
            // With one argument, the check is whether the employee heads any department.
            Assert.IsTrue(gen.isHod("9201"));
            Assert.IsFalse(gen.isHod("9202"));
            // With a department ID, the employee must head that department. For 9299 the result is
            // false, even though 9201 is a HOD elsewhere.
            Assert.IsTrue(gen.isHod("9201", 9201));
            Assert.IsFalse(gen.isHod("9201", 9299));
        }

        [Test]
        public void GetInitial_StoredThenDoctorThenBySex()
        {
            // Post 8501 is 'DOCTOR' and post 8502 is 'NURSE'. Designations D8501 and D8502 point
            // to them through their last column.
            Db.Execute("INSERT INTO EMP_POST VALUES(8501, 'DOCTOR'),(8502, 'NURSE')");
            Db.Execute("INSERT INTO DESIGNATION_MASTER VALUES(8501, 'D8501', 'SURGEON 8501', 'G1', 8501),(8502, 'D8502', 'NURSE 8502', 'G2', 8502)");
            // Only 8501 has a stored initial. The other three leave it NULL, so the fallbacks are
            // reached.
            Db.Execute("INSERT INTO EMP_MASTER VALUES(8501, 'Asha', 'D8501', NULL, 'Prof.', 'F'),(8502, 'Bina', 'D8501', NULL, NULL, 'F'),"
                + "(8503, 'Chand', 'D8502', NULL, NULL, 'M'),(8504, 'Devi', 'D8502', NULL, NULL, 'F')");
            // A stored initial is returned as stored, without the trailing space the derived ones
            // carry.
            Assert.AreEqual("Prof.", gen.getInitial(8501));
            // With no stored initial, a designation whose post is DOCTOR gives "Dr. ", even for F.
            Assert.AreEqual("Dr. ", gen.getInitial(8502));
            // Otherwise sex decides: M gives "Mr. " and F gives "Ms. ".
            Assert.AreEqual("Mr. ", gen.getInitial(8503));
            Assert.AreEqual("Ms. ", gen.getInitial(8504));
        }

        [Test]
        public void PatientAdmissionAndEchsLookups()
        {
            Db.Execute("INSERT INTO PATIENT_MASTER VALUES(8301, 'Asha')");
            // Admission 8301 starts ten days ago. The discharge inserted next ends it two days
            // ago.
            Db.Execute("INSERT INTO PATIENT_ADMISSION VALUES(8301, 8301, @p0)", Today.AddDays(-10));
            Db.Execute("INSERT INTO DISCH_SUMMARY VALUES(8301, @p0)", Today.AddDays(-2));
            Db.Execute("INSERT INTO ECSH_PATIENT_MASTER VALUES(8301)");
            Assert.IsTrue(gen.CheckHospitalNumber("8301"));
            Assert.IsFalse(gen.CheckHospitalNumber("8399"));
            // getIP gives the patient's admission number, or 0 when the patient has none.
            Assert.AreEqual(8301, gen.getIP(8301));
            Assert.AreEqual(0, gen.getIP(8399));
            // Five days ago lies inside the stay, so the admission is found. Today is after the
            // discharge, so the result is 0.
            Assert.AreEqual(8301, gen.getIPforaDate(8301, Today.AddDays(-5)));
            Assert.AreEqual(0, gen.getIPforaDate(8301, Today));
            // The result is true for a patient with an ECSH_PATIENT_MASTER row and false
            // otherwise.
            Assert.IsTrue(gen.EchsStatus(8301));
            Assert.IsFalse(gen.EchsStatus(8399));
        }

        [Test]
        public void WardStoreComplexAndRoomLookups()
        {
            Db.Execute("INSERT INTO tblWardMaster VALUES(8401, 'WARD 8401')");
            Db.Execute("INSERT INTO tblStore_Master VALUES(8401, 'STORE 8401')");
            Db.Execute("INSERT INTO FACILITY_COMPLEX VALUES(8401, 'BLOCK 8401')");
            // Room 8402, numbered 'R-12', lies in complex 8401. The FACILITY_ROOM_TRAN row ties
            // room 8402 to 8401.
            Db.Execute("INSERT INTO FACILITY_ROOMS VALUES(8402, 'R-12', 8401)");
            Db.Execute("INSERT INTO FACILITY_ROOM_TRAN VALUES(8402, 8401)");
            Assert.AreEqual(8401, gen.getWardID("WARD 8401"));
            Assert.AreEqual("WARD 8401", gen.getWardName(8401));
            Assert.AreEqual(8401, gen.getStoreID("STORE 8401"));
            Assert.AreEqual("STORE 8401", gen.getStoreName(8401));
            // getComplexId and getRoomId return text, unlike the numeric ward and store IDs.
            Assert.AreEqual("8401", gen.getComplexId("BLOCK 8401"));
            // The room number is found from 8401 through the FACILITY_ROOM_TRAN row.
            Assert.AreEqual("R-12", gen.getRoomNo(8401));
            Assert.AreEqual("8402", gen.getRoomId("R-12", "BLOCK 8401"));
            Assert.AreEqual(0, gen.getWardID("WARD 8499"));
            Assert.AreEqual("", gen.getStoreName(8499));
            // Room lookups give "NA" on a miss, not "".
            Assert.AreEqual("NA", gen.getRoomNo(8499));
            Assert.AreEqual("NA", gen.getRoomId("R-12", "BLOCK 8499"));
        }

        [Test]
        public void GetPageName_BreadcrumbAndFallbacks()
        {
            // Page 8702 has parent 8701 'Reports', whose parent -1 marks the top. The page's own
            // name is 'Exam Report', its description is 'Exam-wise report', and its app-relative
            // path '~/Admin/ExamReport8702.aspx' matches the end of the requested path.
            Db.Execute("INSERT INTO PAGE_MAPING VALUES(8701, -1, 'Reports', NULL, NULL),"
                + "(8702, 8701, 'Exam Report', 'Exam-wise report', '~/Admin/ExamReport8702.aspx')");
            // In mode 1 the middle part is the parent's name. Parts are joined by &#187;, the HTML
            // entity for ».
            Assert.AreEqual("Home&#187;Reports&#187;Exam Report", gen.getPageName("/site/Admin/ExamReport8702.aspx", "Home", 1));
            // In mode 0 the page's own description takes that middle place.
            Assert.AreEqual("Home&#187;Exam-wise report&#187;Exam Report", gen.getPageName("/site/Admin/ExamReport8702.aspx", "Home", 0));
            // Some file names skip the table: Defult.aspx gives just "Home", whatever the second
            // argument is.
            Assert.AreEqual("Home", gen.getPageName("/site/Defult.aspx", "x", 0));
            Assert.AreEqual("Home&#187;CrhMain", gen.getPageName("/site/mainpage.aspx", "x", 0));
            Assert.AreEqual("Home&#187;HrdMain", gen.getPageName("/site/HRDmain.aspx", "x", 0));
            // An unmapped page gives "".
            Assert.AreEqual("", gen.getPageName("/site/Other8799.aspx", "x", 0));
        }

        [Test]
        public void SetPagerButtonStates_OnTheLastPage()
        {
            // Five items at two per page make three pages (2, 2, 1). On the last page, First and
            // Previous stay enabled while Next and Last are off, and the selector lists 1 to 3
            // with 3 selected.
            Assert.AreEqual("True True False False|1 2 3|3", Domain.Run(LastOfThreePages));
        }

        /// <summary>buttons First Previous Next Last enabled | page list | selected page</summary>
        static void LastOfThreePages()
        {
            // PageIndex is zero-based, so 2 is the third and last page.
            var grid = new GridView { AllowPaging = true, PageSize = 2, PageIndex = 2, DataSource = new[] { 1, 2, 3, 4, 5 } };
            grid.DataBind();
            // The pager row is built by hand with the controls that SetPagerButtonStates finds by
            // ID: four ImageButtons and ddlPageSelector, all in one cell.
            var row = new GridViewRow(0, 0, DataControlRowType.Pager, DataControlRowState.Normal);
            var cell = new TableCell();
            row.Cells.Add(cell);
            string[] ids = { "btnFirst", "btnPrevious", "btnNext", "btnLast" };
            foreach (string id in ids)
                cell.Controls.Add(new ImageButton { ID = id });
            var list = new DropDownList { ID = "ddlPageSelector" };
            cell.Controls.Add(list);
            CGenFunctions.SetPagerButtonStates(grid, row, null);
            // The stored result gives Enabled for each button in ids order, then the selector's
            // item texts, then its selected value.
            AppDomain.CurrentDomain.SetData("result", string.Join(" ", ids.Select(id => ((ImageButton)row.FindControl(id)).Enabled)) + "|"
                + string.Join(" ", list.Items.Cast<ListItem>().Select(i => i.Text)) + "|" + list.SelectedValue);
        }

        [Test]
        public void ReplqCheckMailTruncate()
        {
            // Each single quote is doubled, as a SQL string literal needs.
            Assert.AreEqual("O''Neil", gen.REPLQ("O'Neil"));
            Assert.IsTrue(gen.CheckMail("ravi.sen@example.co.in"));
            // An address with no dot after the @ is refused.
            Assert.IsFalse(gen.CheckMail("ravi.sen@example"));
            Assert.AreEqual("abc", gen.Truncate("abcdef", 3));
            // A string no longer than the limit comes back unchanged, and null stays null.
            Assert.AreEqual("ab", gen.Truncate("ab", 3));
            Assert.IsNull(gen.Truncate(null, 3));
        }

        [Test]
        public void GotoRequestPage_RedirectsOnceToTheStoredUrl()
        {
            // The first call finds no stored URL, so it neither redirects nor sets the session,
            // giving "|". The second call redirects to the stored URL and leaves the session value
            // empty, giving "/Admin/Report.aspx|".
            Assert.AreEqual("|/Admin/Report.aspx|", Domain.Run(GotoRequestPageTwice));
        }

        /// <summary>no stored URL, then one: "redirect location|session value" after each</summary>
        static void GotoRequestPageTwice()
        {
            // A bare request plus a response writing to a StringWriter is enough for a redirect to
            // set RedirectLocation without a real client.
            var ctx = new HttpContext(new HttpRequest("", "http://127.0.0.1/x.aspx", ""), new HttpResponse(new StringWriter()));
            // An in-process session is attached because the URL to return to is kept under the
            // session key "rUrl".
            SessionStateUtility.AddHttpSessionStateToContext(ctx, new HttpSessionStateContainer("s8", new SessionStateItemCollection(),
                new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            // GotoRequestPage takes no arguments, so the context must be current before it is
            // called.
            HttpContext.Current = ctx;
            new CGenFunctions().GotoRequestPage();
            string result = ctx.Response.RedirectLocation + "|" + ctx.Session["rUrl"];
            ctx.Session["rUrl"] = "/Admin/Report.aspx";
            new CGenFunctions().GotoRequestPage();
            AppDomain.CurrentDomain.SetData("result", result + ctx.Response.RedirectLocation + "|" + ctx.Session["rUrl"]);
        }

        [Test]
        public void MedicareNumber_HolderRelativeOrNone()
        {
            // Holder 8801's number is valid for 30 more days with flag 1. Holder 8803's number
            // ended yesterday with flag 0.
            Db.Execute("INSERT INTO MCR_PRIMARY_HOLDER VALUES(8801, 'F', 'MCR8801', @p0, 1),(8803, 'S', 'MCR8803', @p1, 0)",
                Today.AddDays(30), Today.AddDays(-1));
            Db.Execute("INSERT INTO PATIENT_MASTER VALUES(8802, 'Son of 8801')");
            // Patient 8802 is relative number 3 of holder 8801.
            Db.Execute("INSERT INTO MCR_RELATIVE VALUES(3, 8801, 8802, 'SON', NULL)");
            Assert.AreEqual("MCR8801", gen.getMedicareNo(8801));
            // A relative gets the holder's number followed by "-" and the relative's number.
            Assert.AreEqual("MCR8801-3", gen.getMedicareNo(8802));
            // getMedicareNo gives "" for 8803's lapsed row, while getMedicareNoAll still returns
            // that number.
            Assert.AreEqual("", gen.getMedicareNo(8803));
            Assert.AreEqual("MCR8803", gen.getMedicareNoAll(8803));
            Assert.AreEqual("", gen.getMedicareNoAll(8899));
        }

        [Test]
        public void CheckInsuranceExternal_ActiveSikFormsUnderSixVisits()
        {
            // form, visits, valid to (days from today), hospital number
            var forms = new[] { Tuple.Create("SIK8901", 5, 10, 8901), Tuple.Create("ABC8902", 0, 10, 8902),
                Tuple.Create("SIK8903", 6, 10, 8903), Tuple.Create("SIK8904", 0, -1, 8904) };
            foreach (var f in forms)
            {
                // Every form was issued ten days ago; its valid-to day is today plus Item3.
                Db.Execute("INSERT INTO SMSS_MASTER VALUES(@p0, 1, @p1, @p2, @p3)", f.Item1, f.Item2, Today.AddDays(-10), Today.AddDays(f.Item3));
                // The detail row ties the form to hospital number Item4, with family ID "FAM" plus
                // that number.
                Db.Execute("INSERT INTO SMSS_DETAILS VALUES(@p0, @p1, @p2)", f.Item1, "FAM" + f.Item4, f.Item4);
            }
            // A match gives the form ID and the family ID joined by "-".
            Assert.AreEqual("SIK8901-FAM8901", gen.checkInsuranceExternal(8901));
            Assert.AreEqual("", gen.checkInsuranceExternal(8902));
            Assert.AreEqual("", gen.checkInsuranceExternal(8903));
            Assert.AreEqual("", gen.checkInsuranceExternal(8904));
        }

        [Test]
        public void AddToPhysioWorklist_RoundRobinOverLatestRoster()
        {
            // latest roster (yesterday) has 9101..9103; one entry already today, so the second gets it
            Db.Execute("INSERT INTO EmpLocation VALUES(9001, 9100, 9001, @p0),(9002, 9101, 9001, @p1),(9003, 9102, 9001, @p1),(9004, 9103, 9001, @p1)",
                Today.AddDays(-10), Today.AddDays(-1));
            // One worklist entry already exists today for department 9001, so the new entry is the
            // second of the day.
            Db.Execute("INSERT INTO DEPT_WORKLIST(DEPT_ID, ENTRY_DT) VALUES(9001, GETDATE())");
            Assert.IsTrue(gen.addToPhysioWorklist(9001, "PT01", 'O', 55, 9100));
            // The second entry of the day goes to the second rostered staff member, 9102.
            Assert.AreEqual(9102, Db.Scalar("SELECT ASSIGNED_PT_IT FROM DEPT_WORKLIST WHERE DEPT_ID=9001 AND BILL_NO=55"));
            // no staff on the department's roster
            Assert.IsFalse(gen.addToPhysioWorklist(9002, "PT01", 'O', 56, 9100));
            // The failed call also writes no worklist row.
            Assert.AreEqual(0, Db.Scalar("SELECT COUNT(*) FROM DEPT_WORKLIST WHERE DEPT_ID=9002"));
        }
    }
}
