/*
 * Shows items from SharePoint lists as a scrolling ticker web part. During PreRender it adds a
 * hidden ContentByQueryWebPart, and that control's Init handler (mContent_Init) configures it from
 * this part's properties: a single list in simple mode, or a list template with a CAML Where
 * clause built by GetQuery otherwise. Once the query control is bound, its rows are replaced by
 * Util.GetData with one column per configured field. Render then turns each row into an HTML
 * fragment with GetRowHtml and registers a startup script that passes the fragments to
 * pausescroller together with the div's client id. Configuration errors set bError and show a
 * label, which stops the script from being written; license state from CheckLicense is cached in
 * ViewState.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Data;
using System.Runtime.InteropServices;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Serialization;
using System.ComponentModel;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Publishing.WebControls;
using Microsoft.SharePoint.Publishing.Fields;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;

namespace Lorlevo.SPS2007.WebParts
{
    /// <summary>
    /// Web part in the WebPartPages model, which is why it supplies tool parts through
    /// GetToolParts. It does not render list data as markup itself; the items reach the browser
    /// only through the script built in Render.
    /// </summary>
    public class SolraRio : Microsoft.SharePoint.WebPartPages.WebPart
    {
        /// <summary>
        /// Placeholders are filled by GetRowHtml in this order: {0} title, {1} date range, {2}
        /// description, {3} link url. Every value is HTML-encoded before formatting, and the whole
        /// result is then encoded as a JavaScript string literal.
        /// </summary>
        const string TickerString = "<span class=\"ws_date\">{1}</span><br/>" +
                                    "<span class=\"ws_title\"><a href=\"{3}\">{0}</a></span><br/>" +
                                    "<span class=\"ws_description\">{2}</span><br/>";
        #region Class members
        private bool mSimple = true;
        /// <summary>
        /// Base folder for the stylesheet and script file that ListTicker_PreRender registers on
        /// the page.
        /// </summary>
        private string _resPath = "/_wpresources/SolraRio/1.0.0.0__b53260305f33423e/";

        private string mDetailsUrl = "";
        /// <summary>
        /// Character limit applied by CutDescription before the description is encoded.
        /// </summary>
        private int mDescrCount = 1000;
        /// <summary>
        /// Set by mContent_Init when a configured list, field or list type cannot be resolved;
        /// Render then returns without registering any ticker script.
        /// </summary>
        private bool bError = false;

        private string mContentTypeID = "";
        private string mShowInTickerField = "";

        private Label errLabel = new Label();
        const string const_Ticker_SCRIPT = "scriptTicker";
        private string mColumnDateName = "";
        private string mColumnStartShowDateName = "";
        private string mColumnEndShowDateName = "";
        /// <summary>
        /// The inner* and id* fields hold internal names and field IDs that mContent_Init resolves
        /// through GetInnerName. GetQuery embeds them in CAML, so it must run after they are
        /// filled.
        /// </summary>
        private string innerEndShowDateName = "";
        private string innerStartShowDateName = "";
        private string innerShowInTickerField = "";
        private string idEndShowDateName = "";
        private string idStartShowDateName = "";
        private string idShowInTickerField = "";

        bool mFilterByAudience = false;

        private string mColumnEndDateName = "";
        private string mColumnTitleName = "Title";
        private string mColumnDescriptionName = "";
        private string mListName = "";
        private string mListTypeName = "";
        private string mGroupBy = "";
        /// <summary>
        /// When true, mContent_Init does not set WebUrl or ListName on the query control, so the
        /// query is not narrowed to the current web or to the named list.
        /// </summary>
        bool IsMainNews = false;
        /// <summary>
        /// A new instance is created on each PreRender. Render reads its Data, so Render depends on
        /// ListTicker_PreRender having run first.
        /// </summary>
        ContentByQueryWebPart mContent;
        /// <summary>
        /// Container handed to the client script. Its UniqueID, with '$' replaced by '_', is the
        /// name that Render evaluates in JavaScript.
        /// </summary>
        private System.Web.UI.HtmlControls.HtmlGenericControl divControl;

        private bool bTrial = false;
        private bool bTrialExpired = false;
        #endregion

        #region Properties
        /// <summary>
        /// Main
        /// </summary>
        [System.ComponentModel.Description("Define this Web Part as Main Ticker")]
        [Personalizable(true)]
        [Category("Ticker Settings")]
        [WebBrowsable(true)]
        [WebPartStorage(Storage.Shared)]
        [WebDisplayName("Main Ticker")]
        public bool IsMainNewsShow
        {
            get { return IsMainNews;}
            set { IsMainNews = value; }
        }
        /// <summary>
        /// StartShowDateField
        /// </summary>
        [System.ComponentModel.Description("Display Start Field (Type: Date and Time)")]
        [Category("Ticker Limit Fields")]
        [WebDisplayName("Display Start Field")]
        [Personalizable(true)]
        [WebBrowsable(true)]
        [WebPartStorage(Storage.Shared)]
        public string StartShowDateField
        {
            get { return mColumnStartShowDateName; }
            // The property setters trim their values, so stray spaces do not break field lookups
            // or the "" checks that decide which filters GetQuery adds.
            set { mColumnStartShowDateName = value.Trim(); }
        }
        /// <summary>
        /// EndShowDateField
        /// </summary>
        [System.ComponentModel.Description("Display End Field (Type: Date and Time)")]
        [Category("Ticker Limit Fields")]
        [WebDisplayName("Display End Field")]
        [Personalizable(PersonalizationScope.Shared)]
        [WebBrowsable(true)]
        public string EndShowDateField
        {
            get { return mColumnEndShowDateName; }
            set { mColumnEndShowDateName = value.Trim(); }
        }
        /// <summary>
        /// ShowInTickerField
        /// </summary>
        [System.ComponentModel.Description("The field defines which records display in the ticker (Type: Yes/No). Stay it empty to show all records")]
        [Category("Ticker Limit Fields")]
        [WebDisplayName("Display in the Ticker Field")]
        [Personalizable(PersonalizationScope.Shared)]
        [WebBrowsable(true)]
        public string ShowInTickerField
        {
            get { return mShowInTickerField; }
            set { mShowInTickerField = value.Trim(); }
        }
        /// <summary>
        /// This mode helps to show items from custom list
        /// </summary>
        [System.ComponentModel.Description("Simple Mode")]
        [Category("Ticker Settings")]
        [WebDisplayName("Simple Mode")]
        [WebBrowsable(true)]
        [Personalizable(PersonalizationScope.Shared)]
        public bool SimpleMode
        {
            // When true, mContent_Init binds to the one list named by ListName and returns early.
            // No show-date, show-in-ticker or content type filter is applied in that mode.
            get { return mSimple; }
            set { mSimple = value;}
        }
        /// <summary>
        /// FilterByAudience
        /// </summary>
        [System.ComponentModel.Description("Filter By Audience")]
        [WebDisplayName("Filter By Audience")]
        [WebBrowsable(true)]
        [Personalizable(PersonalizationScope.Shared)]
        [Category("Ticker Settings")]
        public bool FilterByAudience
        {
            get
            {
                return mFilterByAudience;
            }
            set
            {
                mFilterByAudience = value;
            }
        }
        /// <summary>
        /// DateField
        /// </summary>
        [System.ComponentModel.Description("Event Start Field (Type: Date and Time)")]
        [Category("Ticker Display Fields")]
        [WebDisplayName("Event Start Field")]
        [WebBrowsable(true)]
        [Personalizable(PersonalizationScope.Shared)]
        public string DateField
        {
            get { return mColumnDateName; }
            set { mColumnDateName = value.Trim(); }
        }
        /// <summary>
        /// EndDateField
        /// </summary>
        [System.ComponentModel.Description("Event End Field (Type: Date and Time)")]
        [Category("Ticker Display Fields")]
        [WebDisplayName("Event End Field")]
        [Personalizable(PersonalizationScope.Shared)]
        [WebBrowsable(true)]
        public string EndDateField
        {
            get { return mColumnEndDateName; }
            set { mColumnEndDateName = value.Trim(); }
        }
        /// <summary>
        /// DescriptionField
        /// </summary>
        [System.ComponentModel.Description("Description Field")]
        [Category("Ticker Display Fields")]
        [WebDisplayName("Description Field")]
        [Personalizable(PersonalizationScope.Shared)]
        [WebBrowsable(true)]
        public string DescriptionField
        {
            get { return mColumnDescriptionName; }
            set { mColumnDescriptionName = value.Trim(); }
        }
        /// <summary>
        /// TitleField
        /// </summary>
        [System.ComponentModel.Description("Title Field")]
        [Category("Ticker Display Fields")]
        [WebDisplayName("Title Field")]
        [Personalizable(PersonalizationScope.Shared)]
        [WebBrowsable(true)]
        public string TitleField
        {
            get { return mColumnTitleName; }
            set { mColumnTitleName = value.Trim(); }
        }
        /// <summary>
        /// DetailsUrl
        /// </summary>
        [System.ComponentModel.Description("Url of the details page. Stay it empty in case single list show")]
        [Category("Ticker Settings")]
        [WebDisplayName("Details Page Url")]
        [Personalizable(PersonalizationScope.Shared)]
        [WebBrowsable(true)]
        public string DetailsUrl
        {
            get { return mDetailsUrl; }
            set { mDetailsUrl = value.Trim(); }
        }
        /// <summary>
        /// DescrCount
        /// </summary>
        [System.ComponentModel.Description("Display first X characters of Description")]
        [Category("Ticker Display Fields")]
        [WebDisplayName("Description Characters Count")]
        [Personalizable(PersonalizationScope.Shared)]
        [WebBrowsable(true)]
        public int DescrCount
        {
            get
            {
                return mDescrCount;
            }
            set
            {
                mDescrCount = value;
            }
        }
        /// <summary>
        /// ListName
        /// </summary>
        [System.ComponentModel.Description("List Name")]
        [Category("Ticker Settings")]
        [WebDisplayName("List Name")]
        [Personalizable(PersonalizationScope.Shared)]
        [WebBrowsable(true)]
        public string ListName
        {
            // In simple mode this is the only list queried. Otherwise it narrows the query when
            // this is not the main ticker. GetInnerName also tries this list first when it
            // resolves field names.
            get { return mListName; }
            set { mListName = value.Trim(); }
        }
        /// <summary>
        /// ContentTypeId
        /// </summary>
        [System.ComponentModel.Description("Content type ID (GUID)")]
        [Category("Ticker Settings")]
        [WebDisplayName("Content Type Id")]
        [Personalizable(PersonalizationScope.Shared)]
        [WebBrowsable(true)]
        public string ContentTypeId
        {
            // GetQuery compares this with BeginsWith, so items whose content type ID starts with
            // this value also match.
            get { return mContentTypeID; }
            set { mContentTypeID = value.Trim(); }
        }
        /// <summary>
        /// GroupBy
        /// </summary>
        [System.ComponentModel.Description("Sort items by this field")]
        [Category("Ticker Settings")]
        [WebDisplayName("Order By")]
        [Personalizable(PersonalizationScope.Shared)]
        [WebBrowsable(true)]
        public string GroupBy
        {
            // Resolved to an internal name and set as the query control's GroupBy. A name that
            // cannot be resolved stops configuration with an error.
            get { return mGroupBy; }
            set { mGroupBy = value.Trim(); }
        }
        /// <summary>
        /// ListTypeName
        /// </summary>
        [System.ComponentModel.Description("List Type Name")]
        [Category("Ticker Settings")]
        [WebDisplayName("List Type")]
        [Personalizable(PersonalizationScope.Shared)]
        [WebBrowsable(true)]
        public string ListTypeName
        {
            // Looked up in the current web's ListTemplates when not in simple mode; the template's
            // type number becomes the query's ServerTemplate.
            get { return mListTypeName; }
            set { mListTypeName = value.Trim(); }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Hooks the PreRender handler that builds the query control. The div is created here so
        /// that CreateChildControls and Render can both use the same instance.
        /// </summary>
        public SolraRio()
        {
            this.PreRender += new EventHandler(ListTicker_PreRender);
            divControl = new System.Web.UI.HtmlControls.HtmlGenericControl();
            divControl.TagName = "DIV";
            divControl.ID = "div";
            divControl.Attributes.Add("class", "websioscroller");
            errLabel.Visible = false;
        }
        #endregion

        #region Licenser
        /// <summary>
        /// Works out trial state once and stores it in ViewState so later calls reuse it. If the
        /// marker file in the system directory is missing, the part is treated as an expired trial.
        /// A file of exactly 3 bytes means the part is licensed. Any other file makes it a trial
        /// that expires 30 days after the file's creation. If reading the file throws, the part is
        /// treated as a trial that has not expired.
        /// </summary>
        private void CheckLicense()
        {
            // Both keys are always written together in the else branch below, so checking one of
            // them is enough.
            if (ViewState["TRIAL"] != null)
            {
                bTrial = (bool)ViewState["TRIAL"];
                bTrialExpired = (bool)ViewState["TRIALEXPIRED"];
            }
            else
            {
                try
                {
                    string PathFile = System.Environment.SystemDirectory + @"\syswlta.tsp";
                     
                    if (!System.IO.File.Exists(PathFile))
                    {
                        bTrialExpired = true;
                        bTrial = true;
                    }
                    else
                    {
                        System.IO.FileInfo info = new System.IO.FileInfo(PathFile);
                        if (info.Length == 3)
                        {
                            bTrial = false;
                            bTrialExpired = false;
                        }
                        else
                        {
                            bTrial = true;
                            // Example: with a creation date of the 1st, AddDays(30) gives the
                            // 31st, so the trial counts as expired from the 32nd onward.
                            bTrialExpired = (info.CreationTime.AddDays(30) < DateTime.Today);
                        }
                    }
                }
                catch
                {
                    bTrial = true;
                    bTrialExpired = false;
                }
                ViewState["TRIALEXPIRED"] = bTrialExpired;
                ViewState["TRIAL"] = bTrial;
            }
        }
        #endregion

        #region GetToolParts
        /// <summary>
        /// Supplies the custom ListTickerToolPart first, followed by the standard WebPartToolPart.
        /// </summary>
        public override ToolPart[] GetToolParts()
        {
            ToolPart[] toolparts = new ToolPart[2];
            toolparts[0] = new ListTickerToolPart();
            toolparts[1] = new WebPartToolPart();

            return toolparts;
        }
        #endregion

        #region GetQuery
        /// <summary>
        /// Builds the CAML filter conditions against the current time. Start show date must be on
        /// or before now and end show date on or after now. The show-in-ticker flag must equal 1,
        /// and the content type ID must begin with the configured value. The result is "" when
        /// there are no conditions, the bare condition when there is one, and nested And elements
        /// otherwise.
        /// </summary>
        private string GetQuery()
        {
            string sCurrentDate = SPUtility.CreateISO8601DateTimeFromSystemDateTime(DateTime.Now);
            StringCollection arFilter = new StringCollection();
            // The property names are tested here rather than the resolved names. mContent_Init
            // returns before calling this method if a set property failed to resolve, so the inner
            // names used below are non-empty.
            if (mColumnStartShowDateName != "")
            {
                arFilter.Add("<Leq><FieldRef Name='" + innerStartShowDateName + "' ID='" + idStartShowDateName +
                             "' /><Value Type='DateTime'>" + sCurrentDate + "</Value></Leq>");
            }
            if (mColumnEndShowDateName != "")
            {
                arFilter.Add("<Geq><FieldRef Name='" + innerEndShowDateName + "' ID='" + idEndShowDateName +
                             "' /><Value Type='DateTime'>" + sCurrentDate + "</Value></Geq>");
            }
            if (mShowInTickerField != "")
            {
                arFilter.Add("<Eq><FieldRef Name='" + innerShowInTickerField + "' ID='" + idShowInTickerField +
                             "' /><Value Type='Boolean'>1</Value></Eq>");
            }
            if (mContentTypeID != "")
                arFilter.Add("<BeginsWith><FieldRef Name='ContentTypeId'/><Value Type='Text'>" +
                             mContentTypeID + "</Value></BeginsWith>");
            if (arFilter.Count == 0)
                return "";
            else if (arFilter.Count == 1)
                return arFilter[0];
            else
            {
                // Filters are wrapped in And elements of two each. With three filters A, B and C
                // the result is <And><And>AB</And>C</And>, and a fourth filter D wraps that again.
                string sAndStr = "";
                // With two filters A and B: at i=0 the string becomes "<And>A", and at i=1 it
                // becomes "<And>AB</And>".
                for (int i = 0; i < arFilter.Count; i++)
                {
                    if (i < arFilter.Count - 1) sAndStr = "<And>" + sAndStr;
                    sAndStr += arFilter[i];
                    if (i > 0) sAndStr += "</And>";
                }
                return sAndStr;
            }
        }
        #endregion

        #region ListTicker_PreRender
        /// <summary>
        /// Adding the query control to Controls makes ASP.NET run its Init, so mContent_Init
        /// configures it before DataBind runs the query. The CSS link and the script include are
        /// each registered once per page under a fixed key, so several tickers on one page share
        /// them.
        /// </summary>
        private void ListTicker_PreRender(object sender, EventArgs e)
        {
            mContent = new ContentByQueryWebPart();
            mContent.Init += new EventHandler(mContent_Init);
            this.Controls.Add(mContent);
            mContent.DataBind();
            if (!this.Page.IsClientScriptBlockRegistered("TickerCssKey"))
            {
                string css = "<link rel='stylesheet' type='text/css'\r\n" +
                    "                    href=\"" + _resPath + "SolraRio.css\"/>";
                this.Page.RegisterClientScriptBlock("TickerCssKey", css);
            }
            if (!this.Page.IsClientScriptBlockRegistered("ListTickerJS"))
            {
                this.Page.ClientScript.RegisterClientScriptInclude("ListTickerJS", 
                    _resPath + "SolraRio.js");
            }
            // Util.GetData looks up each query row's item by its WebId, ListId and ID values and
            // reads the named columns from that item. Columns whose names are empty because a
            // property is unset are not filled.
            if (mContent.Data.Rows.Count > 0)
            {
                string[] columns = new string[6];
                columns[0] = mColumnTitleName;
                columns[1] = mColumnDescriptionName;
                columns[2] = mColumnDateName;
                // ID and linkurl are always requested because GetRowHtml reads both to build
                // the item link.
                columns[3] = "ID";
                columns[4] = "linkurl";
                columns[5] = mColumnEndDateName;

                // Replaces the query result with the table from Util.GetData, which has one column
                // per name in columns.
                mContent.Data = Util.GetData(SPContext.Current.Site, mContent.Data, columns);
            }
        }
        #endregion

        #region GetShortDateString
        /// <summary>
        /// Returns the input unchanged when it does not parse as a date.
        /// </summary>
        private string GetShortDateString(string longDateTime)
        {
            DateTime result;
            if (DateTime.TryParse(longDateTime, out result))
            {
                return result.ToShortDateString();
            }
            return longDateTime;
        }
        #endregion

        #region GetInnerName
        /// <summary>
        /// Resolves a field's display or internal name to its internal name and ID under elevated
        /// privileges. It tries the configured list first, then the field collections of the
        /// current web and each parent web in turn. It returns "" with an empty fieldID when the
        /// name is empty or no match is found; callers treat "" as a configuration error.
        /// </summary>
        private string GetInnerName(string sName, ref string fieldID)
        {
            string sInnerName = "";
            fieldID = "";
            if (sName == "") return "";

            string sID = "";

            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                // The context's objects keep the user's rights, so the web is opened again here.
                SPSite site = new SPSite(SPContext.Current.Site.ID);
                SPWeb web = site.OpenWeb(SPContext.Current.Web.ID);
                if (mListName != "")
                {
                    try
                    {
                        SPList list = web.Lists[mListName];
                        SPField fld = list.Fields[sName];
                        if (fld != null)
                        {
                            sInnerName = fld.InternalName;
                            sID = fld.Id.ToString();
                        }
                    }
                    catch { }
                }

                if (sInnerName == "")
                {
                    // The walk ends at the root web, whose ParentWeb is null.
                    SPWeb webTemp = web;
                    while (webTemp != null)
                        if (webTemp.Fields.ContainsField(sName))
                        {
                            sInnerName = webTemp.Fields.GetField(sName).InternalName;
                            sID = webTemp.Fields.GetField(sName).Id.ToString();
                            break;
                        }
                        else webTemp = webTemp.ParentWeb;
                }
                site.Dispose();
            });
            fieldID = sID;
            return sInnerName;
        }
        #endregion

        /// <summary>
        /// mContent_Init
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mContent_Init(object sender, EventArgs e)
        {
            // An expired trial leaves the query control unconfigured and returns without setting
            // bError; Render then shows the expiry messages instead.
            CheckLicense();
            if (bTrialExpired)
                return;
            errLabel.Visible = false;
            SPWeb web = SPContext.Current.Web;
            // The query control is kept hidden and used only as a data source; the ticker script
            // alone shows its rows. ItemLimit caps the result at 1000 items.
            mContent.EnableViewState = false;
            mContent.UseCache = true;
            mContent.ItemLimit = 1000;
            mContent.UseCopyUtil = false;
            mContent.ShowUntargetedItems = false;
            
            mContent.ShowWithSampleData = false;
            mContent.Visible = false;
            
            // GroupBy is checked before the mode split, so both modes reject a group-by field that
            // cannot be resolved.
            if (mGroupBy != "")
            {
                string sID = "";
                string sInnerName = GetInnerName(mGroupBy, ref sID);
                if (sInnerName == "")
                {
                    errLabel.Visible = true;
                    errLabel.Text = "Field '" + mGroupBy +
                                    "' is not found!. Check Property 'Sort By Field'";
                    bError = true;
                    return;
                }
                mContent.GroupBy = sInnerName;
            }
            mContent.FilterByAudience = mFilterByAudience;
            
            // Simple mode returns whether or not the list is found. An empty or unknown ListName
            // throws and is reported as a configuration error.
            if (mSimple)
            {
                try
                {
                    SPList list = web.Lists[ListName];
                    mContent.ServerTemplate = Convert.ToInt32(list.BaseTemplate).ToString();
                    mContent.ListName = ListName;
                    mContent.WebUrl = web.ServerRelativeUrl;
                }
                catch
                {
                    errLabel.Visible = true;
                    errLabel.Text = "List is not found. Check Property 'List Name'.";
                    bError = true;
                }
                return;
            }

            // Each lookup must finish before GetQuery runs, because GetQuery embeds these names
            // and IDs. A property that is set but cannot be resolved stops configuration with that
            // property named in the message.
            innerStartShowDateName = GetInnerName(mColumnStartShowDateName, ref idStartShowDateName);
            if (mColumnStartShowDateName != "" && innerStartShowDateName == "")
            {
                errLabel.Visible = true;
                errLabel.Text = "Field '" + mColumnStartShowDateName + 
                                "' is not found!. Check Property 'Display Start Field'";
                bError = true;
                return;
            }

            innerEndShowDateName = GetInnerName(mColumnEndShowDateName, ref idEndShowDateName);
            if (mColumnEndShowDateName != "" && innerEndShowDateName == "")
            {
                errLabel.Visible = true;
                errLabel.Text = "Field '" + mColumnEndShowDateName + 
                                "' is not found!. Check Property 'Display End Field'";
                bError = true;
                return;
            }

            innerShowInTickerField = GetInnerName(mShowInTickerField, ref idShowInTickerField);
            if (mShowInTickerField != "" && innerShowInTickerField == "")
            {
                errLabel.Visible = true;
                errLabel.Text = "Field '" + mShowInTickerField + 
                                "' is not found!. Check Property 'Display in the Ticker Field'";
                bError = true;
                return;
            }
            try
            {
                // An unknown template name throws inside the indexer and is reported as a
                // configuration error.
                mContent.ServerTemplate = Convert.ToInt32(web.ListTemplates[ListTypeName].Type).ToString();
            }
            catch
            {
                errLabel.Visible = true;
                errLabel.Text = "List type is not found. Check Property 'List Type'.";
                bError = true;
                return;
            }
            if (!IsMainNews)
            {
                mContent.WebUrl = SPContext.Current.Web.ServerRelativeUrl;
                if (mListName != "")
                    mContent.ListName = mListName;
            }
            string sQuery = GetQuery();
            // GetQuery returns only the conditions, so the Where element is added here. With no
            // conditions, no QueryOverride is set.
            if (sQuery != "") mContent.QueryOverride = "<Where>" + sQuery + "</Where>";
        }

        #region OnPreRender (base)
        /// <summary>
        /// Raises the <see cref="E:System.Web.UI.Control.PreRender"/> event and sets the height of the ticker container.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs"></see> object that contains the event data.</param>
        protected override void OnPreRender(System.EventArgs e)
        {
            // base.OnPreRender raises PreRender, so ListTicker_PreRender runs before the height is
            // decided. When the web part has no height set, the div gets a fixed height of 150px.
            base.OnPreRender(e);

            // This code helps to fit height when zone is undefined
            if (this.Height == "")
                divControl.Style.Add(HtmlTextWriterStyle.Height, "150px");
            else
                this.divControl.Style.Remove(HtmlTextWriterStyle.Height);
        }
        #endregion

        #region Render
        /// <summary>
        /// base.Render writes the child controls: the error label, the div, the table and the
        /// optional link. The script is then built. An expired trial gets two fixed messages.
        /// Otherwise each data row becomes one pauseContent entry and pausescroller is started with
        /// a 3000 interval.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            CheckLicense();
             
            base.Render(writer);
      
            string js = "";
            if (bTrialExpired)
            {
               js = "<script type='text/javascript'> \r\n" +
                    "                  var pauseContent = new Array(); ";
               js += "pauseContent[0] = 'Trial version expired.';";
               js += "pauseContent[1] = 'To purchase SolraRio and Aggregator please visit our site: http://www.tickervendor.example';";
               js += "new pausescroller(pauseContent, eval('" + divControl.UniqueID.Replace('$','_') +"'), 3000);";
               js += "</script>";
            }
            else
            {
                if (bError)
                    return;
                // When there are no rows, js stays "" and an empty startup script is registered.
                if (mContent.Data.Rows.Count > 0)
                {
                    js = "<script type='text/javascript'> \r\n" +
                         "                  var pauseContent = new Array(); ";
                    int k = 0;
                    for (int i = 0; i < mContent.Data.Rows.Count; i++)
                    {
                        js = js + "pauseContent[" + i.ToString() + "] = '" + GetRowHtml(mContent.Data.Rows[i]) + "';";
                        k = i;
                    }
                    // A single row is added twice, so the array has at least two entries whenever
                    // any row exists. Example: one row fills indices 0 and 1 and k becomes 1; with
                    // a trial, the notice then goes at index 2.
                    if (mContent.Data.Rows.Count == 1)
                    {
                        js = js + "pauseContent[1] = '" + GetRowHtml(mContent.Data.Rows[0]) + "';";
                        k++;
                    }
                    // The trial notice always goes right after the last item. With three rows,
                    // indices 0 to 2 hold items, k is 2, and the notice goes at index 3.
                    if (bTrial)
                    {
                        k++;
                        js = js + "pauseContent[" + k.ToString() + "] = 'SolraRio and Aggregator - Trial Version';";
                    }
                    js = js + "new pausescroller(pauseContent, eval('" + divControl.UniqueID.Replace('$', '_') + "'), 3000);";
                    js = js + "</script>";
                }
            }
            
            // The key includes this part's UniqueID, so each ticker on a page registers its own
            // script.
            this.Page.ClientScript.RegisterStartupScript(this.GetType(), "ListTickerScript" + this.UniqueID,
                                                         js);
        }
        #endregion
        #region CreateChildControls
        /// <summary>
        /// Adds the error label, the ticker div, a two-row layout table and, in simple mode, a link
        /// to the list's default view, in that order.
        /// </summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            errLabel.ForeColor = System.Drawing.Color.Red;
            errLabel.Font.Bold = true;
            errLabel.Visible = false;
            this.Controls.Add(errLabel);

            this.Controls.Add(divControl);

            Table table = new Table();
            table.CellPadding = 0;
            table.CellSpacing = 0;
            table.Width = new Unit(100, UnitType.Percentage);
            this.Controls.Add(table);

            // first row
            TableRow row = new TableRow();
            table.Rows.Add(row);
            // ... first cell
            TableCell cell = new TableCell();
            row.Cells.Add(cell);
            // ... image with the right template string with transparent color
            System.Web.UI.WebControls.Image textStyleImage = new System.Web.UI.WebControls.Image();
            textStyleImage.ImageUrl = "/_layouts/images/blank.gif";
            cell.CssClass = "ms-partline";
            cell.Controls.Add(textStyleImage);

            // Second row
            row = new TableRow();
            table.Rows.Add(row);
            // ... first cell
            cell = new TableCell();
            // This cell is hidden with display:none, so its heading text is never shown.
            cell.Style.Add(HtmlTextWriterStyle.Display, "none");
            row.Cells.Add(cell);
            cell.Text = "<H1>Lorlevo</H1>";

            // If the list lookup throws, for example because the list name is empty or unknown,
            // the link is not added.
            if (mSimple)
            {
                try
                {
                    HyperLink lnk = new HyperLink();
                    lnk.CssClass = "ms-addnew";
                    lnk.Text = "All Items";
                    lnk.NavigateUrl = SPContext.Current.Web.Lists[mListName].DefaultViewUrl;
                    this.Controls.Add(lnk);
                }
                catch { }
            }
        }
        #endregion




        /// <summary>
        /// Shortens text longer than mDescrCount at the last space within the limit and appends
        /// "...". With a limit of 10, "hello big world" becomes "hello big...". With no space,
        /// "abcdefghijklmno" is cut to 7 characters and becomes "abcdefg...", exactly 10
        /// characters.
        /// </summary>
        string CutDescription(string orgStr)
        {
            int length = mDescrCount;
            if (orgStr.Length > length)
            {
                string cutStr = orgStr.Substring(0, length);     //taking the first length characters
                int index = cutStr.LastIndexOf(" ");             //find last blank
                if (index > -1)
                {
                    cutStr = cutStr.Substring(0, index);         //cut before last blank
                }
                else
                {
                    //cut the last 3 characters to add "..."
                    cutStr = cutStr.Substring(0, length - 3);
                }
                cutStr = cutStr + "...";

                //returns new string
                return cutStr;
            }
            else
            {
                //leave the original string unchanged
                return orgStr;
            }
        }
        //
        private string GetRowHtml(System.Data.DataRow row)
        {
            // Both columns are always requested in ListTicker_PreRender, so these lookups have a
            // column to read.
            string ItemID = row["ID"].ToString();
            string aUrl = row["linkurl"].ToString();

            // Everything after the last '/' in the item's url is replaced with the display form,
            // passing the item ID and, as Source, the escaped path of the current page.
            int lastIndex = aUrl.LastIndexOf("/");
            aUrl = aUrl.Substring(0, lastIndex + 1) + "DispForm.aspx?ID=" + ItemID + "&Source=" +
                   System.Uri.EscapeDataString(this.Page.Request.Url.AbsolutePath);
            // Dates are shown as a short date for the start field, with "-" and the end field's
            // short date appended. A missing column leaves the value empty and the part is
            // skipped.
            string dates = "";
            if (mColumnDateName != "")
            {
                string d = "";
                try { d = row[mColumnDateName].ToString(); }
                catch { }
                if (d != "")
                {
                    try
                    {
                        DateTime t = Convert.ToDateTime(d);
                        dates = t.ToShortDateString();
                    }
                    catch
                    {
                        dates = "";
                    }
                }
            }
            if (mColumnEndDateName != "")
            {
                string d = "";
                try { d = row[mColumnEndDateName].ToString(); }
                catch { }
                if (d != "")
                {
                    try
                    {
                        DateTime t = Convert.ToDateTime(d);
                        dates = dates + "-" + t.ToShortDateString();
                    }
                    catch
                    {
                        // An end date that fails to convert clears the whole string, including any
                        // start date already set.
                        dates = "";
                    }
                }
            }
            string title = "";
            // Line breaks are removed before encoding. The description is cut before it is
            // HTML-encoded, so the limit counts raw characters rather than entity text. A missing
            // column leaves the value empty.
            try { title = SPHttpUtility.HtmlEncode(row[mColumnTitleName].ToString().Replace("\r\n", "")); }
            catch { }
            string description = "";
            try { description = SPHttpUtility.HtmlEncode(CutDescription(row[mColumnDescriptionName].ToString().Replace("\r\n", ""))); }
            catch { }
            //JavaScript
            string sItemHtml = String.Format(TickerString, title, dates, description, SPHttpUtility.HtmlEncode(aUrl));
            // Encodes the fragment so it can sit inside the single-quoted literal that Render
            // writes into pauseContent.
            return SPHttpUtility.EcmaScriptStringLiteralEncode(sItemHtml);
        }
    }
}
