/*
 * Tests the captcha check on Default.aspx. The page must render the widget and its api.js script,
 * and a token fetched from the same folder (with "token" in place of "api.js") must pass the
 * VerifyCaptcha page method exactly once. The result search must run only after a verified tick.
 * PublicPageTests also calls Solve to get past the check before each search. Verify sends the JSON
 * a page script would send and unwraps the reply, whose "d" member is itself a JSON string.
 */
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;
using NUnit.Framework;

namespace VelviRa.Tests
{
    /// <summary>
    /// reCAPTCHA on Default.aspx through the stand-in (stubs/WebServices): the page method
    /// VerifyCaptcha called as the page's script calls it, with a token the widget would hold.
    /// </summary>
    public class CaptchaTests
    {
        /// <summary>
        /// One serializer handles the request body and both layers of the reply.
        /// </summary>
        static readonly JavaScriptSerializer Json = new JavaScriptSerializer();

        /// <summary>ticks the widget of the page last read and verifies its token, as the buttons do before they post back</summary>
        public static void Solve(Browser b)
        {
            string html = b.Html, url = b.Url;
            // The script address is taken from the page last read, so Solve must follow a Get or
            // PostBack that rendered the widget.
            string script = Regex.Match(html, "<script src=\"([^\"]*/recaptcha/api\\.js)\"").Groups[1].Value;
            Assert.IsTrue(Verify(b, new WebClient().DownloadString(script.Replace("api.js", "token"))));
            // Puts back the page and URL held before Verify's post, so the caller's next PostBack
            // works from the page form rather than the JSON reply.
            b.Html = html;
            b.Url = url;
        }

        /// <summary>posts {"response": token} to the page method; the "success" of its reply {"d": "..."}</summary>
        static bool Verify(Browser b, string token)
        {
            string reply = b.Post("Default.aspx/VerifyCaptcha", "application/json; charset=utf-8", Json.Serialize(new { response = token }));
            // The page method's reply wraps its string result as {"d": ...}.
            var d = (string)Json.Deserialize<Dictionary<string, object>>(reply)["d"];
            // That string is JSON of its own and is parsed again to read "success".
            return (bool)Json.Deserialize<Dictionary<string, object>>(d)["success"];
        }

        [Test]
        public void TokenFromTheWidgetVerifiesOnce_MadeUpOneDoesNot()
        {
            var b = new Browser();
            b.Get("Default.aspx");
            StringAssert.IsMatch("<div class=\"g-recaptcha\" data-sitekey=\"[^\"]+\"", b.Html);
            string script = Regex.Match(b.Html, "<script src=\"([^\"]*/recaptcha/api\\.js)\"").Groups[1].Value;
            StringAssert.Contains("grecaptcha", new WebClient().DownloadString(script));
            string token = new WebClient().DownloadString(script.Replace("api.js", "token"));

            Assert.IsTrue(Verify(b, token), "a token the widget got verifies");
            // A token is accepted one time only, so posting the same one again fails.
            Assert.IsFalse(Verify(b, token), "a used token is refused");
            Assert.IsFalse(Verify(b, "made-up-token"), "a made-up token is refused");
            Assert.IsFalse(Verify(b, ""), "no token is refused");
        }

        [Test]
        public void Search_ShowsResultsOnlyOnceForEachVerifiedTick()
        {
            Db.Execute("INSERT INTO STUDENT_EXAM_SUB_MASTER(EXAM_ID, EXAM_NAME, EXAM_COURSE, EXAM_SEM, EXAM_UP_BY) VALUES('91/26', 'Captcha Exam', 'C04', 'I', '1001')");
            Db.Execute("INSERT INTO STUDENT_EXAM_SUB_DETAIL(EXAM_ID, REGNO, SUBJECT, TOTAL) VALUES('91/26', 'REGCAP1', 'Cell Biology', '75'),('91/26', 'REGCAP2', 'Genetics', '70')");
            var b = new Browser();
            b.Get("Default.aspx");
            b.PostBack("ddlcourse", new Dictionary<string, string> { ["ddlcourse"] = "C04", ["txtRegNo"] = "" });
            var form = new Dictionary<string, string> { ["ddlcourse"] = "C04", ["txtRegNo"] = "REGCAP1" };
            // Posting before any Solve shows no result, only the tick message.
            b.PostBack("btnresult", form);
            StringAssert.DoesNotContain("Captcha Exam", b.Html, "a post without the tick");
            StringAssert.Contains("Please tick the box: I am not a robot.", b.Html);
            // One verified tick lets only the next search show results.
            Solve(b);
            b.PostBack("btnresult", form);
            StringAssert.Contains("Captcha Exam", b.Html);
            form["txtRegNo"] = "REGCAP2";
            // A second search without a new tick is refused again.
            b.PostBack("btnresult", form);
            StringAssert.DoesNotContain("Genetics", b.Html, "the same tick again");
        }
    }
}
