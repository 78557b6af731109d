/*
 * Expands {n} placeholders in a paragraph's runs into other inlines of the same paragraph. All
 * inlines are first moved into a list, which leaves the paragraph empty. One forward pass then
 * refills it: text around placeholders becomes new runs, each placeholder is replaced by the
 * inline it selects, and non-run inlines are copied through in order.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Resources;

namespace Nokia.SpamFilter.UI.Utils
{
    public class LocalizationHelper
    {
        /// <summary>
        /// Rebuilds the paragraph, splitting each Run on {n} placeholders. Placeholder n takes the
        /// inline at (j-1)+(n+1)*2, counted from the run, and skips past it; for example a run at 0
        /// with {0} pulls originalInlines[2] and resumes at 3.
        /// </summary>
        public static void GenerateParagraphContent(Paragraph paragraph)
        {
            List<Inline> originalInlines = new List<Inline>();

            Inline currInline;
            InlineCollection newInlines = paragraph.Inlines;

            // The count is captured before the inlines are moved into originalInlines, so it bounds
            // the walk over originalInlines.
            int count = paragraph.Inlines.Count;

            // newInlines is this same collection, so emptying it here means the pass below
            // rebuilds the paragraph from nothing.
            while (paragraph.Inlines.Count > 0)
            {
                currInline = paragraph.Inlines[0];
                paragraph.Inlines.RemoveAt(0);
                originalInlines.Add(currInline);
            }

            int j = 0;
            while (j < count)
            {
                if (originalInlines[j] is Run)
                {
                    Run currRun;
                    currRun = originalInlines[j] as Run;
                    j = j + 1;

                    string text = currRun.Text;
                    while (text.Length > 0)
                    {
                        int openBrace = text.IndexOf("{");
                        if (openBrace != -1)
                        {
                            string textBeforeBrace = text.Substring(0, openBrace);
                            text = text.Substring(openBrace + 1);

                            Run run1 = new Run();
                            run1.Text = textBeforeBrace;
                            newInlines.Add(run1);
                            int closeBrace = text.IndexOf("}");
                            // A "{" with no later "}" is dropped, and the loop goes on with the
                            // text after it: "a{b" gives runs "a" and "b".
                            if (closeBrace != -1)
                            {
                                string placeholder = text.Substring(0, closeBrace);
                                text = text.Substring(closeBrace + 1);
                                // A non-numeric placeholder such as {x} makes int.Parse throw, and
                                // an index past the end of the list makes the lookup below throw.
                                int index = int.Parse(placeholder);
                                index = (j - 1) + (index + 1) * 2;
                                // j only moves forward. With the run at 0 and {1}, index is 4 and
                                // j jumps to 5, so inlines 1 to 3 are never emitted and inline 4
                                // is not emitted twice.
                                if (index >= j)
                                    j = index + 1;
                                newInlines.Add(originalInlines[index]);
                            }
                        }
                        else
                        {
                            Run run1 = new Run();
                            run1.Text = text;
                            newInlines.Add(run1);
                            text = "";
                        }
                    }
                }
                else
                {
                    newInlines.Add(originalInlines[j]);
                    j = j + 1;
                }
            }
        }
    }

}
