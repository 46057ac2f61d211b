/*
 * Holds MIME type strings for XML, form-encoded and JSON content as public static fields.
 */
namespace IS.Platform.Smev.Common
{
    public static class WebRequestContentType
    {
        public static string Xml = "text/xml";
        public static string UrlEncoded = "application/x-www-form-urlencoded";
        public static string Json = "application/json";
    }
}
