/*
 * Wraps one HttpClient with its own cookie container so a run of requests keeps one server
 * session, and stores the last response's URL and HTML. Launch and Open fetch pages, while Post
 * sends a rule back to whichever page answered last, so calls must follow the order the pages
 * would. The remaining members scrape that stored HTML with regular expressions, and failures
 * throw XunitException carrying the page, so a broken step shows the HTML it saw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;

namespace Welririx.Core.Reporting.Tests
{
    /// <summary>
    /// One browser session against the web root: launches applets, posts rules, keeps the last page.
    /// </summary>
    public sealed class Session
    {
        private readonly HttpClient _client;
        public string Url { get; private set; }
        public string Html { get; private set; }

        public Session(string baseUrl)
        {
            // The cookie container carries the server's session cookie between requests; the
            // three-minute timeout leaves room for slow first requests.
            _client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() })
            {
                BaseAddress = new Uri(baseUrl),
                Timeout = TimeSpan.FromMinutes(3)
            };
        }

        public Session Launch(string applet, string user, params object[] args)
        {
            // A null user leaves out the user argument entirely.
            string query = "/Applet.aspx?name=" + applet + (user == null ? "" : "&user=" + user);
            foreach (object arg in args)
            {
                // Every argument is converted to text, lowercased and escaped, so an int key stays
                // digits and true becomes the text true.
                query += "&arg=" + Uri.EscapeDataString(Convert.ToString(arg).ToLowerInvariant());
            }
            return Open(query);
        }

        public Session Open(string url)
        {
            Read(_client.GetAsync(url).Result);
            return this;
        }

        /// <summary>Posts a rule to the current page; fields are name/value pairs.</summary>
        public Session Post(string rule, params string[] fields)
        {
            var form = new List<KeyValuePair<string, string>>();
            // A null rule posts only the fields.
            if (rule != null)
            {
                form.Add(new KeyValuePair<string, string>("rule", rule));
            }
            // Fields come in name, value order; an odd trailing name has no value and is dropped.
            for (int i = 0; i + 1 < fields.Length; i += 2)
            {
                form.Add(new KeyValuePair<string, string>(fields[i], fields[i + 1]));
            }
            // Posts to Url, the page that answered last.
            Read(_client.PostAsync(Url, new FormUrlEncodedContent(form)).Result);
            return this;
        }

        /// <summary>Opens the url of the last command that opens a popup (modal window or child browser).</summary>
        public Session OpenPopup()
        {
            // When several popup commands are listed, the last one is opened.
            MatchCollection urls = Regex.Matches(Commands, @"Cmd(?:OpenModalWindow|OpenChildBrowser) (\S+)");
            Assert(urls.Count > 0, "no popup command in\n" + Html);
            return Open(WebUtility.HtmlDecode(urls[urls.Count - 1].Groups[1].Value));
        }

        public string InstanceId
        {
            // Empty when the URL has no applet argument.
            get { return Regex.Match(Url, @"applet=([^&]+)").Groups[1].Value; }
        }

        /// <summary>The commands listed by the page, decoded.</summary>
        public string Commands
        {
            get { return Block("commands"); }
        }

        /// <summary>The result messages of the last rule.</summary>
        public string Messages
        {
            get { return Block("result"); }
        }

        /// <summary>The client id of the control whose id ends with the given id.</summary>
        public string ClientId(string id)
        {
            // The name must end with the id and be followed by a quote or a dot, so names such as
            // id.2.field also match.
            Match m = Regex.Match(Html, "name=\"([^\"]*" + Regex.Escape(id) + ")[\".]");
            Assert(m.Success, "no control " + id + " in\n" + Html);
            return m.Groups[1].Value;
        }

        /// <summary>The value of the input named name.</summary>
        public string Value(string name)
        {
            Match m = Regex.Match(Html, "name=\"" + Regex.Escape(name) + "\"[^>]* value=\"([^\"]*)\"");
            Assert(m.Success, "no input " + name + " in\n" + Html);
            return WebUtility.HtmlDecode(m.Groups[1].Value);
        }

        /// <summary>The rows of the grid whose client id ends with id, as "key|cell|cell..." (an editor gives its value or selection).</summary>
        public List<string> Rows(string id)
        {
            // The grid's markup is taken from its div up to the first closing table tag.
            Match grid = Regex.Match(Html, "<div class=\"grid\" id=\"[^\"]*" + Regex.Escape(id) + "\">(.*?)</table>", RegexOptions.Singleline);
            Assert(grid.Success, "no grid " + id + " in\n" + Html);
            return Regex.Matches(grid.Groups[1].Value, "<tr[^>]* data-key=\"([^\"]*)\">(.*?)</tr>", RegexOptions.Singleline).Cast<Match>()
                .Select(row =>
                {
                    List<string> cells = Regex.Matches(row.Groups[2].Value, "<td>(.*?)</td>", RegexOptions.Singleline).Cast<Match>().Select(td => Cell(td.Groups[1].Value)).ToList();
                    // The first and last cells are dropped: a row with four cells keeps the middle
                    // two, giving key|cell2|cell3.
                    return WebUtility.HtmlDecode(row.Groups[1].Value + string.Concat(cells.Skip(1).Take(cells.Count - 2).Select(c => "|" + c)));
                }).ToList();
        }

        private static string Cell(string html)
        {
            Match m = Regex.Match(html, "<option selected=\"selected\">([^<]*)|type=\"text\"[^>]* value=\"([^\"]*)\"|type=\"checkbox\"[^>]* (checked)");
            // Preference order: selected option text, text input value, Y for a checked checkbox,
            // else the cell's text with tags stripped.
            return m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Success ? "Y" : Regex.Replace(html, "<[^>]+>", "");
        }

        private string Block(string cssClass)
        {
            // Every element with the class contributes its content up to the next closing pre or
            // div, joined by newlines.
            return string.Join("\n", Regex.Matches(Html, "class=\"" + cssClass + "\"[^>]*>(.*?)</(?:pre|div)>", RegexOptions.Singleline)
                .Cast<Match>().Select(m => WebUtility.HtmlDecode(m.Groups[1].Value)));
        }

        private void Read(HttpResponseMessage response)
        {
            // Taken from the response's request, so after a redirect Url is the page that actually
            // answered.
            Url = response.RequestMessage.RequestUri.ToString();
            Html = response.Content.ReadAsStringAsync().Result;
            // Html is read before the check, so an error page appears in the failure message.
            Assert(response.IsSuccessStatusCode, (int)response.StatusCode + " " + Url + "\n" + Html);
        }

        private static void Assert(bool condition, string message)
        {
            if (!condition)
            {
                throw new Xunit.Sdk.XunitException(message);
            }
        }
    }
}
