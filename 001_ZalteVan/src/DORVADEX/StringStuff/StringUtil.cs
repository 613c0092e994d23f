/*
 * Small string helpers: reading a whole text file into one string, plus extension methods that
 * append a missing suffix, return false for a null prefix before calling StartsWith, turn
 * underscores into spaces, and split a string on a delimiter while leaving delimiters inside
 * qualifier pairs untouched.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
namespace ZalteVan.DORVADEX.StringStuff 
{
	public static class StringUtil
	{
        public static string ReadTextFile(string filename) 
        {
            string tx;

            using (StreamReader sr = File.OpenText(filename)) 
            {
                tx = sr.ReadToEnd();
            }

            return tx;
        }
	}

    //postcondition: only valid string args accepted, for example:  mystring.EnsureEnding("\n")
    public static class StringExtenders
    {
        public static string EnsureEnding(this string str, string ending)
        {
            if (str == null) return null;
            if (str.EndsWith(ending)) return str;
            return str + ending;
        }

        public static bool SafeStartsWith(this string str, string start)
        {
            if (start == null) return false;
            return str.StartsWith(start);
        }

        public static string StripUnderscores (this string str) 
        {
            return str.Replace('_', ' ');
        }

        public static string[] Split(this String expression, String delimiter, String qualifier, bool ignoreCase)
        {
            bool insideQualifier = false;
            int startPos = 0;
            ArrayList arrayList = new ArrayList();

            int i;
            for (i = 0; i < expression.Length; i++)
            {
                // A qualifier match is checked first and toggles the quoted state, so a position
                // matching both counts as a qualifier; qualifier text stays in the output.
                // Example: "a,'b,c',d" with "," and "'" gives "a", "'b,c'", "d".
                if (((qualifier != null) && (String.Compare(expression, i, qualifier, 0, qualifier.Length, ignoreCase) == 0)))
                {
                    insideQualifier = !insideQualifier;
                }
                else
                {
                    if ((((!insideQualifier) && (delimiter != null)) && (String.Compare(expression, i, delimiter, 0, delimiter.Length, ignoreCase) == 0)))
                    {
                        arrayList.Add(expression.Substring(startPos, i - startPos));
                        startPos = i + delimiter.Length;
                        // Moves i onto the delimiter's last character so the loop's i++ resumes
                        // right after a multi-character delimiter.
                        i = Math.Max(i, startPos - 1);
                    }
                }
            }

            // The last piece is added when text remains or a split already happened, so "a,"
            // yields "a" and "", an empty input yields an empty array, and a null delimiter
            // returns the whole string as one element.
            if (startPos < expression.Length || arrayList.Count > 0)
            {
                arrayList.Add(expression.Substring(startPos, expression.Length - startPos));
            }

            String[] subStrings = new String[arrayList.Count];
            arrayList.CopyTo(subStrings);
            return subStrings;
        }
    }
}
