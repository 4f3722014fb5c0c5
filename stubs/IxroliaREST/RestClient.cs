// Stands in for the maker's REST client library (namespace Ixrolia.REST.Http), of which only
// RestClient.DecodeItem is called: the decoding of one key or value of a query string.
namespace Ixrolia.REST.Http
{
    public static class RestClient
    {
        /// <summary>
        /// Decodes a form-encoded item: %XX escapes and '+' as space.
        /// </summary>
        public static string DecodeItem(string s)
        {
            return System.Net.WebUtility.UrlDecode(s);
        }
    }
}
