/*
 * Calls UserMaster and CGenFunctions.SendSMSforHR directly and checks the outcome with SQL through
 * Db. Each test creates its own rows from the shared counter next, so tests neither collide with
 * each other nor with earlier runs. The connection test runs its calls through
 * Domain.RunOnSmallPool. The SMS tests read back what the gateway named in appSettings received,
 * or run in a second domain with that setting rewritten.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;
using NUnit.Framework;

namespace VelviRa.Tests
{
    /// <summary>UserMaster and CGenFunctions.SendSMSforHR, called as the hospital pages call them.</summary>
    [TestFixture]
    public class UserMasterTests
    {
        /// <summary>
        /// Seeded from milliseconds (ticks divided by 10000), wrapped below 100,000,000 so that
        /// later increments stay well inside int. Every use pre-increments it, so each test gets
        /// fresh numbers.
        /// </summary>
        static int next = (int)(DateTime.Now.Ticks / 10000 % 100000000);
        readonly UserMaster users = new UserMaster();

        /// <summary>an active account of its own: (login id, employee code)</summary>
        static Tuple<string, int> NewUser(string secQ = "Pet?", string secA = "Tom")
        {
            // The employee code doubles as the login suffix, for example 4521 gives login u4521,
            // and status 1 marks the account active.
            int emp = ++next;
            string login = "u" + emp;
            Db.Execute("INSERT INTO user_Master (login_id, password, EMP_CODE, secQuestion, secAns, status) VALUES (@p0, 'pw1', @p1, @p2, @p3, 1)",
                login, emp, secQ, secA);
            return Tuple.Create(login, emp);
        }

        [Test]
        public void GetUserDetail_RightPasswordOnly()
        {
            var u = NewUser();
            Db.Execute("INSERT INTO EMP_MASTER (EMP_ID, EMP_NAME) VALUES (@p0, 'Dr Meena')", u.Item2);
            // The employee name comes through because EMP_MASTER is keyed by the same number as
            // EMP_CODE.
            var rows = users.GetUserDetail(u.Item1, "pw1").Tables["UserMast"].Rows;
            Assert.AreEqual(1, rows.Count);
            Assert.AreEqual("Dr Meena", rows[0]["EMP_NAME"]);
            // A wrong password gives an empty table, not a missing table.
            Assert.AreEqual(0, users.GetUserDetail(u.Item1, "wrong").Tables["UserMast"].Rows.Count);
        }

        [Test]
        public void GetStudentDetail_ByAdmissionNumberAndPassword()
        {
            string adm = "A" + ++next;
            Db.Execute("INSERT INTO STD_MASTER (ADMNO, PASSWORD, STD_NAME) VALUES (@p0, 'spw', 'Asha Rao')", adm);
            var rows = users.GetStudentDetail(adm, "spw").Tables["StudentMast"].Rows;
            Assert.AreEqual(1, rows.Count);
            Assert.AreEqual("Asha Rao", rows[0]["STD_NAME"]);
            Assert.AreEqual(0, users.GetStudentDetail(adm, "x").Tables["StudentMast"].Rows.Count);
        }

        [Test]
        public void IsUserExist_ByNameOrEmployee()
        {
            var u = NewUser();
            // -1 matches no employee, so this passes on the login id alone; the next line passes
            // on the employee code alone.
            Assert.IsTrue(users.IsUserExist(u.Item1, -1));
            Assert.IsTrue(users.IsUserExist("nobody", u.Item2));
            Assert.IsFalse(users.IsUserExist("nobody" + ++next, next));
        }

        [Test]
        public void Password_ReadAndChange()
        {
            var u = NewUser();
            Assert.AreEqual("pw1", users.GetUserPassword(u.Item1));
            // UpdateUser returns the affected row count, here 1.
            Assert.AreEqual(1, users.UpdateUser(u.Item1, "pw2"));
            Assert.AreEqual("pw2", users.GetUserPassword(u.Item1));
        }

        [Test]
        public void GetUserName_OfEmployee()
        {
            var u = NewUser();
            Assert.AreEqual(u.Item1, users.GetUserName(u.Item2));
            // An unknown employee gives an empty string rather than null.
            Assert.AreEqual("", users.GetUserName(++next));
        }

        [Test]
        public void GetUserSecurityInfo_AndDefaults()
        {
            var u = NewUser();
            // The reader is disposed by using, which closes it.
            using (var r = users.GetUserSecurityInfo(u.Item2))
            {
                Assert.IsTrue(r.Read());
                Assert.AreEqual(u.Item1, r["login_id"]);
                Assert.AreEqual("pw1", r["password"]);
                Assert.AreEqual("Pet?", r["secQuestion"]);
                Assert.AreEqual("Tom", r["secAns"]);
            }
            // With null question and answer, fixed default texts are returned in their place.
            var none = NewUser(null, null);
            using (var r = users.GetUserSecurityInfo(none.Item2))
            {
                Assert.IsTrue(r.Read());
                Assert.AreEqual("No Security Question Defined.", r["secQuestion"]);
                Assert.AreEqual("No Security Answer Provided", r["secAns"]);
            }
        }

        [Test]
        public void LoadRights_PagesOfRole()
        {
            int role = ++next, page = ++next;
            Db.Execute("INSERT INTO Menu_Links (PAGE_LEFT_ID, PAGE_URL) VALUES (@p0, 'Admin/Report.aspx')", page);
            Db.Execute("INSERT INTO USER_RIGHTS (RoleID, PageLeftID) VALUES (@p0, @p1)", role, page);
            using (var r = users.LoadRights(role))
            {
                Assert.IsTrue(r.Read());
                Assert.AreEqual(page, Convert.ToInt32(r["PAGE_LEFT_ID"]));
                Assert.AreEqual("Admin/Report.aspx", r["PAGE_URL"]);
                // The role has exactly one page.
                Assert.IsFalse(r.Read());
            }
        }

        [Test]
        public void CreateUserName_ActiveAccount()
        {
            int emp = ++next;
            users.CreateUserName(emp, "c" + emp, "cpw", "City?", "Pune");
            Assert.IsTrue(users.IsUserExist("c" + emp, emp));
            Assert.AreEqual("cpw", users.GetUserPassword("c" + emp));
            Assert.AreEqual("c" + emp, users.GetUserName(emp));
            using (var r = users.GetUserSecurityInfo(emp))
            {
                Assert.IsTrue(r.Read());
                Assert.AreEqual("City?", r["secQuestion"]);
                Assert.AreEqual("Pune", r["secAns"]);
            }
        }

        [Test]
        public void Rights_AddThenRemove()
        {
            int role = ++next, page = ++next;
            users.AddRemoveRights(page, role);
            // The second add leaves a single row, so adding an existing pair creates no duplicate.
            users.AddRemoveRights(page, role);
            Assert.AreEqual(1, Convert.ToInt32(Db.Scalar("SELECT COUNT(*) FROM USER_RIGHTS WHERE RoleID = @p0 AND PageLeftID = @p1", role, page)));
            users.RemoveRights(page, role);
            Assert.AreEqual(0, Convert.ToInt32(Db.Scalar("SELECT COUNT(*) FROM USER_RIGHTS WHERE RoleID = @p0", role)));
        }

        [Test]
        public void AddEmployeeRole_ActiveRole()
        {
            int role = ++next, emp = ++next;
            users.AddEmployeeRole(role, emp, "admin", "ward duty");
            var t = Db.Table("SELECT AssignBy, Remark, Status FROM RoleDetail WHERE RoleID = @p0 AND EmplCode = @p1", role, emp);
            Assert.AreEqual(1, t.Rows.Count);
            Assert.AreEqual("admin", t.Rows[0]["AssignBy"]);
            Assert.AreEqual("ward duty", t.Rows[0]["Remark"]);
            Assert.AreEqual(1, Convert.ToInt32(t.Rows[0]["Status"]));
        }

        [Test]
        public void EveryCall_ReleasesItsConnection()
        {
            // EachCallThrice is static and builds its own UserMaster, so it needs no fixture state
            // inside the pool that RunOnSmallPool sets up.
            Domain.RunOnSmallPool(EachCallThrice);
        }

        static void EachCallThrice()
        {
            var users = new UserMaster();
            for (int i = 0; i < 3; i++)
            {
                int emp = ++next;
                users.CreateUserName(emp, "p" + emp, "pw", "Q?", "A");
                users.IsUserExist("p" + emp, emp);
                users.GetUserPassword("p" + emp);
                users.UpdateUser("p" + emp, "pw2");
                users.GetUserName(emp);
                // The employee number is used as both page and role, which is fresh for each loop
                // pass.
                users.AddRemoveRights(emp, emp);
                users.RemoveRights(emp, emp);
                users.AddEmployeeRole(emp, emp, "admin", "pool");
            }
        }

        static int NextSmsId()
        {
            // The id the next SMS row is expected to get; ISNULL makes it 1 on an empty table.
            return Convert.ToInt32(Db.Scalar("SELECT ISNULL(MAX(SMS_ID),0)+1 FROM SMS_MASTER"));
        }

        [Test]
        public void SendSMSforHR_SentAndLogged()
        {
            string text = "Shift" + ++next;
            int id = NextSmsId();
            new CGenFunctions().SendSMSforHR(0, "HR", text, "9800011122", "Ravi", DateTime.Today, 7);
            var t = Db.Table("SELECT SMS_CONTENT, SMS_MOBILENO, SMS_STATUS FROM SMS_MASTER WHERE SMS_ID = @p0", id);
            Assert.AreEqual(text, t.Rows[0]["SMS_CONTENT"]);
            Assert.AreEqual("9800011122", t.Rows[0]["SMS_MOBILENO"]);
            // A relative URI with a leading slash replaces the gateway URL's path and query and
            // keeps its scheme, host and port.
            string json = new WebClient().DownloadString(new Uri(new Uri(ConfigurationManager.AppSettings["smsGatewayUrl"]), "/WebSMS/sent"));
            // Single needs exactly one match; the counter makes the text unique.
            var got = new JavaScriptSerializer().Deserialize<List<Dictionary<string, string>>>(json).Single(m => m["message"].Contains(text));
            // The gateway gets the number with a 91 prefix, while the table keeps it as entered.
            Assert.AreEqual("919800011122", got["mobileno"]);
            // The table records the gateway's message id as the status.
            Assert.AreEqual(got["id"], t.Rows[0]["SMS_STATUS"]);
        }

        [Test]
        public void SendSMSforHR_NoGateway_LoggedWithEmptyStatus()
        {
            // the same settings in a second domain, the gateway address pointing where nothing listens
            int id = NextSmsId();
            // The second argument is a regular expression matching the whole smsGatewayUrl
            // setting, and the third is its replacement.
            Domain.RunWithSetting(SendUnanswered, "key=\"smsGatewayUrl\" value=\"[^\"]*\"", "key=\"smsGatewayUrl\" value=\"http://127.0.0.1:9/sms?u=x\"");
            var t = Db.Table("SELECT SMS_CONTENT, SMS_STATUS FROM SMS_MASTER WHERE SMS_ID = @p0", id);
            // The message is still logged when the gateway gives no answer, but its status stays
            // empty.
            Assert.AreEqual("Unanswered", t.Rows[0]["SMS_CONTENT"]);
            Assert.AreEqual("", t.Rows[0]["SMS_STATUS"]);
        }

        /// <summary>
        /// Static so it can run in the second domain without this instance.
        /// </summary>
        static void SendUnanswered()
        {
            new CGenFunctions().SendSMSforHR(0, "HR", "Unanswered", "9800011123", "Mala", DateTime.Today, 7);
        }
    }
}
