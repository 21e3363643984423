/*
 * Drives the administration pages over HTTP with Browser sessions logged in as "admin", then
 * checks the returned HTML, the final URL, rows read through Db and files in the site's UpFiles
 * folder. Each test makes its own session with Admin() and seeds its own rows with exam ids that
 * differ between tests, but all of them share one database and one site folder. Rows the tests
 * insert stay behind; only the publish test removes what it writes.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using NUnit.Framework;

namespace VelviRa.Tests
{
    /// <summary>The administration pages (Admin/) over HTTP, as an administrator uses them.</summary>
    [TestFixture]
    public class AdminPagesTests
    {
        /// <summary>
        /// ASP.NET prefixes controls inside the master page's MainContent placeholder with this, so
        /// posted field names and event targets must carry it for the page to bind them.
        /// </summary>
        const string M = "ctl00$MainContent$";
        /// <summary>
        /// Goes up three folders from the test build directory to the site's source folder, where
        /// the tests expect uploaded files to land.
        /// </summary>
        static readonly string Site = Path.GetFullPath(Path.Combine(TestContext.CurrentContext.TestDirectory, "..", "..", "..", "src", "VelviRa"));

        /// <summary>
        /// Pairs alternate key and value, so F("a", "1", "b", "2") gives {a: 1, b: 2}. A repeated
        /// key keeps its last value, and an odd count throws on kv[i + 1].
        /// </summary>
        static Dictionary<string, string> F(params string[] kv)
        {
            var d = new Dictionary<string, string>();
            for (int i = 0; i < kv.Length; i += 2) d[kv[i]] = kv[i + 1];
            return d;
        }

        /// <summary>
        /// Reads the login page first so that Html holds its form and hidden fields for PostBack.
        /// The browser comes back on whatever page the login leads to, so a wrong password leaves
        /// it on the login page.
        /// </summary>
        static Browser Admin(string password = "Admin@123")
        {
            var b = new Browser();
            b.Get("Admin/AdminLogin.aspx");
            b.PostBack("btnlogin", F("txtuserid", "admin", "txtpass", password));
            return b;
        }

        [Test]
        public void AdminPageWithoutSession_LandsOnLogin()
        {
            // A fresh Browser has no cookies and so no session. The page name is passed as the
            // assertion message to tell which page failed.
            foreach (string page in new[] { "Dashboard", "PubSemResult", "PublishSubject", "Report" })
            {
                var b = new Browser();
                b.Get("Admin/" + page + ".aspx");
                StringAssert.EndsWith("/Admin/AdminLogin.aspx", b.Url, page);
            }
        }

        [Test]
        public void Login_RefusesWrongPassword_ShowsIdAndName()
        {
            StringAssert.Contains("Invalid User ID or Password.", Admin("wrong").Html);
            var b = Admin();
            StringAssert.EndsWith("/Admin/Dashboard.aspx", b.Url);
            // The dashboard must show the employee id 1001 followed by that employee's name as
            // read from EMP_MASTER.
            StringAssert.Contains("1001 : " + Db.Scalar("SELECT EMP_NAME FROM EMP_MASTER WHERE EMP_ID = @p0", 1001), b.Html);
        }

        [Test]
        public void Logout_EndsTheSession()
        {
            var b = Admin();
            // The logout button sits on the master page outside MainContent, so it takes only the
            // ctl00$ prefix.
            b.PostBack("ctl00$btnlogout", F());
            StringAssert.EndsWith("/Admin/AdminLogin.aspx", b.Url);
            // Asking again for a protected page shows that the session is gone, not just that the
            // page changed.
            b.Get("Admin/PublishSubject.aspx");
            StringAssert.EndsWith("/Admin/AdminLogin.aspx", b.Url);
        }

        [Test]
        public void PublishSubject_CreatesExam_PublishesFiles_RefusesWrongType()
        {
            // The temporary folder is reused between runs, and its files are rewritten each time.
            string tmp = Path.Combine(Path.GetTempPath(), "velvira-admin");
            Directory.CreateDirectory(tmp);
            foreach (string f in new[] { "Anatomy.htm", "Physiology.htm", "notes.txt" })
                File.WriteAllText(Path.Combine(tmp, f), "<html><body>" + f + "</body></html>");
            // Uploads for exam "Publish Exam", semester 2, are expected in a folder named after
            // the exam and the semester.
            string dir = Path.Combine(Site, "UpFiles", "Publish Exam_2");
            try
            {
                var b = Admin();
                b.Get("Admin/PublishSubject.aspx");
                b.PostBack(M + "btncreate", F(M + "txtename", "Publish Exam"));
                string id = (string)Db.Scalar("SELECT EXAM_ID FROM STUDENT_EXAM_SUB_MASTER WHERE EXAM_NAME = @p0", "Publish Exam");
                StringAssert.Contains("value=\"" + id + "\"", b.Html);

                // The file inputs go under bare names, and passing files makes Browser post
                // multipart form data.
                b.PostBack(M + "btnsub", F(M + "ddlExam", id, M + "ddlCourse", "C03", M + "ddlsynum", "2"),
                    F("flpsub", Path.Combine(tmp, "Anatomy.htm"), "flpsub2", Path.Combine(tmp, "Physiology.htm")));
                foreach (string s in new[] { "Anatomy", "Physiology" })
                {
                    StringAssert.Contains("<a href='../UpFiles/Publish Exam_2/" + s + ".htm' target='_blank'>" + s + "</a>", b.Html);
                    FileAssert.Exists(Path.Combine(dir, s + ".htm"));
                }

                // One .txt file beside a valid .htm file must refuse the whole semester, so no
                // detail row for semester 3 may exist.
                b.PostBack(M + "btnsub", F(M + "ddlExam", id, M + "ddlCourse", "C03", M + "ddlsynum", "3"), F("flpsub", Path.Combine(tmp, "notes.txt"), "flpsub2", Path.Combine(tmp, "Anatomy.htm")));
                StringAssert.Contains("invalid file format", b.Html);
                Assert.AreEqual(0, Db.Scalar("SELECT COUNT(*) FROM STUDENT_EXAM_SUB_DETAIL WHERE EXAM_ID = @p0 AND SEM = '3'", id));

                // a file stands where the semester's folder goes: the upload fails, and says so
                File.WriteAllText(dir.Replace("_2", "_4"), "");
                b.PostBack(M + "btnsub", F(M + "ddlExam", id, M + "ddlCourse", "C03", M + "ddlsynum", "4"), F("flpsub", Path.Combine(tmp, "Anatomy.htm")));
                StringAssert.Contains("Unable to upload the files", b.Html);
            }
            finally
            {
                // Runs even when an assertion fails; the exam row itself stays in the database.
                if (Directory.Exists(dir)) Directory.Delete(dir, true);
                File.Delete(dir.Replace("_2", "_4"));
            }
        }

        [Test]
        public void PubSemResult_ListsFiltersAndDeletesExams()
        {
            // Gives exam B's stored file a real file, so deleting the exam can be seen to remove
            // it; exam A's file is never created.
            string file = Path.Combine(Site, "UpFiles", "SubjectWiseFiles", "812marks.xlsx");
            File.WriteAllText(file, "sheet");
            string sql = "INSERT INTO STUDENT_EXAM_SUB_MASTER(EXAM_ID, EXAM_NAME, EXAM_COURSE, EXAM_SEM, EXAM_FILE_NAME, EXAM_UPLOADED_FILE_PATH, EXAM_UP_BY, EXA_UP_DT)"
                + " VALUES(@p0, @p1, @p2, '1', @p3, @p3, '1001', GETDATE())";
            Db.Execute(sql, "8101/25", "List Exam A", "C03", "811marks.xlsx");
            Db.Execute(sql, "8102/25", "List Exam B", "C04", "812marks.xlsx");
            Db.Execute("INSERT INTO STUDENT_EXAM_SUB_DETAIL(EXAM_ID, REGNO, SUBJECT, GRADE) VALUES(@p0, 'R1', 'Anatomy', 'A')", "8102/25");

            var b = Admin();
            b.Get("Admin/PubSemResult.aspx");
            StringAssert.Contains("List Exam A", b.Html);
            StringAssert.Contains("List Exam B", b.Html);
            // Posting the course list as event target refills the exam list for course C04.
            b.PostBack(M + "ddlcrs", F(M + "ddlcrs", "C04"));
            StringAssert.Contains("value=\"8102/25\"", b.Html);
            b.PostBack(M + "btnshow", F(M + "ddlcrs", "C04", M + "ddlexams", "8102/25"));
            StringAssert.DoesNotContain("List Exam A", b.Html);
            StringAssert.Contains("List Exam B", b.Html);

            // The delete link's ctl number depends on its grid row, so it is found by pattern.
            // After the filter only exam B is listed, so the first match is B's link.
            b.PostBack(Regex.Match(b.Html, @"ctl00\$MainContent\$DT_EXAM\$ctl\d+\$lnkdelete").Value, F(M + "ddlcrs", "C04", M + "ddlexams", "8102/25"));
            Assert.AreEqual(0, Db.Scalar("SELECT COUNT(*) FROM STUDENT_EXAM_SUB_MASTER WHERE EXAM_ID = @p0", "8102/25"));
            Assert.AreEqual(0, Db.Scalar("SELECT COUNT(*) FROM STUDENT_EXAM_SUB_DETAIL WHERE EXAM_ID = @p0", "8102/25"));
            FileAssert.DoesNotExist(file);
            Assert.AreEqual(1, Db.Scalar("SELECT COUNT(*) FROM STUDENT_EXAM_SUB_MASTER WHERE EXAM_ID = @p0", "8101/25"));
        }

        [Test]
        public void Report_CourseTableExam_PagesAndExports()
        {
            Db.Execute("INSERT INTO STUDENT_EXAM_INS(INSTID, INSTNAME) VALUES('ADM1', 'Admin Test Institute')");
            Db.Execute("INSERT INTO STUDENT_EXAM_BATCH(BID, BNAME) VALUES('ADM1', '2020-2025')");
            Db.Execute("INSERT INTO STUDENT_EXAM_MASTER(EXAM_ID, EXAM_NAME, EXAM_INS, EXAM_COURSE, EXAM_BATCH, EXAM_YEAR, EXAM_UP_BY, EXA_UP_DT)"
                + " VALUES(8201, 'MBBS Report Exam', 'ADM1', 'C01', 'ADM1', '2025', '1001', GETDATE())");
            // Zero-padded numbers keep "01" from occurring in 10, 11 or 12. The assertions below
            // then imply ten rows a page, in registration-number order.
            for (int i = 1; i <= 12; i++)
                Db.Execute("INSERT INTO STUDENT_EXAM_MBBS_TB(EXAM_ID, S_REGNO, S_NAME, GTTL) VALUES(8201, @p0, @p1, '500')", "M8201-" + i.ToString("00"), "Student " + i);
            PagesAndExports("8201", "MBBS Report Exam", "M8201-");
        }

        [Test]
        public void Report_SubjectWiseExam_PagesAndExports()
        {
            Db.Execute("INSERT INTO STUDENT_EXAM_SUB_MASTER(EXAM_ID, EXAM_NAME, EXAM_COURSE, EXAM_SEM, EXAM_UP_BY, EXA_UP_DT) VALUES('8301/25', 'Subject Report Exam', 'C03', '1', '1001', GETDATE())");
            for (int i = 1; i <= 12; i++)
                Db.Execute("INSERT INTO STUDENT_EXAM_SUB_DETAIL(EXAM_ID, REGNO, SUBJECT, TOTAL, GRADE) VALUES('8301/25', @p0, 'Anatomy', '80', 'A')", "S8301-" + i.ToString("00"));
            PagesAndExports("8301/25", "Subject Report Exam", "S8301-");
        }

        /// <summary>
        /// Shared by both report tests; rptid takes either a numeric exam id or the "n/yy" form.
        /// </summary>
        static void PagesAndExports(string rptid, string name, string regno)
        {
            var b = Admin();
            b.Get("Admin/Report.aspx?rptid=" + rptid);
            StringAssert.Contains(name, b.Html);
            StringAssert.Contains(regno + "01", b.Html);
            StringAssert.DoesNotContain(regno + "11", b.Html);
            // A GridView paging postback: the grid is the event target and "Page$2" is the
            // argument.
            b.PostBack(M + "dtall", F("__EVENTARGUMENT", "Page$2"));
            StringAssert.Contains(regno + "11", b.Html);
            StringAssert.DoesNotContain(regno + "01", b.Html);
            // Browser.ContentType joins the content type with the Content-Disposition header, so
            // one string checks both. The export must hold all twelve rows, not just the page
            // shown.
            b.PostBack(M + "lnkexp", F());
            StringAssert.Contains("application/vnd.ms-excel", b.ContentType);
            StringAssert.Contains("attachment; filename=" + name.Replace(" ", "_"), b.ContentType);
            for (int i = 1; i <= 12; i++)
                StringAssert.Contains(regno + i.ToString("00"), b.Html);
        }
    }
}
