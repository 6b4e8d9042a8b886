/*
 * Builds the settings panel that edits a SolraRio web part in the SharePoint tool pane. The
 * constructor creates every input control once. Init fills the three dropdowns from the site.
 * CreateChildControls lays the controls out in two tables and loads them from the web part's saved
 * properties. PreRender hides or disables parts according to the two mode checkboxes, and
 * ApplyChanges writes each control's value back to the web part. The control fields are shared by
 * all these steps, so the dropdowns must hold their items before CreateChildControls looks up
 * saved values in them.
 */
namespace Lorlevo.SPS2007.WebParts
{
    using System;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.WebControls.WebParts;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Publishing;
    using Microsoft.SharePoint.WebPartPages;

    /// <summary>
    /// The <see cref="ListTickerToolPart"/> class is a custom-built <see cref="ToolPart"/> that
    /// can configure how a SolraRio displays content.
    /// </summary>
    public class ListTickerToolPart : ToolPart
    {
        /// <summary>
        /// simpleTable holds the mode switch, list name and field names and is always shown;
        /// advancedTable holds the remaining settings and is hidden by PreRender while simple mode
        /// is checked.
        /// </summary>
        protected Table simpleTable;
        protected Table advancedTable;
        /// <summary>
        /// Each control maps to one SolraRio property in both CreateChildControls and ApplyChanges,
        /// though the names differ in places: cbSiteCollection feeds IsMainNewsShow and
        /// tbGroupByField feeds GroupBy.
        /// </summary>
        protected CheckBox cbSimpleMode;
        protected CheckBox cbSiteCollection;
        protected CheckBox cbFilterByAudience;
        protected DropDownList cbListNames;
        protected DropDownList cbContentTypes;
        protected DropDownList cbListTypes;
        protected TextBox tbGroupByField;
        protected TextBox tbTitleField;
        protected TextBox tbDisplayStart;
        protected TextBox tbDisplayEnd;
        protected TextBox tbDateField;
        protected TextBox tbEndDateField;
        protected TextBox tbDescrField;
        protected TextBox tbDescrCount;
        protected TextBox tbShowInTicker;

        /// <summary>
        /// Constructs a new instance of the <see cref="ListTickerToolPart"/> class.
        /// </summary>
        public ListTickerToolPart()
        {
            Title = "Ticker Settings";
            ChromeState = PartChromeState.Normal;

            simpleTable = new Table();
            simpleTable.Width = Unit.Percentage(100);
            advancedTable = new Table();
            advancedTable.Width = Unit.Percentage(100);

            // AutoPostBack makes a click on this box, or on cbSiteCollection, post the page back
            // at once, so the panel is redrawn for the new mode before the user applies it. Both
            // boxes share one handler, which has no body; the new state is read in PreRender.
            cbSimpleMode = new CheckBox();
            cbSimpleMode.AutoPostBack = true;
            cbSimpleMode.CheckedChanged += new EventHandler(cbSimpleMode_CheckedChanged);
            cbSimpleMode.ToolTip = "Ticker Mode";

            cbSiteCollection = new CheckBox();
            cbSiteCollection.AutoPostBack = true;
            cbSiteCollection.CheckedChanged += new EventHandler(cbSimpleMode_CheckedChanged);
            cbSiteCollection.ToolTip = "Show items from entire site collection";

            cbFilterByAudience = new CheckBox();
            cbFilterByAudience.ToolTip = "Filter By Audience";

            tbGroupByField = new TextBox();
            tbGroupByField.ToolTip = "Sort content by this field";

            cbContentTypes = new DropDownList();
            cbContentTypes.ToolTip = "Select content type";

            cbListTypes = new DropDownList();
            cbListTypes.ToolTip = "Select list type";

            cbListNames = new DropDownList();
            cbListNames.ToolTip = "Select list name";

            // Custom text boxes
            tbTitleField = new TextBox();
            tbTitleField.ToolTip = "Title Field";

            tbDateField = new TextBox();
            tbDateField.ToolTip = "Event Start Field (Type: Date and Time)";

            tbEndDateField = new TextBox();
            tbEndDateField.ToolTip = "Event End Field (Type: Date and Time)";

            tbDescrField = new TextBox();
            tbDescrField.ToolTip = "Description Field";

            tbDescrCount = new TextBox();
            tbDescrCount.ToolTip = "Display first X characters of Description";

            tbDisplayStart = new TextBox();
            tbDisplayStart.ToolTip = "Display Start Field (Type: Date and Time)";
            tbDisplayEnd = new TextBox();
            tbDisplayEnd.ToolTip = "Display End Field (Type: Date and Time)";

            tbShowInTicker = new TextBox();
            tbShowInTicker.ToolTip = "The field defines which records display in the ticker (Type: Yes/No). Stay it empty to show all records";

            // Init is hooked here so the dropdowns are filled early in the control's lifecycle,
            // ahead of the point where CreateChildControls selects saved values in them.
            Init += new EventHandler(ListTickerToolPart_Init);

            PreRender += new EventHandler(ListTickerToolPart_PreRender);
        }

