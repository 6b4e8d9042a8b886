using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Hosting;

namespace Lorlevo.SPS2007.WebParts.Tests
{
    /// <summary>
    /// The host page (stubs/host) served in-process by System.Web, in a web application laid out
    /// as stubs/host/run lays it out, its page changed by editPage where one is given. Each one is a
    /// new application, with its own stored settings.
    /// </summary>
    public class HostedPage : MarshalByRefObject
    {
        public static HostedPage Start(Func<string, string> editPage = null)
        {
            string here = AppDomain.CurrentDomain.BaseDirectory;
            string app = Path.Combine(Path.GetTempPath(), "solrario-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(app, "bin"));
            foreach (string file in new[] { "Default.aspx", "web.config", "site.xml" })
                File.Copy(Path.Combine(here, file), Path.Combine(app, file));
            if (editPage != null)
                File.WriteAllText(Path.Combine(app, "Default.aspx"), editPage(File.ReadAllText(Path.Combine(app, "Default.aspx"))));
            foreach (string file in new[] { "SolraRio.dll", "Microsoft.SharePoint.dll", "SolraRio.Tests.dll" })
                File.Copy(Path.Combine(here, file), Path.Combine(app, "bin", file));
            return (HostedPage)ApplicationHost.CreateApplicationHost(typeof(HostedPage), "/", app);
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>GETs Default.aspx with this query, or POSTs this form body to it.</summary>
        public string Request(string query, string form = null)
        {
            StringWriter output = new StringWriter();
            HttpRuntime.ProcessRequest(new WorkerRequest(query, form, output));
            return output.ToString();
        }

        /// <summary>
        /// Opens the tool pane, sets the fields named by their tooltips (null leaves a check box
        /// unchecked) and presses Apply, as a user would; gives the page that comes back.
        /// </summary>
        public string Apply(params string[] tooltipsAndValues)
        {
            string pane = Request("ToolPaneView=2");
            Dictionary<string, string> form = Fields(pane);
            for (int i = 0; i < tooltipsAndValues.Length; i += 2)
            {
                // A check box's tooltip is on the span around it.
                string name = Regex.Match(pane, "name=\"([^\"]+)\"[^>]*title=\"" + tooltipsAndValues[i] + "\"|" +
                                          "title=\"" + tooltipsAndValues[i] + "\"><input [^>]*name=\"([^\"]+)\"").Groups
                                   .Cast<Group>().Skip(1).First(g => g.Success).Value;
                form.Remove(name);
                if (tooltipsAndValues[i + 1] != null)
                    form[name] = tooltipsAndValues[i + 1];
            }
            form["toolpane$apply"] = "Apply";
            return Request("ToolPaneView=2", string.Join("&", form.Select(f => f.Key + "=" + HttpUtility.UrlEncode(f.Value))));
        }

        /// <summary>What a browser posts from the page: text, hidden and checked fields, and each selection.</summary>
        static Dictionary<string, string> Fields(string page)
        {
            Dictionary<string, string> fields = new Dictionary<string, string>();
            foreach (Match input in Regex.Matches(page, "<input ([^>]*)/>"))
            {
                string type = Regex.Match(input.Value, "type=\"(\\w+)\"").Groups[1].Value;
                string name = Regex.Match(input.Value, "name=\"([^\"]+)\"").Groups[1].Value;
                if (type == "checkbox" && input.Value.Contains("checked="))
                    fields[name] = "on";
                else if (type == "text" || type == "hidden")
                    fields[name] = HttpUtility.HtmlDecode(Regex.Match(input.Value, "value=\"([^\"]*)\"").Groups[1].Value);
            }
            foreach (Match select in Regex.Matches(page, "<select name=\"([^\"]+)\".*?</select>", RegexOptions.Singleline))
            {
                Match option = Regex.Match(select.Value, "<option selected=\"selected\" value=\"([^\"]*)\"");
                if (!option.Success)
                    option = Regex.Match(select.Value, "<option value=\"([^\"]*)\"");
                fields[select.Groups[1].Value] = HttpUtility.HtmlDecode(option.Groups[1].Value);
            }
            return fields;
        }

        class WorkerRequest : SimpleWorkerRequest
        {
            readonly byte[] body;

            public WorkerRequest(string query, string form, TextWriter output)
                : base("Default.aspx", query, output)
            {
                body = form == null ? null : Encoding.UTF8.GetBytes(form);
            }

            public override string GetHttpVerbName() { return body == null ? "GET" : "POST"; }
            public override byte[] GetPreloadedEntityBody() { return body; }
            public override bool IsEntireEntityBodyIsPreloaded() { return true; }

            public override string GetKnownRequestHeader(int index)
            {
                if (body != null && index == HeaderContentType)
                    return "application/x-www-form-urlencoded";
                if (body != null && index == HeaderContentLength)
                    return body.Length.ToString();
                return base.GetKnownRequestHeader(index);
            }
        }
    }
}
