// Stand-in for Google reCAPTCHA and for the SMS gateway: an HTTP program on 127.0.0.1 that the site
// and the tests reach instead of those outside services (scripts/start.sh starts it).
//   dotnet WebServices.dll [port, default 8095] [reCAPTCHA secret key]
// reCAPTCHA:
//   GET /recaptcha/api.js                 the widget script: an "I'm not a robot" checkbox in each
//                                         .g-recaptcha element; grecaptcha.getResponse(), reset()
//   GET /recaptcha/token                  a new token, as the ticked checkbox asks for it
//   GET|POST /recaptcha/api/siteverify    secret, response: {"success": true} once for a token
//                                         issued here with the configured secret, else an error
// SMS gateway:
//   GET /WebSMS/SMSAPI.jsp                username, password, sendername, mobileno, message:
//                                         records the message, replies with its message id
//   GET /WebSMS/sent                      the recorded messages, as JSON
using System.Collections.Concurrent;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Web;

int port = args.Length > 0 ? int.Parse(args[0]) : 8095;
string secret = args.Length > 1 ? args[1] : "";
var tokens = new ConcurrentDictionary<string, bool>();   // issued token -> used
var sent = new ConcurrentQueue<Dictionary<string, string>>();
int lastId = 0;

var listener = new HttpListener();
listener.Prefixes.Add($"http://127.0.0.1:{port}/");
listener.Start();
Console.WriteLine($"reCAPTCHA and SMS gateway stand-in on http://127.0.0.1:{port}/");
while (true)
{
    var ctx = listener.GetContext();
    try { Handle(ctx); }
    catch (Exception ex) { Console.WriteLine(ex); Reply(ctx, 500, "text/plain", ex.Message); }
}

void Handle(HttpListenerContext ctx)
{
    var req = ctx.Request;
    var q = req.QueryString;
    if (req.HttpMethod == "POST" && req.HasEntityBody)
        using (var r = new StreamReader(req.InputStream, Encoding.UTF8))
            q = HttpUtility.ParseQueryString(r.ReadToEnd());
    Console.WriteLine($"{req.HttpMethod} {req.Url.PathAndQuery}");
    switch (req.Url.AbsolutePath)
    {
        case "/recaptcha/api.js":
            Reply(ctx, 200, "application/javascript", Widget.Replace("BASE", $"http://127.0.0.1:{port}"));
            break;
        case "/recaptcha/token":
            string token = Convert.ToHexString(Guid.NewGuid().ToByteArray()).ToLowerInvariant();
            tokens[token] = false;
            Reply(ctx, 200, "text/plain", token);
            break;
        case "/recaptcha/api/siteverify":
            string response = q["response"] ?? "", error = null;
            if (string.IsNullOrEmpty(q["secret"])) error = "missing-input-secret";
            else if (q["secret"] != secret) error = "invalid-input-secret";
            else if (response == "") error = "missing-input-response";
            else if (!tokens.TryGetValue(response, out bool used)) error = "invalid-input-response";
            else if (used || !tokens.TryUpdate(response, true, false)) error = "timeout-or-duplicate";
            Reply(ctx, 200, "application/json", error == null ? "{\"success\": true}"
                : "{\"success\": false, \"error-codes\": [\"" + error + "\"]}");
            break;
        case "/WebSMS/SMSAPI.jsp":
            var sms = new Dictionary<string, string> { ["id"] = Interlocked.Increment(ref lastId).ToString(), ["time"] = DateTime.Now.ToString("s") };
            foreach (var k in new[] { "username", "password", "sendername", "mobileno", "message" })
                sms[k] = q[k] ?? "";
            sent.Enqueue(sms);
            Reply(ctx, 200, "text/plain", sms["id"]);
            break;
        case "/WebSMS/sent":
            Reply(ctx, 200, "application/json", JsonSerializer.Serialize(sent.ToArray()));
            break;
        default:
            Reply(ctx, 404, "text/plain", "not found");
            break;
    }
}

static void Reply(HttpListenerContext ctx, int status, string type, string text)
{
    byte[] body = Encoding.UTF8.GetBytes(text);
    ctx.Response.StatusCode = status;
    ctx.Response.ContentType = type + "; charset=utf-8";
    ctx.Response.Headers["Access-Control-Allow-Origin"] = "*";
    ctx.Response.OutputStream.Write(body);
    ctx.Response.Close();
}

partial class Program
{
    // The widget: a checkbox that fetches a token once ticked and keeps it in the hidden
    // g-recaptcha-response textarea, as the real widget does.
    const string Widget = """
        (function () {
          function render(el) {
            if (el.querySelector('textarea')) return;
            el.innerHTML = '<label style="display:inline-block;border:1px solid #ccc;padding:8px 12px;background:#f9f9f9">'
              + '<input type="checkbox"> I\'m not a robot</label>'
              + '<textarea name="g-recaptcha-response" class="g-recaptcha-response" style="display:none"></textarea>';
            var box = el.querySelector('input'), area = el.querySelector('textarea');
            box.onchange = function () {
              area.value = '';
              if (!box.checked) return;
              var x = new XMLHttpRequest();
              x.open('GET', 'BASE/recaptcha/token?k=' + encodeURIComponent(el.getAttribute('data-sitekey') || ''));
              x.onload = function () { if (x.status == 200 && box.checked) area.value = x.responseText; };
              x.send();
            };
          }
          function all() { return document.querySelectorAll('.g-recaptcha'); }
          window.grecaptcha = {
            render: function (el) { render(typeof el == 'string' ? document.getElementById(el) : el); },
            getResponse: function () { var a = document.querySelector('.g-recaptcha textarea'); return a ? a.value : ''; },
            reset: function () { all().forEach(function (el) { el.querySelector('input').checked = false; el.querySelector('textarea').value = ''; }); }
          };
          if (document.readyState == 'loading') document.addEventListener('DOMContentLoaded', function () { all().forEach(render); });
          else all().forEach(render);
        })();
        """;
}
