using System.Net;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace AcaPreparer
{
    /// <summary>
    /// Builds formatted text from a message marked up with shortcuts: &lt;B&gt; bold, &lt;U&gt;
    /// underlined, &lt;UB&gt; both, &lt;BT&gt; a button's caption (bold), each closed by its
    /// &lt;/..&gt;; entities such as &amp;quot; stand for their characters.
    /// </summary>
    public static class InlineParser
    {
        private static readonly Regex s_shortcut = new Regex("</?(B|U|UB|BT)>");

        public static TextBlock CreateTextBlockFromShortcuts(string text)
        {
            var textBlock = new TextBlock { TextWrapping = TextWrapping.Wrap };
            bool bold = false, underline = false;
            int position = 0;
            foreach (Match shortcut in s_shortcut.Matches(text))
            {
                addRun(textBlock, text.Substring(position, shortcut.Index - position), bold, underline);
                bool opens = shortcut.Value[1] != '/';
                string name = shortcut.Groups[1].Value;
                if (name.Contains("B"))
                    bold = opens;
                if (name.Contains("U"))
                    underline = opens;
                position = shortcut.Index + shortcut.Length;
            }
            addRun(textBlock, text.Substring(position), bold, underline);
            return textBlock;
        }

        private static void addRun(TextBlock textBlock, string text, bool bold, bool underline)
        {
            if (text.Length == 0)
                return;
            var run = new Run(WebUtility.HtmlDecode(text));
            if (bold)
                run.FontWeight = FontWeights.Bold;
            if (underline)
                run.TextDecorations = TextDecorations.Underline;
            textBlock.Inlines.Add(run);
        }
    }
}
