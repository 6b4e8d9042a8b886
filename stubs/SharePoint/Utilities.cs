// Stand-in for SharePoint 2007's Microsoft.SharePoint.Utilities: the encoders are handed on to
// System.Web's HttpUtility.
using System;
using System.Globalization;
using System.Web;

namespace Microsoft.SharePoint.Utilities
{
    public static class SPUtility
    {
        public static string CreateISO8601DateTimeFromSystemDateTime(DateTime dateTime)
        {
            return dateTime.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture) + "Z";
        }
    }

    public static class SPHttpUtility
    {
        public static string HtmlEncode(string text)
        {
            return HttpUtility.HtmlEncode(text);
        }

        public static string EcmaScriptStringLiteralEncode(string text)
        {
            return HttpUtility.JavaScriptStringEncode(text);
        }
    }
}
