using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace VelviRa.Tests
{
    /// <summary>
    /// The started site (scripts/start.sh) as a browser uses it: one cookie jar, the last page
    /// read, and its form posted back with the page's hidden fields.
    /// </summary>
    public class Browser
    {
        public static readonly string Root = ConfigurationManager.AppSettings["siteUrl"];
        readonly CookieContainer cookies = new CookieContainer();
        public string Html;
        public string Url;
        public string ContentType;

        public string Get(string path)
        {
            return Send(WebRequest.CreateHttp(new Uri(new Uri(Root), path)), null, null);
        }

        /// <summary>posts the form of the last page read, as __doPostBack(eventTarget) or a submit</summary>
        public string PostBack(string eventTarget, IDictionary<string, string> fields, IDictionary<string, string> files = null)
        {
            var values = new Dictionary<string, string>();
            foreach (Match m in Regex.Matches(Html, "<input type=\"hidden\" name=\"([^\"]*)\" id=\"[^\"]*\" value=\"([^\"]*)\""))
                values[m.Groups[1].Value] = WebUtility.HtmlDecode(m.Groups[2].Value);
            values["__EVENTTARGET"] = eventTarget ?? "";
            foreach (var f in fields) values[f.Key] = f.Value;
            string action = WebUtility.HtmlDecode(Regex.Match(Html, "<form [^>]*action=\"([^\"]*)\"").Groups[1].Value);
            var req = WebRequest.CreateHttp(new Uri(new Uri(Url), action));
            req.Method = "POST";
            if (files == null)
                return Send(req, "application/x-www-form-urlencoded", Encoding.UTF8.GetBytes(Encode(values)));
            string boundary = "----velvira" + Guid.NewGuid().ToString("N");
            var body = new MemoryStream();
            foreach (var v in values)
                Write(body, "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + v.Key + "\"\r\n\r\n" + v.Value + "\r\n");
            foreach (var f in files)
            {
                Write(body, "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + f.Key + "\"; filename=\"" + Path.GetFileName(f.Value)
                    + "\"\r\nContent-Type: application/octet-stream\r\n\r\n");
                byte[] data = File.ReadAllBytes(f.Value);
                body.Write(data, 0, data.Length);
                Write(body, "\r\n");
            }
            Write(body, "--" + boundary + "--\r\n");
            return Send(req, "multipart/form-data; boundary=" + boundary, body.ToArray());
        }

        /// <summary>posts a body as it is, e.g. JSON to a page method</summary>
        public string Post(string path, string contentType, string body)
        {
            var req = WebRequest.CreateHttp(new Uri(new Uri(Root), path));
            req.Method = "POST";
            return Send(req, contentType, Encoding.UTF8.GetBytes(body));
        }

        string Send(HttpWebRequest req, string contentType, byte[] body)
        {
            req.CookieContainer = cookies;
            req.Timeout = 120000;
            if (body != null)
            {
                req.ContentType = contentType;
                using (var s = req.GetRequestStream()) s.Write(body, 0, body.Length);
            }
            HttpWebResponse res;
            try { res = (HttpWebResponse)req.GetResponse(); }
            catch (WebException ex) when (ex.Response != null) { res = (HttpWebResponse)ex.Response; }
            using (res)
            using (var r = new StreamReader(res.GetResponseStream()))
            {
                Url = res.ResponseUri.ToString();
                ContentType = res.ContentType + "; " + res.Headers["Content-Disposition"];
                Html = r.ReadToEnd();
            }
            return Html;
        }

        static string Encode(Dictionary<string, string> values)
        {
            var sb = new StringBuilder();
            foreach (var v in values)
                sb.Append(sb.Length == 0 ? "" : "&").Append(WebUtility.UrlEncode(v.Key)).Append('=').Append(WebUtility.UrlEncode(v.Value));
            return sb.ToString();
        }

        static void Write(Stream s, string text)
        {
            byte[] b = Encoding.UTF8.GetBytes(text);
            s.Write(b, 0, b.Length);
        }
    }

    /// <summary>
    /// Runs a System.Web call in an app domain of its own and returns what it stored as "result":
    /// once HttpRuntime is touched, Mono serves the process's config as a web site's (without
    /// conStr), and Response.Redirect outside a host needs the application's paths.
    /// </summary>
    public static class Domain
    {
        public static object Run(CrossAppDomainDelegate call, AppDomainSetup setup = null)
        {
            AppDomain dom = AppDomain.CreateDomain("web", null, setup ?? AppDomain.CurrentDomain.SetupInformation);
            try
            {
                dom.SetData(".appVPath", "/");
                dom.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
                dom.DoCallBack(call);
                return dom.GetData("result");
            }
            finally { AppDomain.Unload(dom); }
        }

        /// <summary>runs the call under this process's settings, with the text that matches pattern replaced</summary>
        public static object RunWithSetting(CrossAppDomainDelegate call, string pattern, string replacement)
        {
            AppDomainSetup setup = AppDomain.CurrentDomain.SetupInformation;
            string config = File.ReadAllText(setup.ConfigurationFile);
            setup.ConfigurationFile = Path.GetTempFileName();
            File.WriteAllText(setup.ConfigurationFile, Regex.Replace(config, pattern, replacement));
            return Run(call, setup);
        }

        /// <summary>
        /// conStr pools two connections at most and waits 3 s for one, so a call that leaves its
        /// connection open fails by its third run
        /// </summary>
        public static object RunOnSmallPool(CrossAppDomainDelegate call)
        {
            return RunWithSetting(call, "Password=sa\"", "Password=sa;Max Pool Size=2;Connect Timeout=3\"");
        }
    }

    /// <summary>The database behind the site, for rows a test inserts and checks.</summary>
    public static class Db
    {
        static readonly string conStr = ConfigurationManager.ConnectionStrings["conStr"].ConnectionString;

        public static int Execute(string sql, params object[] values)
        {
            using (var con = new SqlConnection(conStr))
            using (var cmd = Command(con, sql, values))
                return cmd.ExecuteNonQuery();
        }

        public static object Scalar(string sql, params object[] values)
        {
            using (var con = new SqlConnection(conStr))
            using (var cmd = Command(con, sql, values))
                return cmd.ExecuteScalar();
        }

        public static DataTable Table(string sql, params object[] values)
        {
            using (var con = new SqlConnection(conStr))
            using (var cmd = Command(con, sql, values))
            {
                var dt = new DataTable();
                new SqlDataAdapter(cmd).Fill(dt);
                return dt;
            }
        }

        /// <summary>values are bound in order to @p0, @p1, ...</summary>
        static SqlCommand Command(SqlConnection con, string sql, object[] values)
        {
            var cmd = new SqlCommand(sql, con);
            for (int i = 0; i < values.Length; i++)
                cmd.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
            con.Open();
            return cmd;
        }
    }
}
