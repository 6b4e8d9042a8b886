// Stand-in for SharePoint 2007's Content Query Web Part (Microsoft.SharePoint.Publishing). DataBind
// narrows the site collection's items by WebUrl, ListName, ServerTemplate and ItemLimit only;
// QueryOverride, GroupBy, FilterByAudience and the other settings are kept and not evaluated.
using System.Data;
using Microsoft.SharePoint.WebPartPages;

namespace Microsoft.SharePoint.Publishing.WebControls
{
    public class ContentByQueryWebPart : DataFormWebPart
    {
        public ContentByQueryWebPart()
        {
            ItemLimit = -1;
        }

        public string WebUrl { get; set; }
        public string ServerTemplate { get; set; }
        public string QueryOverride { get; set; }
        public string GroupBy { get; set; }
        /// <summary>The most rows that DataBind gives; -1 for no limit.</summary>
        public int ItemLimit { get; set; }
        public bool UseCache { get; set; }
        public bool UseCopyUtil { get; set; }
        public bool ShowUntargetedItems { get; set; }
        public bool FilterByAudience { get; set; }
        /// <summary>The query's result: a row with WebId, ListId and ID for each item.</summary>
        public DataTable Data { get; set; }

        public override void DataBind()
        {
            base.DataBind();
            Data = new DataTable();
            Data.Columns.Add("WebId");
            Data.Columns.Add("ListId");
            Data.Columns.Add("ID");
            AddItems(SPContext.Current.Site.RootWeb);
        }

        void AddItems(SPWeb web)
        {
            if (string.IsNullOrEmpty(WebUrl) || web.ServerRelativeUrl == WebUrl)
                foreach (SPList list in web.Lists)
                    if ((string.IsNullOrEmpty(ListName) || list.Title == ListName) &&
                        (string.IsNullOrEmpty(ServerTemplate) || ((int)list.BaseTemplate).ToString() == ServerTemplate))
                        foreach (SPListItem item in list.Items)
                            if (ItemLimit < 0 || Data.Rows.Count < ItemLimit)
                                Data.Rows.Add(web.ID, list.ID, item.ID);
            foreach (SPWeb sub in web.Webs)
                AddItems(sub);
        }
    }
}
