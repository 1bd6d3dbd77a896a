// Stand-in for the Windows Phone 7 host: Silverlight's System.Net.HttpUtility.
namespace System.Net
{
    public static class HttpUtility
    {
        public static string HtmlEncode(string html)
        {
            return WebUtility.HtmlEncode(html);
        }
    }
}
