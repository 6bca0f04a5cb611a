/*
 * Runs the site once for every test class in the "stack" collection and gives them a scripted
 * browser for it. Stack starts start.sh from the folder holding it, waits for its sign-in line and
 * sends it SIGTERM when xUnit disposes the fixture. Each Browser has its own HttpClient and cookie
 * jar, so a new Browser is a new session; Press rebuilds the form post from Page and the Url last
 * opened, so it needs an Open first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Web;
using NPOI.HSSF.UserModel;
using Xunit;

namespace MelriNo.Tests
{
    /// <summary>Starts the whole stack with start.sh on tests/data.sql, as a user would, and stops it at the end.</summary>
    public sealed class Stack : IDisposable
    {
        public const int WebPort = 18080;
        public static readonly string Root = FindRoot();
        private readonly Process _process;

        public Stack()
        {
            _process = Process.Start(new ProcessStartInfo("bash", $"start.sh --web-port {WebPort} --fcgi-port 19000 tests/data.sql")
            {
                WorkingDirectory = Root, UseShellExecute = false, RedirectStandardOutput = true,
            });
            string line;
            // Blocks until a line starts with "Sign in at"; ReadLine gives null once the process
            // closes its output.
            while ((line = _process.StandardOutput.ReadLine()) != null && !line.StartsWith("Sign in at")) { }
            if (line == null) throw new InvalidOperationException("start.sh stopped before the site was up");
        }

        public void Dispose()
        {
            // kill sends SIGTERM to the bash process, then Dispose waits at most 20 seconds and
            // returns even if it is still running.
            Process.Start("kill", "-TERM " + _process.Id).WaitForExit();
            _process.WaitForExit(20000);
        }

        private static string FindRoot()
        {
            // Walks up from the test binary folder until one holds start.sh; TrimEnd makes
            // GetDirectoryName drop the last folder rather than just a trailing slash.
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "start.sh"))) dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            return dir;
        }
    }

    [CollectionDefinition("stack")]
    public class StackCollection : ICollectionFixture<Stack> { }

    /// <summary>A browser: keeps cookies, follows redirects and posts Web Forms pages back with their hidden fields.</summary>
    public sealed class Browser
    {
        /// <summary>
        /// HttpClientHandler follows redirects by default, and the cookie container keeps the
        /// session cookie between requests.
        /// </summary>
        private readonly HttpClient _client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() })
        {
            BaseAddress = new Uri($"http://127.0.0.1:{Stack.WebPort}/"),
        };

        public string Page { get; private set; }
        public string Url { get; private set; }

        public Browser SignIn(string unit = "D02", string year = "115")
        {
            // Posts the sign-in form directly; the session cookie that comes back stays in the
            // client, so later requests are signed in.
            Send("SignIn.axd?ReturnUrl=%2fSignIn.axd", new[] { P("user", "tester"), P("year", year), P("unit", unit), P("team", "T1") });
            return this;
        }

        public string Open(string url)
        {
            var response = _client.GetAsync(url).Result;
            // After redirects this is the page actually shown, such as the sign-in page, and Press
            // posts back to it.
            Url = response.RequestMessage.RequestUri.PathAndQuery;
            return Page = response.Content.ReadAsStringAsync().Result;
        }

        /// <summary>Posts the page back as a browser does when the button is pressed, with the given fields changed.</summary>
        public HttpResponseMessage Press(string button, params KeyValuePair<string, string>[] changed)
        {
            var fields = new List<KeyValuePair<string, string>>();
            foreach (Match m in Regex.Matches(Page, "<input[^>]*>"))
            {
                string type = Attr(m.Value, "type"), name = Attr(m.Value, "name");
                // Mirrors a browser's submission: submit buttons and unchecked boxes send nothing,
                // and a checked box without a value sends on.
                if (name == null || type == "submit" || (type == "checkbox" && !m.Value.Contains("checked"))) continue;
                fields.Add(P(name, Attr(m.Value, "value") ?? (type == "checkbox" ? "on" : "")));
            }
            foreach (Match m in Regex.Matches(Page, "<select[^>]*>(.*?)</select>", RegexOptions.Singleline))
            {
                var options = Regex.Matches(m.Groups[1].Value, "<option[^>]*>").Cast<Match>().Select(o => o.Value).ToList();
                var chosen = options.Where(o => o.Contains("selected")).ToList();
                // A single list with nothing selected posts its first option, as a browser would;
                // a multiple list with nothing selected posts nothing.
                if (chosen.Count == 0 && !m.Value.Contains("multiple") && options.Count > 0) chosen.Add(options[0]);
                fields.AddRange(chosen.Select(o => P(Attr(m.Value, "name"), Attr(o, "value"))));
            }
            var names = new HashSet<string>(changed.Select(c => c.Key));
            // Every page field named in changed is removed first, so a null value drops the field
            // and several pairs with one name post several values.
            fields.RemoveAll(f => names.Contains(f.Key));
            fields.AddRange(changed.Where(c => c.Value != null));
            // The pressed button always posts the value Print, whatever its caption.
            fields.Add(P(button, "Print"));
            return Send(Url, fields);
        }

        private HttpResponseMessage Send(string url, IEnumerable<KeyValuePair<string, string>> fields)
        {
            var response = _client.PostAsync(url, new FormUrlEncodedContent(fields)).Result;
            // Only HTML answers replace Page, so after a workbook download Page still holds the
            // form that was posted.
            if (response.Content.Headers.ContentType?.MediaType == "text/html") Page = response.Content.ReadAsStringAsync().Result;
            return response;
        }

        private static string Attr(string tag, string name)
        {
            // Needs a space before the name and double quotes around the value; gives null when
            // the attribute is absent.
            var m = Regex.Match(tag, " " + name + "=\"([^\"]*)\"");
            return m.Success ? HttpUtility.HtmlDecode(m.Groups[1].Value) : null;
        }

        public static KeyValuePair<string, string> P(string name, string value) => new KeyValuePair<string, string>(name, value);

        /// <summary>The options of a list: value and text.</summary>
        public List<(string Value, string Text, bool Selected)> Options(string id)
        {
            var list = Regex.Match(Page, "<select[^>]* id=\"" + id + "\"[^>]*>(.*?)</select>", RegexOptions.Singleline).Groups[1].Value;
            return Regex.Matches(list, "<option([^>]*)>([^<]*)</option>").Cast<Match>()
                .Select(o => (Attr(o.Groups[1].Value, "value"), HttpUtility.HtmlDecode(o.Groups[2].Value), o.Groups[1].Value.Contains("selected"))).ToList();
        }

        /// <summary>The downloaded workbook, which must come as an .xls attachment.</summary>
        public static HSSFWorkbook Workbook(HttpResponseMessage response, string name)
        {
            Assert.Equal("application/vnd.ms-excel", response.Content.Headers.ContentType?.MediaType);
            // When the typed Content-Disposition is missing, the raw header values are joined
            // instead.
            Assert.Contains("filename=" + name, response.Content.Headers.ContentDisposition?.ToString() ?? string.Join(";", response.Content.Headers.GetValues("Content-Disposition")));
            return new HSSFWorkbook(response.Content.ReadAsStreamAsync().Result);
        }
    }
}
