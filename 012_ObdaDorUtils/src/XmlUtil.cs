using System.Text.RegularExpressions;

namespace ObdaDor.Utils
{
    public static class XmlUtil
    {
        private static readonly Regex invalidXmlChars = new Regex("[\x00-\x08\x0B\x0C\x0E-\x1F]", RegexOptions.Compiled);

        /// <summary>
        /// Removes the control characters that XML 1.0 does not allow, so the text can go into an
        /// attribute.
        /// </summary>
        public static string ReplaceHexadecimalSymbols(string text)
        {
            return text == null ? null : invalidXmlChars.Replace(text, string.Empty);
        }
    }
}
