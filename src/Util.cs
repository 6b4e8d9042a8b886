/*
 * Builds a table of string values by reopening, with elevated privileges, the list item that each
 * source row points to through its WebId, ListId and ID columns. Each requested name becomes a
 * column. An empty name is skipped, linkurl is read from EncodedAbsUrl, and a name the item has as
 * a field is copied with null becoming "". Other names fall back to a fixed set of matches
 * compared without regard to case. A row whose web, list or item lookup throws is left out of the
 * result, so the result may have fewer rows than the source.
 */
using System;
using System.Data;
using System.Web;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;

namespace Lorlevo.SPS2007.WebParts
{
    public static class Util
    {
        /// <summary>
        /// Loads the given columns of the list items referenced by the source rows
        /// </summary>
        /// <param name="siteCollection"></param>
        /// <param name="dtSource"></param>
        /// <param name="columns"></param>
        /// <returns></returns>
        public static DataTable GetData(SPSite siteCollection, DataTable dtSource, string[] columns)
        {
            // Stays an empty table unless the elevated delegate finishes and assigns the built
            // table.
            DataTable resultTable = new DataTable();
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                // The given site keeps the user's rights, so the site collection is opened again
                // here.
                SPSite site = new SPSite(siteCollection.ID);
                DataTable dtResult = new DataTable();
                for (var i = 0; i < columns.Length; i++)
                {
                    // Duplicate names produce a single column, and every write for that name goes
                    // to it.
                    if (!dtResult.Columns.Contains(columns[i]))
                        dtResult.Columns.Add(columns[i]);
                }
                foreach (DataRow row in dtSource.Rows)
                {
                    try
                    {
                        DataRow newRow = dtResult.NewRow();
                        // A missing web, list or item, or an ID that is not numeric, throws. The
                        // catch below then drops this row.
                        SPWeb webnew = site.OpenWeb(new Guid(row["WebId"].ToString()));
                        SPList list = webnew.Lists[new Guid(row["ListId"].ToString())];
                        SPListItem item = list.GetItemById(Int32.Parse(row["ID"].ToString()));
                        for (int j = 0; j < columns.Length; j++)
                        {
                            if (columns[j] == "")
                            {
                                continue;
                            }
                            else if (columns[j].ToLower() == "linkurl")
                                newRow[columns[j]] = item["EncodedAbsUrl"].ToString();
                            else if (item.Fields.ContainsField(columns[j]))
                            {
                                // Null values become "" so that the emptiness checks in GetRowHtml
                                // treat them as absent.
                                if (item[columns[j]] == null)
                                    newRow[columns[j]] = "";
                                else
                                    newRow[columns[j]] = item[columns[j]].ToString();
                            }
                            else
                            {
                                // Reached only for names that are not fields of the item. Any name
                                // not listed here leaves its cell empty.
                                switch (columns[j].ToLower())
                                {
                                    case "linkurl":
                                        newRow[columns[j]] = item["EncodedAbsUrl"].ToString();
                                        break;
                                    case "webid":
                                        newRow[columns[j]] = item.Web.ID.ToString();
                                        break;
                                    case "listid":
                                        newRow[columns[j]] = item.ParentList.ID.ToString();
                                        break;
                                    case "contenttypeid":
                                        newRow[columns[j]] = item["ContentTypeId"].ToString();
                                        break;
                                    case "title":
                                        newRow[columns[j]] = item.Title;
                                        break;
                                    case "guid":
                                        newRow[columns[j]] = item["GUID"].ToString();
                                        break;
                                    // An item without the field leaves the cell empty.
                                    case "descriptionevent":
                                        if (item.Fields.ContainsField("DescriptionEvent"))
                                            newRow[columns[j]] = item["DescriptionEvent"].ToString();
                                        break;
                                    case "newsdate":
                                        if (item.Fields.ContainsField("NewsDate"))
                                            newRow[columns[j]] = item["NewsDate"].ToString();
                                        break;
                                    case "picturelink":
                                        // The default image is written only when the item has no
                                        // picture field or value; otherwise the cell stays empty.
                                        if (!item.Fields.ContainsField("PictureLink") || item["PictureLink"] == null)
                                        {
                                            newRow[columns[j]] = "/_layouts/images/GLOBGRAD.GIF";
                                        }
                                        break;
                                }
                            }
                        }
                        // The row is added only after every column has been filled, so a failure
                        // partway through adds nothing for that item.
                        dtResult.Rows.Add(newRow);
                    }
                    catch (Exception)
                    {
                    }
                }
                site.Dispose();
                resultTable = dtResult;
            });
            return resultTable;
        }
    }
}
