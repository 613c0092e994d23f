/*
 * Stores one finished scenario. Every field is read-only except the two date strings, which stay
 * assignable, and the class is serializable so it can be saved inside VictoryManager.
 */
using System;

using SysColor = System.Drawing.Color;

using ZalteVan.ModelSpace.Players;

namespace ZalteVan.ModelSpace.Victories
{
  [Serializable]
  public class Victory
  {
    public readonly String ScenarioName;
    public readonly TeamName TeamName;
    public readonly int Score;
    public readonly int EnemyScore;
    public readonly int Difficulty;
    public String Date;
    public String InvariantCultureDate;

    public int Margin
    {
      // Positive when the player outscored the enemy, e.g. 12 against 7 gives 5, and negative on a
      // losing score.
      get { return Score - EnemyScore; }
    }

    public Victory(String scenarioName, TeamName teamName, int score, int enemyScore, int difficulty,
      String date, String invariantCultureDate)
    {
      ScenarioName = scenarioName;
      TeamName = teamName;
      Score = score;
      EnemyScore = enemyScore;
      Difficulty = difficulty;
      Date = date;
      InvariantCultureDate = invariantCultureDate;
    }

  }
}
