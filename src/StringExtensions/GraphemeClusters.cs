using System.Collections.Generic;
using System.Globalization;

namespace StringExtensions
{
    public static class GraphemeClusters
    {
        /// <summary>
        /// Reverses the user-perceived characters of a string, keeping each one (a letter with its
        /// combining marks, a surrogate pair) whole.
        /// </summary>
        public static string ReverseGraphemeClusters(this string s)
        {
            var clusters = new List<string>();
            TextElementEnumerator elements = StringInfo.GetTextElementEnumerator(s);
            while (elements.MoveNext())
            {
                clusters.Add(elements.GetTextElement());
            }
            clusters.Reverse();
            return string.Concat(clusters);
        }
    }
}
