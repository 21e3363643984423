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
        static readonly JavaScriptSerializer Json = new JavaScriptSerializer();

        /// <summary>posts {"response": token} to the page method; the "success" of its reply {"d": "..."}</summary>
        static bool Verify(Browser b, string token)
        {
            string reply = b.Post("Default.aspx/VerifyCaptcha", "application/json; charset=utf-8", Json.Serialize(new { response = token }));
            var d = (string)Json.Deserialize<Dictionary<string, object>>(reply)["d"];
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
            Assert.IsFalse(Verify(b, token), "a used token is refused");
            Assert.IsFalse(Verify(b, "made-up-token"), "a made-up token is refused");
            Assert.IsFalse(Verify(b, ""), "no token is refused");
        }
    }
}
