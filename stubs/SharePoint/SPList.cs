// Stand-in for SharePoint 2007's lists, items, fields, content types and list templates,
// read from the site file (README.md).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SharePoint
{
    /// <summary>A collection in site-file order. An unknown key throws ArgumentException.</summary>
    public class SPBaseCollection<T> : IEnumerable<T>
    {
        /// <summary>
        /// Unlike SharePoint, where built-in fields such as ID and Title keep fixed, well-known
        /// IDs, this stub gives them a new random Id each time the site file is read.
        /// </summary>
        readonly List<T> items;

        internal SPBaseCollection(IEnumerable<T> items)
        {
            this.items = items.ToList();
        }

        internal T Find(Func<T, bool> match, object key)
        {
            foreach (T item in items)
                if (match(item))
                    return item;
            throw new ArgumentException("Value does not fall within the expected range: " + key);
        }

        public IEnumerator<T> GetEnumerator() { return items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class SPListCollection : SPBaseCollection<SPList>
    {
        internal SPListCollection(IEnumerable<SPList> lists) : base(lists) { }
        public SPList this[string title] { get { return Find(l => l.Title == title, title); } }
        public SPList this[Guid id] { get { return Find(l => l.ID == id, id); } }
    }

    public class SPFieldCollection : SPBaseCollection<SPField>
    {
        internal SPFieldCollection(IEnumerable<SPField> fields) : base(fields) { }

        /// <summary>The field with this display name.</summary>
        public SPField this[string displayName] { get { return Find(f => f.Title == displayName, displayName); } }

        /// <summary>The field with this display or internal name.</summary>
        public SPField GetField(string name)
        {
            return Find(f => f.Title == name || f.InternalName == name, name);
        }

        /// <summary>Whether a field has this display or internal name.</summary>
        public bool ContainsField(string name)
        {
            return this.Any(f => f.Title == name || f.InternalName == name);
        }
    }

    public class SPContentTypeCollection : SPBaseCollection<SPContentType>
    {
        internal SPContentTypeCollection(IEnumerable<SPContentType> types) : base(types) { }
    }

    public class SPListTemplateCollection : SPBaseCollection<SPListTemplate>
    {
        internal SPListTemplateCollection(IEnumerable<SPListTemplate> templates) : base(templates) { }
        public SPListTemplate this[string name] { get { return Find(t => t.Name == name, name); } }
    }

    public enum SPListTemplateType
    {
        GenericList = 100,
        DocumentLibrary = 101,
        Survey = 102,
        Links = 103,
        Announcements = 104,
        Contacts = 105,
        Events = 106,
        Tasks = 107
    }

    public class SPField
    {
        internal SPField(string title, string internalName, Guid id)
        {
            Title = title;
            InternalName = internalName;
            Id = id;
        }

        internal SPField(XElement field)
            : this((string)field.Attribute("title"), (string)field.Attribute("name"),
                   (Guid?)field.Attribute("id") ?? Guid.NewGuid())
        {
        }

        internal string Title { get; private set; }
        public string InternalName { get; private set; }
        public Guid Id { get; private set; }
    }

    public class SPContentType
    {
        internal SPContentType(XElement type)
        {
            Name = (string)type.Attribute("name");
            // Id is a plain string here, unlike SharePoint, where SPContentType.Id is an
            // SPContentTypeId.
            Id = (string)type.Attribute("id");
            Hidden = (bool?)type.Attribute("hidden") ?? false;
        }

        public string Name { get; private set; }
        public string Id { get; private set; }
        public bool Hidden { get; private set; }
    }

    public class SPListTemplate
    {
        internal SPListTemplate(XElement template)
        {
            Name = (string)template.Attribute("name");
            Type = (SPListTemplateType)(int)template.Attribute("type");
            Hidden = (bool?)template.Attribute("hidden") ?? false;
        }

        public string Name { get; private set; }
        public SPListTemplateType Type { get; private set; }
        public bool Hidden { get; private set; }
    }

    public class SPList
    {
        /// <summary>The fields that every list has, beside the ones its site-file entry names.</summary>
        static readonly string[] BuiltInFields = { "ID", "Title", "ContentTypeId", "GUID", "EncodedAbsUrl" };

        internal SPList(SPWeb web, XElement list)
        {
            ParentWeb = web;
            ID = new Guid((string)list.Attribute("id"));
            Title = (string)list.Attribute("title");
            Hidden = (bool?)list.Attribute("hidden") ?? false;
            BaseTemplate = (SPListTemplateType)(int)list.Attribute("template");
            Url = (string)list.Attribute("url");
            Fields = new SPFieldCollection(BuiltInFields.Select(f => new SPField(f, f, Guid.NewGuid()))
                .Concat(list.Elements("field").Select(f => new SPField(f))));
            Items = list.Elements("item").Select(i => new SPListItem(this, i)).ToList();
        }

        internal SPWeb ParentWeb { get; private set; }
        internal string Url { get; private set; }
        internal List<SPListItem> Items { get; private set; }
        public Guid ID { get; private set; }
        public string Title { get; private set; }
        public bool Hidden { get; private set; }
        public SPListTemplateType BaseTemplate { get; private set; }
        public SPFieldCollection Fields { get; private set; }
        /// <summary>
        /// This stub always appends /AllItems.aspx to the list's URL, unlike SharePoint, which
        /// gives the list's actual default view, such as Forms/AllItems.aspx for a document
        /// library.
        /// </summary>
        public string DefaultViewUrl { get { return Url + "/AllItems.aspx"; } }

        public SPListItem GetItemById(int id)
        {
            SPListItem item = Items.FirstOrDefault(i => i.ID == id);
            if (item == null)
                throw new ArgumentException("Item does not exist: " + id);
            return item;
        }
    }

    public class SPListItem
    {
        /// <summary>The item's values by internal field name.</summary>
        readonly Dictionary<string, object> values;

        internal SPListItem(SPList list, XElement item)
        {
            ParentList = list;
            // Every value is kept as the attribute's text, so the indexer gives strings (ID as
            // "3"), unlike SharePoint, which gives typed values such as an Int32 for ID.
            values = item.Attributes().ToDictionary(a => a.Name.LocalName, a => (object)a.Value);
            ID = (int)item.Attribute("ID");
            if (!values.ContainsKey("ContentTypeId"))
                values["ContentTypeId"] = "0x01";
            if (!values.ContainsKey("GUID"))
                values["GUID"] = Guid.NewGuid().ToString();
            values["EncodedAbsUrl"] = Uri.EscapeUriString(list.ParentWeb.Site.Url + list.Url + "/" + ID + "_.000");
        }

        internal int ID { get; private set; }
        public SPList ParentList { get; private set; }
        public SPWeb Web { get { return ParentList.ParentWeb; } }
        public SPFieldCollection Fields { get { return ParentList.Fields; } }
        public string Title { get { return (string)this["Title"]; } }

        /// <summary>The value of the field with this display or internal name; null where it has none.</summary>
        public object this[string name]
        {
            get
            {
                object value;
                values.TryGetValue(Fields.GetField(name).InternalName, out value);
                return value;
            }
        }
    }
}
