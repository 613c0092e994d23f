/*
 * Builds a text snapshot of the current call stack by walking a fresh StackTrace, one method name
 * per line, starting with GetStack itself and ending at the outermost caller.
 */
using System.Diagnostics;
using System.Text;

namespace ZalteVan.DORVADEX.Diagnostic
{
    internal class CallStackMaker
    {
        public static string GetStack()
        {
            var sb = new StringBuilder();
            var trace = new StackTrace();
            StackFrame[] frames = trace.GetFrames();
            if (frames != null)
            {
                foreach (var frame in frames)
                {
                    sb.AppendLine(frame.GetMethod().Name);
                }
            }
            return sb.ToString();
        }
    }
}
