/*
 * Drives the host page in-process through HostedPage, with a fresh application per test, so that
 * settings saved in one test never reach another. A test GETs the view (empty query) or the tool
 * pane (ToolPaneView=2), posts settings with Apply, which finds fields by their tooltips, and
 * checks the returned HTML by substring and regex. Selected reads back the value that a drop-down
 * currently shows.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace Lorlevo.SPS2007.WebParts.Tests
{
    /// <summary>SolraRio and ListTickerToolPart on the host page, as a user sees and edits them.</summary>
    public class HostPageTests
    {
        const string ResPath = "/_wpresources/SolraRio/1.0.0.0__b53260305f33423e/";
        /// <summary>
        /// The attribute text that marks the list-name drop-down; the regex that checks it is
        /// disabled expects disabled="disabled" to stand directly before it.
        /// </summary>
        const string ListNames = "title=\"Select list name\"";

        /// <summary>
        /// Finds the first select whose opening tag ends with this title, then its option marked
        /// selected. It gives "" when no such select or no selected option exists, because a failed
        /// match's group Value is empty.
        /// </summary>
        static string Selected(string page, string tooltip)
        {
            Match select = Regex.Match(page, "<select[^>]*title=\"" + tooltip + "\">.*?</select>", RegexOptions.Singleline);
            return Regex.Match(select.Value, "<option selected=\"selected\" value=\"([^\"]*)\"").Groups[1].Value;
        }

        [Fact]
        public void View_ShowsTheTickerBoxItsResourcesAndTheExpiredTrialScript()
        {
            string page = HostedPage.Start().Request("");

            Assert.Contains("<DIV id=\"ticker_div\" class=\"websioscroller\" style=\"height:150px;\">", page);
            Assert.Contains("href=\"" + ResPath + "SolraRio.css\"", page);
            Assert.Contains("src=\"" + ResPath + "SolraRio.js\"", page);
            Assert.Contains("pauseContent[0] = 'Trial version expired.';pauseContent[1] = 'To purchase SolraRio", page);
            Assert.Contains("new pausescroller(pauseContent, eval('ticker_div'), 3000);", page);
            // Simple mode with no list of that name: no All Items link.
            Assert.DoesNotContain("All Items", page);

            // A second ticker on the page gets its own script.
            const string Ticker = "<lv:SolraRio ID=\"ticker\" runat=\"server\" />";
            // The copy has ID "news", so this check shows that each ticker's box id comes from its
            // part ID plus "_div".
            page = HostedPage.Start(aspx => aspx.Replace(Ticker, Ticker + Ticker.Replace("ticker", "news"))).Request("");
            Assert.Contains("new pausescroller(pauseContent, eval('ticker_div'), 3000);", page);
            Assert.Contains("new pausescroller(pauseContent, eval('news_div'), 3000);", page);
        }

        [Fact]
        public void ToolPane_OffersVisibleListsContentTypesAndTemplatesWithTheSavedValues()
        {
            HostedPage host = HostedPage.Start();
            string pane = host.Request("ToolPaneView=2");
            Assert.Contains("<h3>Ticker Settings</h3>", pane);
            Assert.Contains("<option value=\"Announcements\">Announcements</option>", pane);
            Assert.Contains("<option value=\"Events\">Events</option>", pane);
            Assert.DoesNotContain("Workflow History", pane);
            Assert.Equal("", Selected(pane, "Select list name"));
            // Simple mode hides the advanced settings.
            Assert.DoesNotContain("Advanced Settings", pane);

            // The mode change gets its own Apply because Apply looks up each tooltip in the pane
            // fetched before posting. List type and content type appear there only after the mode
            // change, and a missing tooltip makes First throw.
            host.Apply("Ticker Mode", null);
            host.Apply("Select list name", "Events", "Select list type", "Calendar", "Select content type", "0x0102");

            pane = host.Request("ToolPaneView=2");
            Assert.Contains("Advanced Settings", pane);
            Assert.Equal("Events", Selected(pane, "Select list name"));
            Assert.Equal("Calendar", Selected(pane, "Select list type"));
            Assert.Contains("<option value=\"Announcements\">Announcements</option>", pane);
            Assert.DoesNotContain("Workflow History", pane);
            Assert.Equal("0x0102", Selected(pane, "Select content type"));
            Assert.Contains("<option value=\"\">All Content Types</option>", pane);
            // Names cut to the same text are still two content types.
            Assert.Contains("<option value=\"0x010400A1B2C3D4E5F60718293A4B5C6D7E8F90\">Company Announcement With P...</option>", pane);
            Assert.Contains("<option value=\"0x010400B2C3D4E5F60718293A4B5C6D7E8F90A1\">Company Announcement With P...</option>", pane);
            Assert.DoesNotContain("System Page", pane);
        }

        [Fact]
        public void Apply_KeepsTheSettingsForLaterViews()
        {
            HostedPage host = HostedPage.Start();
            // The test expects the non-numeric entry "many" to show again as 1000.
            host.Apply("Select list name", "Events", "Description Field", "Description",
                       "Display first X characters of Description", "many");

            // Matches the stub's DefaultViewUrl: the list URL /Lists/Events plus /AllItems.aspx.
            Assert.Contains("<a class=\"ms-addnew\" href=\"/Lists/Events/AllItems.aspx\">All Items</a>", host.Request(""));
            string pane = host.Request("ToolPaneView=2");
            Assert.Equal("Events", Selected(pane, "Select list name"));
            Assert.Contains("value=\"Description\"", pane);
            Assert.Contains("value=\"1000\"", pane);
        }

        [Fact]
        public void AdvancedMode_EntireSiteCollectionClearsAndLocksTheListName()
        {
            HostedPage host = HostedPage.Start();
            // A single post is enough here, because the list-name drop-down is shown in simple
            // mode as well.
            host.Apply("Ticker Mode", null, "Select list name", "Events");

            string pane = host.Apply("Show items from entire site collection", "on");

            // Apply returns the pane that comes back from the post, so the lock is checked on that
            // pane with no second request.
            Assert.Matches("<select [^>]*disabled=\"disabled\" " + ListNames, pane);
            Assert.Equal("", Selected(pane, "Select list name"));
        }

        [Fact]
        public void HeightFromTheStandardToolPart_SizesThePartInsteadOfTheDefault()
        {
            HostedPage host = HostedPage.Start();
            // Height is the tooltip of the text box that WebPartToolPart adds to its "Appearance"
            // panel.
            host.Apply("Height", "220px");

            string page = host.Request("");
            Assert.Contains("<div id=\"ticker\" style=\"height:220px;\">", page);
            // The 150px default must be gone from the whole page, including the inner ticker box,
            // not only from the outer part.
            Assert.DoesNotContain("150px", page);
        }
    }
}
