/*
 * Finds a free name for a file or folder by adding or raising a "(n)" counter until nothing exists
 * at that path. Rename decides between file and folder from where the last dot sits. It then
 * loops: if the name has a numeric "(n)", the number goes up by one. Otherwise getNewFileName puts
 * "(1)" before the extension, or getNewFolderName puts "(1)" at the end. FileName separately takes
 * the part after the last backslash.
 */
using System;
using System.IO;

namespace FileUtils
{
    public class NoOverWrite
    {
        public static string Rename(string name)
        {
            string str = name;

            bool isFile = false;
            // The name counts as a file when its last dot is within the last five characters, e.g.
            // "report.docx" (length 11, dot at 6, 6 >= 6).
            if (name.LastIndexOf(".") >= name.Length - 5)
            {
                isFile = true;
            }

            if (isFile)
            {
                while (File.Exists(str))
                {
                    // Looks for the first parentheses anywhere in the string, not only in the last
                    // segment.
                    int x = str.IndexOf("(", 0);
                    int y = str.IndexOf(")", 0);
                    if (x > 0 && y > x)
                    {
                        try
                        {
                            // Text between the parentheses that isn't an integer makes ToInt32
                            // throw, so the catch appends a fresh "(1)" instead.
                            int i = System.Convert.ToInt32(str.Substring(x + 1, y - x - 1));
                            // Replace changes every "(i)" in the string, so "a(2).txt" becomes
                            // "a(3).txt".
                            str = str.Replace("(" + i.ToString() + ")", "(" + (i + 1).ToString() + ")");
                        }
                        catch (Exception)
                        {
                            str = getNewFileName(str);
                        }
                    }
                    else
                    {
                        str = getNewFileName(str);
                    }
                }
            }
            else
            {
                while (Directory.Exists(str))
                {
                    int x = str.IndexOf("(", 0);
                    int y = str.IndexOf(")", 0);
                    if (x > 0 && y > x)
                    {
                        try
                        {
                            int i = System.Convert.ToInt32(str.Substring(x + 1, y - x - 1));
                            str = str.Replace("(" + i.ToString() + ")", "(" + (i + 1).ToString() + ")");
                        }
                        catch (Exception)
                        {
                            str = getNewFolderName(str);
                        }
                    }
                    else
                    {
                        str = getNewFolderName(str);
                    }
                }
            }

            return str;
        }

        private static string getNewFileName(string word)
        {
            int index;
            string name;
            string ext;
            index = word.Length - 5;
            // Looks for a dot from five characters before the end, e.g. "data.txt" finds the dot
            // at index 4 and returns "data(1).txt".
            index = word.IndexOf(".", index);
            name = word.Substring(0, index);
            ext = word.Substring(index, word.Length - index);
            return (name + "(1)" + ext);
        }

        private static string getNewFolderName(string word)
        {
            return (word + "(1)");
        }

        public static string FileName(string path)
        {
            // Splits only on backslashes and returns an empty string when there is none.
            int i = path.LastIndexOf("\\");
            if (i > -1)
                return path.Substring(i + 1);
            else
                return ("");
        }
    }
}
