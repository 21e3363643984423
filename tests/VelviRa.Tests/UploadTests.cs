/*
 * Checks the administrator's subject-wise result upload from end to end over HTTP. The test logs
 * in, builds a small .xlsx in the temp folder and posts it to the upload page. It then checks the
 * report page, the master and detail rows in the database, and the stored copy of the file. Next
 * it tries the failure paths: a repeated exam name, a CSV file and a sheet that is short of
 * columns. Last, an anonymous student session looks up the results. The tick-based tag keeps exam
 * names, register numbers and file names unique to each run, and the failure checks depend on the
 * first upload having succeeded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using NUnit.Framework;

namespace VelviRa.Tests
{
    /// <summary>Subject-wise result sheet upload (Admin/PubSemResult.aspx) over HTTP, as an administrator.</summary>
    [TestFixture]
    public class UploadTests
    {
        static readonly string Dir = Path.Combine(TestContext.CurrentContext.TestDirectory, "..", "..", "..");

        const string M = "ctl00$MainContent$";

        /// <summary>
        /// The page is fetched before the postback so that the login button is posted from that
        /// page; the same Browser then carries the session into every later request.
        /// </summary>
        static Browser LogIn()
        {
            var b = new Browser();
            b.Get("Admin/AdminLogin.aspx");
            b.PostBack("btnlogin", new Dictionary<string, string> { ["txtuserid"] = "admin", ["txtpass"] = "Admin@123" });
            return b;
        }

        /// <summary>a one-sheet .xlsx of inline-text cells, written part by part</summary>
        static string Workbook(string file, string[][] rows)
        {
            // The sheet is built by hand from inline-string cells, so no shared-strings or styles
            // part is needed. Each row becomes cells in column order with no cell references.
            const string P = "http://schemas.openxmlformats.org/package/2006/", R = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
            var cells = new StringBuilder();
            foreach (var row in rows)
                cells.Append("<row><c t=\"inlineStr\"><is><t>").Append(string.Join("</t></is></c><c t=\"inlineStr\"><is><t>", row)).Append("</t></is></c></row>");
            string path = Path.Combine(Path.GetTempPath(), file);
            // ZipFile.Open in Create mode fails if the file already exists, and File.Delete does
            // nothing when it is absent.
            File.Delete(path);
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
                foreach (var part in new Dictionary<string, string> {
                    { "[Content_Types].xml", "<Types xmlns=\"" + P + "content-types\"><Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Default Extension=\"xml\" ContentType=\"application/xml\"/>"
                        + "<Override PartName=\"/xl/workbook.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml\"/><Override PartName=\"/xl/s.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml\"/></Types>" },
                    { "_rels/.rels", "<Relationships xmlns=\"" + P + "relationships\"><Relationship Id=\"r\" Type=\"" + R + "/officeDocument\" Target=\"xl/workbook.xml\"/></Relationships>" },
                    { "xl/workbook.xml", "<workbook xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\" xmlns:r=\"" + R + "\"><sheets><sheet name=\"Sheet1\" sheetId=\"1\" r:id=\"r\"/></sheets></workbook>" },
                    { "xl/_rels/workbook.xml.rels", "<Relationships xmlns=\"" + P + "relationships\"><Relationship Id=\"r\" Type=\"" + R + "/worksheet\" Target=\"s.xml\"/></Relationships>" },
                    { "xl/s.xml", "<worksheet xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\"><sheetData>" + cells + "</sheetData></worksheet>" } })
                    using (var w = new StreamWriter(zip.CreateEntry(part.Key).Open())) w.Write(part.Value);
            // The caller deletes this temp file.
            return path;
        }

        /// <summary>
        /// Posts the exam name, course C03, the "2" selection and the file as one postback, then
        /// returns the HTML of the resulting page.
        /// </summary>
        static string Upload(Browser b, string exam, string file)
        {
            b.Get("Admin/PubSemResult.aspx");
            return b.PostBack(M + "btnsub", new Dictionary<string, string> { [M + "txtename"] = exam, [M + "ddlCourse"] = "C03", [M + "ddlsynum"] = "2" },
                new Dictionary<string, string> { [M + "flp1"] = file });
        }

        [Test]
        public void UploadedSheet_IsStored_Reported_AndShownToTheStudent()
        {
            // Substring(8) drops the slow-changing leading digits of the tick count and keeps the
            // fast-changing tail as the run's tag.
            string tag = DateTime.Now.Ticks.ToString().Substring(8), exam = "Upload test " + tag, reg1 = "U1" + tag, reg2 = "U2" + tag;
            // A header row and three result rows: two subjects for reg1 and one failing subject
            // for reg2.
            string sheet = Workbook("marks" + tag + ".xlsx", new[] {
                new[] { "REGNO", "SUBJECT", "UM", "INTA", "TOTAL", "GRADE", "CREDIT", "REMARK" },
                new[] { reg1, "Anatomy", "61", "19", "80", "A", "4", "Pass" },
                new[] { reg1, "Physiology", "55", "17", "72", "B", "4", "Pass" },
                new[] { reg2, "Anatomy", "30", "9", "39", "F", "0", "Fail" } });
            var b = LogIn();
            Upload(b, exam, sheet);

            // A successful upload lands on Report.aspx, which shows the exam and its rows.
            StringAssert.Contains("Report.aspx", b.Url);
            StringAssert.Contains(exam, b.Html);
            foreach (var s in new[] { reg1, reg2, "Physiology", "Fail" }) StringAssert.Contains(s, b.Html);
            var master = Db.Table("SELECT EXAM_ID, EXAM_FILE_NAME FROM STUDENT_EXAM_SUB_MASTER WHERE EXAM_NAME=@p0 AND EXAM_COURSE='C03'", exam);
            Assert.AreEqual(1, master.Rows.Count);
            // Rows are ordered by REGNO then SUBJECT, giving reg1 Anatomy, reg1 Physiology, reg2
            // Anatomy, so index 1 is Physiology.
            var rows = Db.Table("SELECT REGNO, SUBJECT, TOTAL, GRADE, REMARK FROM STUDENT_EXAM_SUB_DETAIL WHERE EXAM_ID=@p0 ORDER BY REGNO, SUBJECT", master.Rows[0]["EXAM_ID"]);
            Assert.AreEqual(3, rows.Rows.Count);
            Assert.AreEqual(reg1 + " Physiology 72 B Pass", string.Join(" ", rows.Rows[1].ItemArray));
            string saved = Path.Combine(Dir, "src", "VelviRa", "UpFiles", "SubjectWiseFiles", (string)master.Rows[0]["EXAM_FILE_NAME"]);
            // Byte-for-byte check that the server kept the uploaded workbook unchanged.
            FileAssert.AreEqual(sheet, saved);

            // The same exam name is rejected on a second upload.
            StringAssert.Contains("Exam Already exists.", Upload(b, exam, sheet));
            File.Delete(saved);
            File.WriteAllText(sheet + ".csv", "REGNO,SUBJECT\n");
            // The name ends in .xlsx.csv, so the rejection comes from the final extension.
            StringAssert.Contains("Select Excel File Format. Other Format not supported.", Upload(b, exam + " csv", sheet + ".csv"));
            File.Delete(sheet);
            File.Delete(sheet + ".csv");
            // a sheet of six columns fails at its first result row: no exam is left behind
            string shortSheet = Workbook("short" + tag + ".xlsx", new[] { new[] { "REGNO", "SUBJECT", "UM", "INTA", "TOTAL", "GRADE" },
                new[] { reg1, "Biochemistry", "50", "15", "65", "B" } });
            StringAssert.Contains("Invalid Template", Upload(b, exam + " short", shortSheet));
            File.Delete(shortSheet);
            // The saved copy's name ends with the short file's name, so a wildcard removes
            // whatever the failed upload left in the upload folder.
            foreach (string f in Directory.GetFiles(Path.GetDirectoryName(saved), "*short" + tag + ".xlsx")) File.Delete(f);
            // Every name from this run starts with exam, so a count of one shows that neither the
            // CSV upload nor the short upload created a master row.
            Assert.AreEqual(1, Convert.ToInt32(Db.Scalar("SELECT COUNT(*) FROM STUDENT_EXAM_SUB_MASTER WHERE EXAM_NAME LIKE @p0", exam + "%")));

            var s2 = new Browser();
            s2.Get("Default.aspx");
            // Choosing the course is its own postback before the captcha is solved and the
            // register number is sent.
            s2.PostBack("ddlcourse", new Dictionary<string, string> { ["ddlcourse"] = "C03", ["txtRegNo"] = "" });
            CaptchaTests.Solve(s2);
            s2.PostBack("btnresult", new Dictionary<string, string> { ["ddlcourse"] = "C03", ["txtRegNo"] = reg1 });
            foreach (var s in new[] { exam, reg1, "Anatomy", "Physiology", "72" }) StringAssert.Contains(s, s2.Html);
            // Only reg1's results are shown; reg2's row is absent.
            StringAssert.DoesNotContain(reg2, s2.Html);
        }
    }
}
