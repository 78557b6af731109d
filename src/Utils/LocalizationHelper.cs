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
        /// with {0} pulls tmp[2] and resumes at 3.
        /// </summary>
        public static void GenerateParagraphContent(Paragraph paragraph)
        {
            List<Inline> tmp = new List<Inline>();

            Inline currInline;
            InlineCollection newInlines = paragraph.Inlines;

            // The count is captured before the inlines are moved into tmp, so it bounds the walk
            // over tmp.
            int count = paragraph.Inlines.Count;

            while (paragraph.Inlines.Count > 0)
            {
                currInline = paragraph.Inlines[0];
                paragraph.Inlines.RemoveAt(0);
                tmp.Add(currInline);
            }

            int j = 0;
            while (j < count)
            {
                if (tmp[j] is Run)
                {
                    Run currRun;
                    currRun = tmp[j] as Run;
                    j = j + 1;

                    string text = currRun.Text;
                    while (text.Length > 0)
                    {
                        int x = text.IndexOf("{");
                        if (x != -1)
                        {
                            string r1 = text.Substring(0, x);
                            text = text.Substring(x + 1);

                            Run run1 = new Run();
                            run1.Text = r1;
                            newInlines.Add(run1);
                            int y = text.IndexOf("}");
                            // An opening brace with no closing brace drops the rest of the text
                            // after it.
                            if (y != -1)
                            {
                                string r2 = text.Substring(0, y);
                                text = text.Substring(y + 1);
                                // Throws if the text between the braces is not an integer.
                                int index = int.Parse(r2);
                                index = (j - 1) + (index + 1) * 2;
                                if (index >= j)
                                    j = index + 1;
                                newInlines.Add(tmp[index]);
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
                    newInlines.Add(tmp[j]);
                    j = j + 1;
                }
            }
        }
    }

}
