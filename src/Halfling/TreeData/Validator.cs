/*
 * Checks that a node path expression is well formed. The path is first matched against a pattern.
 * A path with a file part in angle brackets is then rejected if that part holds any character the
 * platform forbids in file paths.
 */
using System;
using System.Text.RegularExpressions;
using System.IO;

namespace Halfling.TreeData
{
    public static class Validator
    {
        private static readonly Regex pathRE = new Regex(@"^\s*&?\s*([a-zA-Z0-9_-_]+|\^|~|\.|\.\.|<(.*)>|#)?\s*(/\s*([a-zA-Z0-9_-_]+|\^|\.\.|#)\s*)*/?\s*$");
        private static readonly char[] invalidFilePathChars = System.IO.Path.GetInvalidPathChars();

        public static bool ValidatePath(string path)
        {
            Match match = pathRE.Match(path);
            if (match.Success)
            {
                if (path.Contains("<"))
                {
                    // Group 2 holds the text between the angle brackets, so "<a.txt>" gives
                    // "a.txt".
                    string filepath = match.Groups[2].Value;

                    foreach (char c in filepath)
                    {
                        foreach (char invalidChar in invalidFilePathChars)
                        {
                            if (c == invalidChar)
                            {
                                return false;
                            }
                        }
                    }

                    return true;
                }
                else
                {
                    return true;
                }
            }
            else
            {
                return false;
            }
        }
    }
}
