// Stand-in for SharePoint 2007's web part framework (Microsoft.SharePoint.WebPartPages): the web
// part base, its storage of settings, the tool pane that edits them and its standard tool part.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace Microsoft.SharePoint.WebPartPages
{
    public enum Storage
    {
        None,
        Personal,
        Shared
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class WebPartStorageAttribute : Attribute
    {
        public WebPartStorageAttribute(Storage storage)
        {
            Storage = storage;
        }

        public Storage Storage { get; private set; }
    }

    /// <summary>
    /// A web part: a box of its own, holding its controls. Its settings (each [Personalizable]
    /// property, and Height) are kept by ID for the later requests of the running application.
    /// </summary>
    public class WebPart : Panel, INamingContainer
    {
        static readonly Dictionary<string, Dictionary<PropertyInfo, object>> storage =
            new Dictionary<string, Dictionary<PropertyInfo, object>>();
        string height = "";

        /// <summary>The part's height as text, such as "200px"; "" when it fits its zone.</summary>
        public new string Height
        {
            get { return height; }
            set
            {
                height = value;
                base.Height = Unit.Parse(value);
            }
        }

        public virtual ToolPart[] GetToolParts()
        {
            return new ToolPart[] { new WebPartToolPart() };
        }

        protected override void OnInit(EventArgs e)
        {
            lock (storage)
                if (ID != null && storage.ContainsKey(ID))
                    foreach (KeyValuePair<PropertyInfo, object> setting in storage[ID])
                        setting.Key.SetValue(this, setting.Value, null);
            base.OnInit(e);
        }

        internal void SaveSettings()
        {
            Dictionary<PropertyInfo, object> settings = new Dictionary<PropertyInfo, object>();
            foreach (PropertyInfo property in GetType().GetProperties())
                if (property.IsDefined(typeof(PersonalizableAttribute), true))
                    settings[property] = property.GetValue(this, null);
            settings[typeof(WebPart).GetProperty("Height", typeof(string))] = Height;
            lock (storage)
                storage[ID] = settings;
        }
    }

    public class DataFormWebPart : WebPart
    {
        public string ListName { get; set; }
        public bool ShowWithSampleData { get; set; }
    }

    /// <summary>A panel of settings for the web part that its tool pane edits.</summary>
    public class ToolPart : Panel, INamingContainer
    {
        public string Title { get; set; }
        public PartChromeState ChromeState { get; set; }
        public ToolPane ParentToolPane { get; set; }

        /// <summary>Copies the part's controls to the web part.</summary>
        public virtual void ApplyChanges()
        {
        }
    }

    /// <summary>
    /// The edit-mode pane: the tool parts of SelectedWebPart, each under its title, and an Apply
    /// button that applies them and keeps the web part's settings.
    /// </summary>
    public class ToolPane : Panel, INamingContainer
    {
        ToolPart[] parts;

        public WebPart SelectedWebPart { get; set; }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            parts = SelectedWebPart.GetToolParts();
            foreach (ToolPart part in parts)
            {
                part.ParentToolPane = this;
                Controls.Add(new LiteralControl("<h3>" + HttpUtility.HtmlEncode(part.Title) + "</h3>"));
                Controls.Add(part);
            }
            Button apply = new Button();
            apply.ID = "apply";
            apply.Text = "Apply";
            apply.Click += delegate
            {
                foreach (ToolPart part in parts)
                    part.ApplyChanges();
                SelectedWebPart.SaveSettings();
            };
            Controls.Add(apply);
        }
    }

    /// <summary>The standard tool part; of its settings the ticker reads only Height.</summary>
    public class WebPartToolPart : ToolPart
    {
        readonly TextBox height = new TextBox();

        public WebPartToolPart()
        {
            Title = "Appearance";
            height.ID = "height";
            height.ToolTip = "Height";
        }

        protected override void CreateChildControls()
        {
            Controls.Add(new LiteralControl("Height "));
            height.Text = ParentToolPane.SelectedWebPart.Height;
            Controls.Add(height);
        }

        public override void ApplyChanges()
        {
            ParentToolPane.SelectedWebPart.Height = height.Text.Trim();
        }
    }
}
