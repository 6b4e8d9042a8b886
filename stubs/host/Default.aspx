<%@ Page Language="C#" %>
<%@ Import Namespace="Microsoft.SharePoint" %>
<%@ Import Namespace="Microsoft.SharePoint.WebPartPages" %>
<%@ Register TagPrefix="lv" Namespace="Lorlevo.SPS2007.WebParts" Assembly="SolraRio" %>
<%-- Stand-in for a SharePoint page that hosts one SolraRio, and in edit mode (?ToolPaneView=2)
     its tool pane: see README.md. --%>
<script runat="server">
    protected void Page_PreInit(object sender, EventArgs e)
    {
        string siteFile = Server.MapPath(ConfigurationManager.AppSettings["siteFile"]);
        SPContext.Current = new SPContext(new SPSite(siteFile).RootWeb);
    }

    protected void Page_Init(object sender, EventArgs e)
    {
        if (Request.QueryString["ToolPaneView"] == "2")
        {
            ToolPane pane = new ToolPane();
            pane.ID = "toolpane";
            pane.SelectedWebPart = ticker;
            toolPaneZone.Controls.Add(pane);
        }
    }
</script>
<html>
<head><title>SolraRio</title></head>
<body>
<form runat="server">
<table><tr>
<td style="width:400px;vertical-align:top"><lv:SolraRio ID="ticker" runat="server" /></td>
<td style="vertical-align:top"><asp:PlaceHolder ID="toolPaneZone" runat="server" /></td>
</tr></table>
</form>
</body>
</html>
