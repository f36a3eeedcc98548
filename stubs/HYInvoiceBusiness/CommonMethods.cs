// Stand-in for the maker's HYInvoiceBusiness library (not served by any registry): the reversible
// encoding that remembered user names and passwords are stored in.
using System.Text;

namespace HYInvoiceBusiness.Common
{
    public static class CommonMethods
    {
        /// <summary>Encodes text as Base64 of its UTF-8 bytes with every bit inverted.</summary>
        public static string GetNot(string text) =>
            Convert.ToBase64String(Encoding.UTF8.GetBytes(text).Select(b => (byte)~b).ToArray());

        /// <summary>Reverses GetNot: GetFromNot(GetNot(x)) == x.</summary>
        public static string GetFromNot(string encoded) =>
            Encoding.UTF8.GetString(Convert.FromBase64String(encoded).Select(b => (byte)~b).ToArray());
    }
}
