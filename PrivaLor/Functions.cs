using System;
using System.Collections.Generic;

namespace PrivaLor
{
    public static class Functions
    {
        /// <summary>
        /// Breaks text at spaces into lines of at most width characters, keeping its own line
        /// breaks; a word longer than width stands on a line of its own. With firstLineOnly only
        /// the first line is kept, ending in "..." when text was cut, so a list row stays one line.
        /// </summary>
        public static string WordWrap(string text, int width, bool firstLineOnly)
        {
            List<string> lines = new List<string>();
            foreach (string paragraph in text.Replace("\r\n", "\n").Split('\n'))
            {
                string line = "";
                foreach (string word in paragraph.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (line.Length > 0 && line.Length + 1 + word.Length > width)
                    {
                        lines.Add(line);
                        line = word;
                    }
                    else
                    {
                        line = line.Length == 0 ? word : line + " " + word;
                    }
                }
                lines.Add(line);
            }

            if (firstLineOnly)
            {
                return lines.Count > 1 ? lines[0] + "..." : lines[0];
            }
            return string.Join(Environment.NewLine, lines);
        }
    }
}
