using System.Collections.Generic;

namespace RALRIZA.Common
{
    public static class AppHostSupport
    {
        /// <summary>
        /// Parses "key1=value1|key2=value2": split at the separator, then each part at its first '='.
        /// </summary>
        public static Dictionary<string, string> ParsePairs(string text, char separator)
        {
            var result = new Dictionary<string, string>();
            foreach (string part in text.Split(separator))
            {
                int pos = part.IndexOf('=');
                if (pos > 0)
                {
                    result[part.Substring(0, pos).Trim()] = part.Substring(pos + 1).Trim();
                }
            }

            return result;
        }
    }
}