        private void cbSimpleMode_CheckedChanged(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Runs after postback data is applied, so it sees the current check states. There are
        /// three cases: simple mode hides advancedTable and keeps the list name editable; advanced
        /// mode with the site collection box checked blanks the list name and disables it; advanced
        /// mode alone keeps it editable.
        /// </summary>
        private void ListTickerToolPart_PreRender(object sender, EventArgs e)
        {
            advancedTable.Visible = !cbSimpleMode.Checked;

            // In simple mode the site collection box sits in the hidden advancedTable, so its
            // state is ignored here even when it is checked.
            if (cbSimpleMode.Checked)
            {
                cbListNames.Enabled = true;
            }
            else
            {
                if (cbSiteCollection.Checked)
                {
                    // An empty value can be selected because Init always adds a blank first item;
                    // ApplyChanges then stores an empty ListName.
                    cbListNames.SelectedValue = "";
                    cbListNames.Enabled = false;
                }
                else
                    cbListNames.Enabled = true;
            }
        }
        /// <summary>
        /// Lists and list templates come from the current web, while content types come from the
        /// root web of the site collection. Each set is collected in one SortedList keyed by name,
        /// so the items reach the dropdown in the default comparer's sorted order. The list is
        /// cleared and reused between sets.
        /// </summary>
        private void ListTickerToolPart_Init(object sender, EventArgs e)
        {
            SPWeb web = SPContext.Current.Web;
            System.Collections.SortedList sl = new System.Collections.SortedList();

            foreach (SPList list in web.Lists)
            {
                // Hidden lists are skipped, so a saved list name whose list later becomes hidden
                // is not found in CreateChildControls.
                if (list.Hidden)
                    continue;
                // The title serves as both key and value; SortedList.Add throws ArgumentException
                // if two lists give the same title.
                sl.Add(list.Title, list.Title);
            }

            // The blank first item stands for no list. It is also the value PreRender selects in
            // site collection mode.
            cbListNames.Items.Add("");
            for (int i = 0; i < sl.Count; i++)
            {
                string val = sl.GetKey(i).ToString();
                cbListNames.Items.Add(new ListItem(val, val));
            }

            sl.Clear();
            // Only the root web's own content types are read, so a type defined only on a subsite
            // is not offered.
            SPWeb rootWeb = SPContext.Current.Site.RootWeb;
            foreach (SPContentType type in rootWeb.ContentTypes)
            {
                if (!type.Hidden)
                {
                    string val = type.Name;
                    // Long names are cut to 27 characters plus "...". For example, a 35-character
                    // name becomes 30 characters.
                    if (val.Length > 29)
                        val = val.Substring(0, 27) + "...";
                    // The key is the full name, so the dropdown is sorted alphabetically and two
                    // names that share the same first 27 characters stay two items. The item's
                    // value is the content type id, which is what the web part stores in
                    // ContentTypeId.
                    sl.Add(type.Name, new ListItem(val, type.Id.ToString()));
                }
            }

            // This first item has an empty value, so choosing it saves an empty ContentTypeId.
            // GetByIndex returns the ListItems stored by the loop above, already in sorted order.
            cbContentTypes.Items.Add(new ListItem("All Content Types", ""));
            for (int i = 0; i < sl.Count; i++)
            {
                cbContentTypes.Items.Add((ListItem)sl.GetByIndex(i));
            }

            sl.Clear();
            // Unlike the other two dropdowns, this one gets no blank item. When ListTypeName
            // matches no template, the first sorted template is selected by default and
            // ApplyChanges saves its name.
            foreach (SPListTemplate template in web.ListTemplates)
                if (!template.Hidden)
                {
                    string val = template.Name;
                    // Names of 28 or 29 characters are kept whole. Cutting starts at 30: a
                    // 30-character name becomes 27 characters plus three dots, still 30 long.
                    if (val.Length > 29)
                        val = val.Substring(0, 27) + "...";
                    // The stored value is the full template name, not the shortened display text.
                    // This keeps ListTypeName matching the template even when the label was cut.
                    // The key is the full name too: templates of the same name are one item, as
                    // ListTypeName can only name one of them.
                    sl[template.Name] = new ListItem(val, template.Name);
                }

            for (int i = 0; i < sl.Count; i++)
            {
                cbListTypes.Items.Add((ListItem)sl.GetByIndex(i));
            }
        }

        /// <summary>
        /// The CreateChildControls method is from the Microsoft.SharePoint.WebPartPages.ToolPart
        /// class. It is used to create custom controls for the ToolPart.
        /// </summary>
        protected override void CreateChildControls()
        {
            // Copies the web part's saved values into the controls while building the layout. The
            // dropdown selections depend on Init having filled the items already; otherwise
            // FindByValue finds nothing and the default selection stays.
            base.CreateChildControls();

            // The selected web part is assumed to be a SolraRio. If it is not, wp is null and the
            // first property access throws.
            SolraRio wp = ParentToolPane.SelectedWebPart as SolraRio;

            //Table 1
            this.Controls.Add(simpleTable);

            TableRow tr = new TableRow();
            simpleTable.Rows.Add(tr);

            TableCell tc = new TableCell();
            tr.Cells.Add(tc);

            // Every row in both tables is one cell spanning two columns. Rows that need a checkbox
            // beside its text nest a small table inside that cell.
            tc.ColumnSpan = 2;

#region SimpleMode
            // The nested table has no spacing or padding, so the checkbox and its Simple Mode text
            // sit side by side inside the one wide cell.
            Table simpleModeTable = new Table();
            simpleModeTable.CellSpacing = 0;
            simpleModeTable.CellPadding = 0;
            tc.Controls.Add(simpleModeTable);

            tr = new TableRow();
            simpleModeTable.Rows.Add(tr);
            tc = new TableCell();
            tc.Controls.Add(cbSimpleMode);
            tr.Cells.Add(tc);
            tc = new TableCell();
            tr.Cells.Add(tc);
            tc.Text = "Simple Mode";
            // The saved mode loaded here is read again in PreRender to decide whether
            // advancedTable is shown.
            cbSimpleMode.Checked = wp.SimpleMode;
#endregion
            tr = new TableRow();
            simpleTable.Rows.Add(tr);
            tc = new TableCell();
            tc.ColumnSpan = 2;
            tr.Cells.Add(tc);
            Label lbl = new Label();
            lbl.Text = "List Name";
            tc.Controls.Add(lbl);

            tr = new TableRow();
            simpleTable.Rows.Add(tr);
            tc = new TableCell();
            tc.ColumnSpan = 2;
            tr.Cells.Add(tc);
            // SelectedValue must name an existing item, so a saved list that is now hidden or
            // removed is not selected.
            if (cbListNames.Items.FindByValue(wp.ListName) != null)
                cbListNames.SelectedValue = wp.ListName;
            // The dropdown is added to the cell after its selection is set, so the saved list
            // shows as chosen on first render.
            tc.Controls.Add(cbListNames);

            //Section
            tr = new TableRow();
            simpleTable.Rows.Add(tr);
            tc = new TableCell();
            tc.ColumnSpan = 2;
            tr.Cells.Add(tc);
            tc.CssClass = "UserSectionTitle";
            tc.Text = "Fields";

            //Title
            tr = new TableRow();
            simpleTable.Rows.Add(tr);
            tc = new TableCell();
            tc.ColumnSpan = 2;
            tr.Cells.Add(tc);
            tc.CssClass = "UserSectionHead";
            tc.Text = "Title Field";

            tr = new TableRow();
            simpleTable.Rows.Add(tr);
            tc = new TableCell();
            tc.ColumnSpan = 2;
            tr.Cells.Add(tc);
            tc.CssClass = "UserSectionBody";
            // Field boxes here and below hold field names as plain text, loaded unchanged from the
            // web part's properties.
            tbTitleField.Text = wp.TitleField;
            tc.Controls.Add(tbTitleField);

            //Date
            tr = new TableRow();
            simpleTable.Rows.Add(tr);
            tc = new TableCell();
            tc.ColumnSpan = 2;
            tr.Cells.Add(tc);
            tc.CssClass = "UserSectionHead";
            tc.Text = "Start Date Field";
            
            tr = new TableRow();
            simpleTable.Rows.Add(tr);
            tc = new TableCell();
            tc.ColumnSpan = 2;
            tr.Cells.Add(tc);
            tc.CssClass = "UserSectionBody";
            tbDateField.Text = wp.DateField;
            tc.Controls.Add(tbDateField);

            tr = new TableRow();
            simpleTable.Rows.Add(tr);
            tc = new TableCell();
            tc.ColumnSpan = 2;
            tr.Cells.Add(tc);
            tc.CssClass = "UserSectionHead";
            tc.Text = "End Date Field";
            
            tr = new TableRow();
            simpleTable.Rows.Add(tr);
            tc = new TableCell();
            tc.ColumnSpan = 2;
            tr.Cells.Add(tc);
            tc.CssClass = "UserSectionBody";
            tbEndDateField.Text = wp.EndDateField;
            tc.Controls.Add(tbEndDateField);

            //Description
            tr = new TableRow();
            simpleTable.Rows.Add(tr);
            tc = new TableCell();
            tc.ColumnSpan = 2;
            tr.Cells.Add(tc);
            tc.CssClass = "UserSectionHead";
            tc.Text = "Description Field";
            
            tr = new TableRow();
            simpleTable.Rows.Add(tr);
            tc = new TableCell();
            tc.ColumnSpan = 2;
            tr.Cells.Add(tc);
            tc.CssClass = "UserSectionBody";
            tbDescrField.Text = wp.DescriptionField;
            tc.Controls.Add(tbDescrField);

            //Description count
            tr = new TableRow();
            simpleTable.Rows.Add(tr);
            tc = new TableCell();
            tc.ColumnSpan = 2;
            tr.Cells.Add(tc);
            tc.CssClass = "UserSectionHead";
            tc.Text = "Description Characters Count";

            tr = new TableRow();
            simpleTable.Rows.Add(tr);
            tc = new TableCell();
            tc.ColumnSpan = 2;
            tr.Cells.Add(tc);
            tc.CssClass = "UserSectionBody";
            // DescrCount is an integer, so the box shows it as text; ApplyChanges parses it back
            // and keeps the old number if parsing fails.
            tbDescrCount.Text = wp.DescrCount.ToString();
            tc.Controls.Add(tbDescrCount);

            //Table 2
            Controls.Add(advancedTable);

            //Advanced Settings
            tr = new TableRow();
            advancedTable.Rows.Add(tr);
            tc = new TableCell();
            tc.ColumnSpan = 2;
            tr.Cells.Add(tc);
            tc.CssClass = "ms-TPHeader";
            tc.Text = "Advanced Settings";

            tr = new TableRow();
            advancedTable.Rows.Add(tr);
            tc = new TableCell();
            tr.Cells.Add(tc);
            tc.CssClass = "UserSectionHead";
            tc.ColumnSpan = 2;

            // Uses the same nested-table layout as the simple mode switch; the first cell is 8
            // pixels wide to hold just the checkbox.
            Table siteCollectionTable = new Table();
            siteCollectionTable.CellSpacing = 0;
            siteCollectionTable.CellPadding = 0;
            tc.Controls.Add(siteCollectionTable);

            tr = new TableRow();
            siteCollectionTable.Rows.Add(tr);
            tc = new TableCell();
            tr.Cells.Add(tc);
            tc.Width = Unit.Pixel(8);
            // This checkbox loads from IsMainNewsShow and is saved back to the same property.
            cbSiteCollection.Checked = wp.IsMainNewsShow;
            tc.Controls.Add(cbSiteCollection);
            tc = new TableCell();
            tr.Cells.Add(tc);
            tc.CssClass = "UserSectionHead";
            tc.Text = "Entire site collection";

            //List type
            tr = new TableRow();
            advancedTable.Rows.Add(tr);
            tc = new TableCell();
            tc.ColumnSpan = 2;
            tr.Cells.Add(tc);
            tc.CssClass = "UserSectionHead";
            tc.Text = "List Type";

            tr = new TableRow();
            advancedTable.Rows.Add(tr);
            tc = new TableCell();
            tc.ColumnSpan = 2;
            tr.Cells.Add(tc);
            tc.CssClass = "UserSectionBody";
            // The saved template name is selected only when it matches one of the values added in
            // Init.
            if (cbListTypes.Items.FindByValue(wp.ListTypeName) != null)
                cbListTypes.SelectedValue = wp.ListTypeName;
            // If no saved value matched, the first sorted template is shown as selected because
            // this dropdown has no blank item.
            tc.Controls.Add(cbListTypes);

            //Content type
            tr = new TableRow();
            advancedTable.Rows.Add(tr);
            tc = new TableCell();
            tc.ColumnSpan = 2;
            tr.Cells.Add(tc);
            tc.CssClass = "UserSectionHead";
            tc.Text = "Content Type";

            tr = new TableRow();
            advancedTable.Rows.Add(tr);
            tc = new TableCell();
            tc.ColumnSpan = 2;
            tr.Cells.Add(tc);
            tc.CssClass = "UserSectionBody";
            // An empty ContentTypeId selects the "All Content Types" item; a content type that is
            // now hidden or removed is not selected.
            if (cbContentTypes.Items.FindByValue(wp.ContentTypeId) != null)
                cbContentTypes.SelectedValue = wp.ContentTypeId;
            tc.Controls.Add(cbContentTypes);

            //Sort By
            tr = new TableRow();
            advancedTable.Rows.Add(tr);
            tc = new TableCell();
            tc.ColumnSpan = 2;
            tr.Cells.Add(tc);
            tc.CssClass = "UserSectionHead";
            tc.Text = "Sort By Field";

            tr = new TableRow();
            advancedTable.Rows.Add(tr);
            tc = new TableCell();
            tc.ColumnSpan = 2;
            tr.Cells.Add(tc);
            tc.CssClass = "UserSectionBody";
            // Although the row is labelled Sort By Field, the box loads from and saves to the
            // GroupBy property.
            tbGroupByField.Text = wp.GroupBy;
            tc.Controls.Add(tbGroupByField);

            //Filter By Audience
            tr = new TableRow();
            advancedTable.Rows.Add(tr);
            tc = new TableCell();
            tr.Cells.Add(tc);
            tc.CssClass = "UserSectionHead";
            tc.ColumnSpan = 2;

            Table filterByAudienceTable = new Table();
            filterByAudienceTable.CellSpacing = 0;
            filterByAudienceTable.CellPadding = 0;
            tc.Controls.Add(filterByAudienceTable);

            tr = new TableRow();
            filterByAudienceTable.Rows.Add(tr);
            tc = new TableCell();
            tc.Width = Unit.Pixel(8);
            tr.Cells.Add(tc);
            tc.CssClass = "UserSectionHead";
            tc.Controls.Add(cbFilterByAudience);
            // This checkbox has no AutoPostBack, so a change to it only takes effect when the tool
            // pane is applied.
            cbFilterByAudience.Checked = wp.FilterByAudience;

            tc = new TableCell();
            tr.Cells.Add(tc);
            tc.CssClass = "UserSectionHead";
            tc.Text = "Filter By Audience";

#region Custom controls
            //Limits
            tr = new TableRow();
            advancedTable.Rows.Add(tr);
            tc = new TableCell();
            tc.ColumnSpan = 2;
            tr.Cells.Add(tc);
            tc.CssClass = "UserSectionTitle";
            tc.Text = "Limit Fields";

            //Start Date
            tr = new TableRow();
            advancedTable.Rows.Add(tr);
            tc = new TableCell();
            tc.ColumnSpan = 2;
            tr.Cells.Add(tc);
            tc.CssClass = "UserSectionHead";
            tc.Text = "Display Start Field";
            
            tr = new TableRow();
            advancedTable.Rows.Add(tr);
            tc = new TableCell();
            tc.ColumnSpan = 2;
            tr.Cells.Add(tc);
            tc.CssClass = "UserSectionBody";
            // The display start and end boxes take field names, not dates; the tooltips ask for
            // fields of type Date and Time.
            tbDisplayStart.Text = wp.StartShowDateField;
            tc.Controls.Add(tbDisplayStart);

            //End Date
            tr = new TableRow();
            advancedTable.Rows.Add(tr);
            tc = new TableCell();
            tc.ColumnSpan = 2;
            tr.Cells.Add(tc);
            tc.CssClass = "UserSectionHead";
            tc.Text = "Display End Field";

            tr = new TableRow();
            advancedTable.Rows.Add(tr);
            tc = new TableCell();
            tc.ColumnSpan = 2;
            tr.Cells.Add(tc);
            tc.CssClass = "UserSectionBody";
            tbDisplayEnd.Text = wp.EndShowDateField;
            tc.Controls.Add(tbDisplayEnd);

            //Show In Ticker
            tr = new TableRow();
            advancedTable.Rows.Add(tr);
            tc = new TableCell();
            tc.ColumnSpan = 2;
            tr.Cells.Add(tc);
            tc.CssClass = "UserSectionHead";
            tc.Text = "Display in the Ticker Field";

            tr = new TableRow();
            advancedTable.Rows.Add(tr);
            tc = new TableCell();
            tc.ColumnSpan = 2;
            tr.Cells.Add(tc);
            tc.CssClass = "UserSectionBody";
            // The value is stored as typed. The tooltip asks the user to leave it empty to show
            // all records.
            tbShowInTicker.Text = wp.ShowInTickerField;
            tc.Controls.Add(tbShowInTicker);
#endregion
        }

        /// <summary>
        /// The ApplyChanges method is used to update the state of the WebPart to match the state of
        /// the controls in the ToolPart.
        /// </summary>
        public override void ApplyChanges()
        {
            // Copies every control back to the web part in one pass. Text boxes are stored as
            // typed, without trimming and without checking that the named fields exist.
            base.ApplyChanges();

            // This is a direct cast, so a web part that is not a SolraRio throws
            // InvalidCastException here rather than giving null.
            SolraRio wp = (SolraRio)ParentToolPane.SelectedWebPart;

            wp.SimpleMode = cbSimpleMode.Checked;
            // In site collection mode PreRender has selected the blank item, so ListName is saved
            // as empty. Otherwise it holds the selected list title, or empty when the blank item
            // was chosen.
            wp.ListName = cbListNames.SelectedValue;
            wp.TitleField = tbTitleField.Text;
            wp.DescriptionField = tbDescrField.Text;
            wp.DateField = tbDateField.Text;
            wp.EndDateField = tbEndDateField.Text;
            wp.ContentTypeId = cbContentTypes.SelectedValue;
            // Because cbListTypes has no blank item, this is a template name whenever any visible
            // template exists.
            wp.ListTypeName = cbListTypes.SelectedValue;
            wp.StartShowDateField = tbDisplayStart.Text;
            wp.EndShowDateField = tbDisplayEnd.Text;
            wp.ShowInTickerField = tbShowInTicker.Text;
            wp.FilterByAudience = cbFilterByAudience.Checked;
            wp.GroupBy = tbGroupByField.Text;
            // Text that is empty, not a whole number, or out of Int32 range leaves DescrCount at
            // its previous value.
            try
            {
                wp.DescrCount = Convert.ToInt32(tbDescrCount.Text);
            }
            catch {}
            // This box lives in advancedTable, but its value is saved even while simple mode hides
            // that table.
            wp.IsMainNewsShow = cbSiteCollection.Checked;
        }
    }
}
