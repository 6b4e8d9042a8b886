/*
 * Checks that Util.GetData, given a site loaded from site.xml beside the test binaries and a table
 * of web, list and item ids, returns one row per item that still exists, with requested field
 * values plus link and list id columns.
 */
using System;
using System.Data;
using System.IO;
using Microsoft.SharePoint;
using Xunit;

namespace Lorlevo.SPS2007.WebParts.Tests
{
    public class UtilTests
    {
        const string Root = "6a1f3e20-0d4b-4c59-9a3e-3f0b7d1c2a01";
        const string Announcements = "0c3e1b5a-7a55-4f0e-8d6b-1f6a2e9c4b10";
        const string Events = "5d2f7c90-3b1e-4a8f-9c6d-2e7b8a1f0c20";

        [Fact]
        public void GetData_ReadsTheColumnsOfItemsInTwoListsAndDropsGoneItems()
        {
            SPSite site = new SPSite(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "site.xml"));
            // Set before GetData runs, so any code reading SPContext.Current sees this site's root
            // web.
            SPContext.Current = new SPContext(site.RootWeb);
            DataTable source = new DataTable();
            source.Columns.Add("WebId");
            source.Columns.Add("ListId");
            source.Columns.Add("ID");
            source.Rows.Add(Root, Announcements, "1");
            // Item 99 is expected to be absent from the list, so only two of the three rows
            // survive.
            source.Rows.Add(Root, Announcements, "99");
            source.Rows.Add(Root, Events, "2");

            DataTable result = Util.GetData(site, source, new[] { "Title", "Body", "Start Time", "", "ID", "linkurl", "listid", "picturelink", "newsdate" });

            Assert.Equal(2, result.Rows.Count);
            // The result rows keep the order of the source rows that survived.
            DataRow announcement = result.Rows[0], evt = result.Rows[1];
            Assert.Equal("Welcome to the new intranet", announcement["Title"]);
            Assert.StartsWith("The intranet has moved", (string)announcement["Body"]);
            Assert.Equal("1", announcement["ID"]);
            Assert.Equal("http://localhost:8080/Lists/Announcements/1_.000", announcement["linkurl"]);
            Assert.Equal(Announcements, announcement["listid"]);
            // Fall-back names for fields that the item doesn't have.
            Assert.Equal("/_layouts/images/GLOBGRAD.GIF", announcement["picturelink"]);
            Assert.Equal(DBNull.Value, announcement["newsdate"]);
            Assert.Equal("Winter party", evt["Title"]);
            Assert.Equal("2026-12-18T18:00:00", evt["Start Time"]);
            // Body is requested but missing on the event item, so it comes back as DBNull.
            Assert.Equal(DBNull.Value, evt["Body"]);
            Assert.Equal("http://localhost:8080/Lists/Events/2_.000", evt["linkurl"]);
        }
    }
}
