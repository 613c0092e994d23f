/*
 * Splits text into lines that fit a pixel width, measuring substrings with a SpriteFont. The
 * static BreakLine works only through IFontMeasurer, using measured widths and the characters that
 * allow a break; the instance methods pass themselves in. The wrapping methods turn break indices
 * into substrings, prefix every line after the first, then split results at newline characters.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using ZalteVan.Controllers.Reports;

namespace ZalteVan.DORVADEX.XNA.Printing
{
    class FontMeasurer : IFontMeasurer
    {
        readonly SpriteFont SpriteFont;
        public FontMeasurer( SpriteFont spriteFont)
        {
            SpriteFont = spriteFont;
        }

        /// <summary>
        /// Width in whole pixels of the substring at curIndex with the given length; the float
        /// width is truncated.
        /// </summary>
        public int MeasureWidth(string input, int curIndex, int length)
        {
            return (int)SpriteFont.MeasureString(input.Substring(curIndex, length)).X;
        }

        /// <summary>
        /// A line may end just after a space or hyphen, so the separator stays on the earlier line.
        /// </summary>
        public bool CanBreakAfterChar(char test)
        {
            switch (test)
            {
                case ' ':
                case '-':
                    return true;
            }
            return false;
        }

        public int BreakLine(string input, int maxWidth, List<int> breakPoints)
        {
            return BreakLine(input, maxWidth, breakPoints, this);
        }

        /// <summary>
        /// Fills breakPoints with line start indices, beginning with 0 and ending with input.Length
        /// when every line fits; it always returns 0. If a line has no break point that fits, it
        /// returns at once and breakPoints holds only the lines found so far.
        /// </summary>
        public static int BreakLine(string input, int maxWidth, List<int> breakPoints, IFontMeasurer m)
        {
            const int borderWidth = 0;
            breakPoints.Add(0);
            int nextLineIndex = borderWidth;
            int inputLength = input.Length;
            while (nextLineIndex < inputLength)
            {
                int param = m.MeasureWidth(input, nextLineIndex, inputLength - nextLineIndex);
                if (param <= maxWidth)
                {
                    breakPoints.Add(inputLength);
                    break;
                }

                // Estimates the break by scaling the remaining characters by maxWidth over their
                // width: 100 characters measuring 600 pixels with maxWidth 300 give 50 characters
                // past nextLineIndex.
                int lastBreakIndex = (inputLength - nextLineIndex) * maxWidth / param + nextLineIndex;
                // Steps back until the previous character allows a break, returning if none lies
                // before the estimate.
                while (lastBreakIndex > nextLineIndex && !m.CanBreakAfterChar(input[lastBreakIndex - 1]))
                    lastBreakIndex--;
                if (lastBreakIndex == nextLineIndex)
                    return 0;

                int param2 = m.MeasureWidth(input, nextLineIndex, lastBreakIndex - nextLineIndex);
                // The estimate can fall short, so whole words are added while the line still fits;
                // each candidate ends just after the next space or hyphen, and one reaching the
                // input's end is left to the next outer pass.
                while (param2 <= maxWidth)
                {
                    int addBreakIndex = lastBreakIndex;
                    while (addBreakIndex < inputLength && !m.CanBreakAfterChar(input[addBreakIndex]))
                        addBreakIndex++;
                    addBreakIndex++;
                    if (addBreakIndex >= inputLength)
                        break;

                    int joinedLength = m.MeasureWidth(input, nextLineIndex, addBreakIndex - nextLineIndex);
                    if (joinedLength > maxWidth)
                        break;
                    param2 = joinedLength;
                    lastBreakIndex = addBreakIndex;
                }

                // If the estimate was too wide, drops back one break at a time, remeasuring until
                // the line fits.
                while (param2 > maxWidth)
                {
                    lastBreakIndex--;
                    while (lastBreakIndex > nextLineIndex && !m.CanBreakAfterChar(input[lastBreakIndex - 1]))
                        lastBreakIndex--;
                    if (lastBreakIndex == nextLineIndex)
                        return 0;

                    param2 = m.MeasureWidth(input, nextLineIndex, lastBreakIndex - nextLineIndex);
                }

                breakPoints.Add(lastBreakIndex);
                nextLineIndex = lastBreakIndex;
            }
            return 0;
        }

        public List<string> CreateWrappedList(IEnumerable<string> list, int width, string secondLinePrefix)
        {
            var tempList = new List<string>();
            foreach (string tmpString in list)
            {
                var breakPoints = new List<int>();
                BreakLine(tmpString, width, breakPoints);
                // A single entry means empty input or a first line with no usable break, and
                // yields one empty line.
                if (breakPoints.Count <= 1)
                {
                    tempList.Add("");
                }
                else
                {
                    for (int i = 0; i < breakPoints.Count - 1; i++)
                    {
                        if (i > 0)
                            tempList.Add(secondLinePrefix + tmpString.Substring(breakPoints[i], breakPoints[i + 1] - breakPoints[i]));
                        else
                            tempList.Add(tmpString.Substring(breakPoints[i], breakPoints[i + 1] - breakPoints[i]));
                    }
                }
            }
            var newList = new List<string>();
            foreach (var tempString in tempList)
            {
                // Newlines are split out only after wrapping, each piece becoming its own line.
                string[] splitStrings = tempString.Split('\n');
				foreach (string splitString in splitStrings)
				{
					newList.Add( splitString);
				}
            }
            return newList;
        }

		public IEnumerable<ColorString> CreateWrappedList(IEnumerable<ColorString> list, int width, string secondLinePrefix)
		{
			var tempList = new List<ColorString>();
			foreach (ColorString tmpString in list)
			{
				var breakPoints = new List<int>();
				BreakLine((string)tmpString, width, breakPoints);
                if (breakPoints.Count <= 1)
                {
                    // An empty line gets White; every other piece keeps its source colour.
                    tempList.Add(new ColorString("", Color.White));
                }
                else {
                    for (var i = 0; i < breakPoints.Count - 1; i++) {
                        if (i > 0)
                            tempList.Add(new ColorString(secondLinePrefix + tmpString.String.Substring(breakPoints[i], breakPoints[i + 1] - breakPoints[i]), tmpString.Color));
                        else
                            tempList.Add(new ColorString(tmpString.String.Substring(breakPoints[i], breakPoints[i + 1] - breakPoints[i]), tmpString.Color));
                    }
                }
			}
            var newList = new List<ColorString>();
            foreach ( var tempString in tempList)
            {
                var splitStrings = tempString.String.Split('\n');
                foreach (string splitString in splitStrings)
                {
                    newList.Add(new ColorString(splitString, tempString.Color));
                }
            }
			return newList;
		}
        /// <summary>
        /// Wraps one line without newline splitting; empty input gives an empty list rather than
        /// one empty line.
        /// </summary>
        public List<string> BreakIntoStringList(string line, int width, string secondLinePrefix)
        {
            var breakPoints = new List<int>();
            BreakLine( line, width, breakPoints);
            var stringList = new List<string>();
            for (var i = 0; i < breakPoints.Count - 1; i++)
            {
                if (i > 0)
                    stringList.Add(secondLinePrefix + line.Substring(breakPoints[i], breakPoints[i + 1] - breakPoints[i]));
                else
                    stringList.Add(line.Substring(breakPoints[i], breakPoints[i + 1] - breakPoints[i]));
            }
            return stringList;
        }
    }
}
