// Stand-in for SharePoint 2007's object model (Microsoft.SharePoint.dll), which no registry
// serves. Its content database is a site file, an XML file described in README.md.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SharePoint
{
    /// <summary>The site and web of the current request; the host page sets it.</summary>
    public class SPContext
    {
        public SPContext(SPWeb web)
        {
            Web = web;
            Site = web.Site;
        }

        public static SPContext Current { get; set; }
        public SPSite Site { get; private set; }
        public SPWeb Web { get; private set; }
    }

    /// <summary>A site collection, read from a site file.</summary>
    public class SPSite : IDisposable
    {
        readonly string siteFile;

        public SPSite(string siteFile)
        {
            this.siteFile = siteFile;
            XElement site = XDocument.Load(siteFile).Root;
            ID = (Guid?)site.Attribute("id") ?? Guid.Empty;
            Url = ((string)site.Attribute("url")).TrimEnd('/');
            RootWeb = new SPWeb(this, null, site.Element("web"));
        }

        /// <summary>Opens the site collection with this ID anew: here, the current request's.</summary>
        public SPSite(Guid id)
            : this(SPContext.Current.Site.siteFile)
        {
            if (ID != id)
                throw new ArgumentException("No site collection with id " + id);
        }

        public Guid ID { get; private set; }
        internal string Url { get; private set; }
        public SPWeb RootWeb { get; private set; }

        public void Dispose()
        {
        }

        public SPWeb OpenWeb(Guid id)
        {
            SPWeb web = FindWeb(RootWeb, id);
            if (web == null)
                throw new ArgumentException("No web with id " + id);
            return web;
        }

        static SPWeb FindWeb(SPWeb web, Guid id)
        {
            if (web.ID == id)
                return web;
            return web.Webs.Select(w => FindWeb(w, id)).FirstOrDefault(w => w != null);
        }
    }

    public class SPWeb
    {
        internal SPWeb(SPSite site, SPWeb parent, XElement web)
        {
            Site = site;
            ParentWeb = parent;
            ID = new Guid((string)web.Attribute("id"));
            ServerRelativeUrl = (string)web.Attribute("url");
            Fields = new SPFieldCollection(web.Elements("field").Select(f => new SPField(f)));
            ContentTypes = new SPContentTypeCollection(web.Elements("contentType").Select(c => new SPContentType(c)));
            ListTemplates = new SPListTemplateCollection(web.Elements("listTemplate").Select(t => new SPListTemplate(t)));
            Lists = new SPListCollection(web.Elements("list").Select(l => new SPList(this, l)).ToList());
            Webs = web.Elements("web").Select(w => new SPWeb(site, this, w)).ToList();
        }

        internal SPSite Site { get; private set; }
        internal List<SPWeb> Webs { get; private set; }
        public Guid ID { get; private set; }
        public string ServerRelativeUrl { get; private set; }
        public SPWeb ParentWeb { get; private set; }
        public SPListCollection Lists { get; private set; }
        public SPListTemplateCollection ListTemplates { get; private set; }
        public SPContentTypeCollection ContentTypes { get; private set; }
        /// <summary>The site columns of this web.</summary>
        public SPFieldCollection Fields { get; private set; }
    }

    public static class SPSecurity
    {
        public delegate void CodeToRunElevated();

        /// <summary>There are no permissions here, so the code runs as it is.</summary>
        public static void RunWithElevatedPrivileges(CodeToRunElevated code)
        {
            code();
        }
    }
}
