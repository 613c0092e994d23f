using System.Collections.Generic;

namespace ZalteVan.DORVADEX.XNA.Printing
{
    internal interface IFontMeasurer
    {
        int MeasureWidth(string input, int curIndex, int length);
        bool CanBreakAfterChar(char test);

        int BreakLine(string bottomMessage, int maxWidth, List<int> breakPoints);

        /// <summary>
        /// Add # at the start of each item to count the pages.
        /// </summary>
        /// <param name="list"></param>
        /// <param name="width"></param>
        /// <param name="secondLinePrefix"></param>
        /// <returns></returns>
        List<string> CreateWrappedList(IEnumerable<string> list, int width, string secondLinePrefix);

        List<string> BreakIntoStringList(string line, int width, string secondLinePrefix);
    }
}
