/*
 * Turns a string set on a TextBlock into its inline content. Text between the markers 'color=red'
 * and 'color' becomes a red Run, and the text around it is added as plain inlines in the same
 * order.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace AlneZa.UI.Behaviors
{
    public class TextBlockInlinesBehavior
    {
        #region attached property 

        public static string GetInlines(DependencyObject obj)
        {
            return (string)obj.GetValue(InlinesProperty);
        }

        public static void SetInlines(DependencyObject obj, string value)
        {
            obj.SetValue(InlinesProperty, value);
        }
        #endregion
        #region dependency property

        public static readonly DependencyProperty InlinesProperty =
            DependencyProperty.RegisterAttached("Inlines", typeof(string), typeof(TextBlockInlinesBehavior), new PropertyMetadata(InlinesPropertyChanged));
        #endregion

        #region private static methods
        /// <summary>
        /// Each new non-empty value replaces the inlines the TextBlock already shows.
        /// </summary>
        private static void InlinesPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is TextBlock textBlock)
            {
                string text = e.NewValue as string;

                if (text != null && !String.IsNullOrEmpty(text))
                {
                    // Lazy groups take the text before the first 'color=red' and up to the next
                    // 'color'. The third alternative catches the remainder once no marker pair is
                    // left. For "ab'color=red'cd'color'ef", the first match gives groups 1 to 3 as
                    // "ab", "cd" and "", and the next gives "", "" and "ef".
                    var rgx = new Regex(@"([\s\S]*?)'color=red'([\s\S]*?)'color'|([\s\S]*)", RegexOptions.Multiline);
                    var matches = rgx.Matches(text);

                    // The existing inlines are cleared only after the text has been parsed, right
                    // before the new content is added.
                    textBlock.Inlines.Clear();

                    if (matches.Count > 0)
                    {
                        foreach (Match m in matches)
                        {
                            // Groups.Count is 4 for every match of this pattern, so all three adds
                            // run on each match, and groups that did not take part add empty
                            // strings.
                            if (m.Groups.Count > 1)
                            {
                                textBlock.Inlines.Add(m.Groups[1].Value);
                            }

                            if (m.Groups.Count > 2)
                            {
                                textBlock.Inlines.Add(new Run(m.Groups[2].Value) { Foreground = Brushes.Red });
                            }

                            if (m.Groups.Count > 3)
                            {
                                textBlock.Inlines.Add(new Run(m.Groups[3].Value));
                            }
                        }
                    }
                    else
                    {
                        textBlock.Inlines.Add(text);
                    }
                }
            }
        }
        #endregion
    }
}
