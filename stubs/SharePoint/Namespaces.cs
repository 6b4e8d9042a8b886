// Stand-in for SharePoint 2007: SolraRio imports these namespaces but calls nothing in them, so
// each holds one placeholder type, only so that the namespace exists.
namespace Microsoft.SharePoint.Administration
{
    internal class Placeholder { }
}

namespace Microsoft.SharePoint.WebControls
{
    internal class Placeholder { }
}

namespace Microsoft.SharePoint.Publishing.Fields
{
    internal class Placeholder { }
}
