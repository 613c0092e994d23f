/*
 * Keeps a per-scenario log of game results in an XML file at the path from AppPath.GameResultName.
 * AddToLog opens the log, or starts an empty one when the file is missing, appends the result and
 * writes the whole list back. GameResult is a plain record of scenario name and version, both
 * sides' scores, which sides were human and difficulty. Its public setters and parameterless
 * constructor are what XmlSerializer uses.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Xml.Serialization;
using ZalteVan.Application;

namespace ZalteVan.ModelSpace.Victories
{
    [Serializable]
    public class GameResultManager
    {
        public List<GameResult> GameResultList = new List<GameResult>();
        public GameResultManager(){}

        void Add(GameResult gr)
        {
            GameResultList.Add(gr);

        }

        public static void AddToLog(string scenarioName, GameResult gr)
        {
            GameResultManager grm = Open(scenarioName);
            // Open returns null only when the deserialized object is not a GameResultManager; the
            // result is then dropped and nothing is written.
            if (grm != null)
            {
                grm.GameResultList.Add(gr);
                Save(scenarioName, grm);
            }
        }

        static void Save(string scenarioName, GameResultManager grm)
        {
            string targetFile = AppPath.GameResultName(scenarioName);
            // FileMode.Create truncates any existing file, so each save writes the complete list
            // rather than appending.
            using (FileStream ms = File.Open(targetFile,FileMode.Create))
            {
                XmlSerializer serializer = new XmlSerializer(grm.GetType());
                serializer.Serialize(ms, grm);
                ms.Close();
            }
        }

        public static GameResultManager Open(string scenarioName)
        {
            GameResultManager gameResultManager = new GameResultManager();
            string targetFile = AppPath.GameResultName(scenarioName);
            // A missing file yields a new, empty manager rather than null, so the first result for
            // a scenario creates the file.
            if (File.Exists(targetFile))
            {
                using (FileStream ms = File.Open(targetFile, FileMode.OpenOrCreate))
                {
                    XmlSerializer serializer = new XmlSerializer(gameResultManager.GetType());
                    gameResultManager = serializer.Deserialize(ms) as GameResultManager;
                    ms.Close();
                }
            }
            return gameResultManager;

        }
    }


    [Serializable]
    public class GameResult
    {

        public string ScenarioName { get; set; }

        public int ScenarioVersion { get; set; }

        public int AxisScore { get; set; }

        public int AlliesScore { get; set; }

        public bool AxisIsHuman { get; set; }

        public bool AlliesIsHuman { get; set; }


        public int Difficulty { get; set; }

        public GameResult() { }



        public GameResult(string scenarioName, int axisScore, int alliesScore, bool axisIsHuman, bool alliesIsHuman, int difficulty, int scenarioVersion)
        {
            ScenarioName = scenarioName;
            AxisScore = axisScore;
            ScenarioVersion = scenarioVersion;
            AlliesScore = alliesScore;
            AxisIsHuman = axisIsHuman;
            AlliesIsHuman = alliesIsHuman;
            Difficulty = difficulty;

        }

    }
}
