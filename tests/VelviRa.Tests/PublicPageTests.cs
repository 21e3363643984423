/*
 * Drives Default.aspx through a Browser as a student would: choose a course (a postback), pass the
 * captcha, then post the registration number with a button. Each result test first deletes, then
 * inserts, its own exam and marks rows. It strips tags from the returned page with Text, looks for
 * the expected phrases, and checks that one row was logged in STUDENT_SEARCH_RECORD for the number
 * searched. The batch row made once per fixture supplies the batch name every exam refers to.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using NUnit.Framework;

namespace VelviRa.Tests
{
    /// <summary>Default.aspx as a student uses it: pick a course, enter the registration number, read the marks.</summary>
    [TestFixture]
    public class PublicPageTests
    {
        [OneTimeSetUp]
        public void Batch()
        {
            // The row is deleted first, so the fixture can run again on the same database without
            // a duplicate key.
            Db.Execute("DELETE FROM STUDENT_EXAM_BATCH WHERE BID=@p0", "B90");
            Db.Execute("INSERT INTO STUDENT_EXAM_BATCH(BID, BNAME) VALUES(@p0, @p1)", "B90", "Batch 2022-2027");
        }

        /// <summary>opens the page, picks the course (a postback) and clicks the button with the number</summary>
        static Browser Search(string course, string regNo, string button = "btnshow")
        {
            var b = new Browser();
            b.Get("Default.aspx");
            // The course is picked first, as its own postback with the number left empty. The page
            // it returns carries the buttons for that course.
            b.PostBack("ddlcourse", new Dictionary<string, string> { ["ddlcourse"] = course, ["txtRegNo"] = "" });
            // The tick is solved between the two postbacks, so the search below is the one search
            // the tick allows.
            CaptchaTests.Solve(b);
            b.PostBack(button, new Dictionary<string, string> { ["ddlcourse"] = course, ["txtRegNo"] = regNo });
            return b;
        }

        /// <summary>the page's text without tags, runs of white space made one space</summary>
        static string Text(string html)
        {
            // Tags become spaces before runs of white space collapse, so text from adjacent cells
            // stays apart.
            return Regex.Replace(Regex.Replace(html, "<[^>]*>", " "), @"\s+", " ");
        }

        [Test]
        public void Open_ListsCourses()
        {
            string html = new Browser().Get("Default.aspx");
            // "Select" heads the list, ahead of the courses C01 to C15.
            StringAssert.Contains("<option value=\"Select\">Select</option>", html);
            StringAssert.Contains("<option value=\"C01\">MBBS</option>", html);
            StringAssert.Contains("<option value=\"C15\">", html);
        }

        /// <summary>
        /// Each case gives the course's marks table, its mark columns, their values in the same
        /// order, and a phrase the page must show. Values are split on commas, so a single value
        /// cannot contain one.
        /// </summary>
        [TestCase(101, "C01", "STUDENT_EXAM_MBBS_TB", "S1,TH1,VIVA1,THIN1,THTTL1,PR1,PRIN1,PRTTL1,GTTL,Remarks",
            "Anatomy,61,12,18,91,44,17,61,152,PASS", "Anatomy | 61 | 12 | 18 | 91 | 44 | 17 | 61 Grand Total: 152 Remarks: PASS")]
        [TestCase(102, "C02", "STUDENT_EXAM_MDMS_TB", "S_SPECIAL,PAPER1,PAPER2,PAPER3,PAPER4,TOTAL,PCV,GRANDTOTAL,REMARKS",
            "MD-Medicine,71,72,73,74,290,250,540,PASS", "PAPER I(GM2301) : 71 PAPER II(GM2302) : 72 PAPER III(GM2303) : 73 PAPER IV(GM2304) : 74 TOTAL : 290 PRACTICAL, CLINICAL & VIVA(GM2321) : 250 GRAND TOTAL : 540")]
        [TestCase(105, "C05", "STUDENT_EXAM_BSC_TB", "C1,C2,C3,C4,C5,C6,C7,GRANDTOTAL,REMARKS",
            "Human Anatomy Theory,51,22,73,31,14,45,118,PASS", "Human Anatomy Theory | 51 | 22 | 73 | 31 | 14 | 45 Grand Total: 118 Remarks: PASS")]
        [TestCase(106, "C06", "STUDENT_EXAM_MSC_TB", "C1,C2,C3,C4,C5,C6,C7,GRANDTOTAL,REMARKS",
            "Medical Biochemistry I,52,23,75,32,15,47,122,PASS", "Medical Biochemistry I | 52 | 23 | 75 | 32 | 15 | 47 Grand Total: 122 Remarks: PASS")]
        [TestCase(107, "C07", "STUDENT_EXAM_BPT_TB", "C1,C2,C3,C4,C5,C6,C7,GRANDTOTAL,REMARKS",
            "Exercise Therapy I,53,24,77,33,16,49,126,PASS", "Exercise Therapy I | 53 | 24 | 77 | 33 | 16 | 49 Grand Total: 126 Remarks: PASS")]
        [TestCase(108, "C08", "STUDENT_EXAM_MPT_TB", "C1,C2,C3,C4,C5,C6,C7,DISSERTATION,GRANDTOTAL,REMARKS",
            "Advanced Neurology,54,25,79,34,17,51,88,218,PASS", "Advanced Neurology | 54 | 25 | 79 | 34 | 17 | 51 DISSERTATION | 88 | | | | | Grand Total: 218 Remarks: PASS")]
        [TestCase(103, "C03", "STUDENT_EXAM_HUMBIO_TB", "S_SEM,CD_1,GR_1,CD_2,GR_2,CD,GPA,CGPA,TCD,RESULT",
            "II,4,A,3,B+,7,8.6,8.4,14,PASS", "II | 4 A | 3 B+ |")]
        public void ViewResult_ShowsTheStudentsMarks(int examId, string course, string table, string columns, string values, string shown)
        {
            string reg = "REG" + examId, name = "Student " + examId;
            // Old rows with this exam ID are removed first, so a rerun inserts cleanly.
            Db.Execute("DELETE FROM " + table + " WHERE EXAM_ID=@p0", examId);
            Db.Execute("DELETE FROM STUDENT_EXAM_MASTER WHERE EXAM_ID=@p0", examId);
            // Every exam points at batch B90, inserted by Batch.
            Db.Execute("INSERT INTO STUDENT_EXAM_MASTER(EXAM_ID, EXAM_NAME, EXAM_COURSE, EXAM_BATCH, EXAM_UP_BY) VALUES(@p0, @p1, @p2, 'B90', '1001')",
                examId, "Final Exam " + examId, course);
            var cols = columns.Split(',');
            var args = new List<object> { examId, reg, name };
            args.AddRange(values.Split(','));
            string marks = "";
            // Mark parameters start at @p3, after the exam ID, registration number and name. With
            // ten columns they run from @p3 to @p12.
            for (int i = 0; i < cols.Length; i++) marks += ", @p" + (i + 3);
            Db.Execute("INSERT INTO " + table + "(EXAM_ID, S_REGNO, S_NAME, " + columns + ") VALUES(@p0, @p1, @p2" + marks + ")", args.ToArray());

            string text = Text(Search(course, reg).Html);

            StringAssert.Contains("Registration No: " + reg, text);
            StringAssert.Contains("Name: " + name, text);
            StringAssert.Contains("Batch: Batch 2022-2027", text);
            StringAssert.Contains("Final Exam " + examId, text);
            StringAssert.Contains(shown, text);
            // One search writes one log row for the number.
            Assert.AreEqual(1, Convert.ToInt32(Db.Scalar("SELECT COUNT(*) FROM STUDENT_SEARCH_RECORD WHERE USE_REGNO=@p0", reg)));
        }

        [Test]
        public void ViewSubjectWiseResult_OfACgpaCourse()
        {
            // This subject exam's ID '90/26' is text, unlike the numeric IDs of the result tests.
            Db.Execute("DELETE FROM STUDENT_EXAM_SUB_DETAIL WHERE EXAM_ID=@p0", "90/26");
            Db.Execute("DELETE FROM STUDENT_EXAM_SUB_MASTER WHERE EXAM_ID=@p0", "90/26");
            Db.Execute("INSERT INTO STUDENT_EXAM_SUB_MASTER(EXAM_ID, EXAM_NAME, EXAM_COURSE, EXAM_SEM, EXAM_UP_BY) VALUES(@p0, @p1, 'C04', 'I', '1001')",
                "90/26", "Semester I Subject Exam");
            Db.Execute("INSERT INTO STUDENT_EXAM_SUB_DETAIL(EXAM_ID, REGNO, SUBJECT, UM, INTA, TOTAL, GRADE, CREDIT, REMARK) VALUES(@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8)",
                "90/26", "REGSUB1", "Cell Biology", "55", "20", "75", "A", "4", "PASS");

            var b = new Browser();
            b.Get("Default.aspx");
            b.PostBack("ddlcourse", new Dictionary<string, string> { ["ddlcourse"] = "C04", ["txtRegNo"] = "" });
            // Choosing C04 renders the View CGPA button with id btnresult, which is the button
            // posted below.
            StringAssert.Contains(">View CGPA</button>", b.Html);
            StringAssert.Contains("id=\"btnresult\"", b.Html);
            CaptchaTests.Solve(b);
            b.PostBack("btnresult", new Dictionary<string, string> { ["ddlcourse"] = "C04", ["txtRegNo"] = "REGSUB1" });

            string text = Text(b.Html);
            StringAssert.Contains("Registration No: REGSUB1", text);
            StringAssert.Contains("Semester I Subject Exam", text);
            // The row's cells appear in column order: subject, UM, INTA, total, grade, credit,
            // remark.
            StringAssert.Contains("Cell Biology | 55 | 20 | 75 | A | 4 | PASS", text);
            Assert.AreEqual(1, Convert.ToInt32(Db.Scalar("SELECT COUNT(*) FROM STUDENT_SEARCH_RECORD WHERE USE_REGNO=@p0", "REGSUB1")));
        }

        [Test]
        public void UnknownNumber_ShowsNotFound()
        {
            // Search uses the default button, btnshow.
            string html = Search("C01", "NOSUCH42").Html;
            StringAssert.Contains("id=\"divError\"", html);
            // The error block appears in place of the exam block.
            StringAssert.DoesNotContain("id=\"divExam\"", html);
            StringAssert.Contains("No result found for registration number NOSUCH42", Text(html));
            // A search that finds nothing is still logged.
            Assert.AreEqual(1, Convert.ToInt32(Db.Scalar("SELECT COUNT(*) FROM STUDENT_SEARCH_RECORD WHERE USE_REGNO=@p0", "NOSUCH42")));
        }

        [Test]
        public void NoCourse_AsksToSelectOne()
        {
            var b = new Browser();
            b.Get("Default.aspx");
            // The captcha is passed first, so the only thing that can stop the search is the
            // missing course.
            CaptchaTests.Solve(b);
            // No course postback comes before this one; "Select" itself is posted as the course.
            b.PostBack("btnshow", new Dictionary<string, string> { ["ddlcourse"] = "Select", ["txtRegNo"] = "REG101" });
            // The refusal comes back as a script alert in the page.
            StringAssert.Contains("alert('Select Course.')", b.Html);
        }
    }
}
