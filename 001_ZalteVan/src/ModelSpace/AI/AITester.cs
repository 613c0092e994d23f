/*
 * Counts AI trial runs: StartTrials zeroes the counter and sets Running, and each IncTrial call
 * adds one, clearing Running once NumberTrials is reached.
 */
using System.Windows.Forms;

namespace ZalteVan.ModelSpace.AI
{
    public static class AITester
    {
        public static int NumberTrials = 1;
        public static bool Running = false;
        public static int NumberTrialsRun;

        public static void StartTrials()
        {
            NumberTrialsRun = 0;
            Running = true;
        }
        public static void IncTrial()
        {
            NumberTrialsRun++;
            if (NumberTrialsRun >= NumberTrials)
                Running = false;
        }
    }
}
