/*
 * Pairs a label with its own stopwatch, which starts stopped, so timings can be reported by name.
 */
using System.Diagnostics;

namespace ZalteVan.DORVADEX.Diagnostic
   {
   public class StopwatchAndName
      {
      public string Name;
      public Stopwatch Stopwatch = new Stopwatch();

      public StopwatchAndName( string name )
         {
         Name = name;
         }

      }
   }
