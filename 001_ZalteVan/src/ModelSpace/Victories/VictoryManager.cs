/*
 * Keeps every recorded Victory in insertion order and returns a high-score list for each scenario.
 */
using System;
using System.Collections.Generic;
using ZalteVan.ModelSpace.Victories;

using System.Linq;

namespace ZalteVan.ModelSpace.Victories
{
  [Serializable]
  public class VictoryManager
  {
    private readonly List<Victory> VictoryList = new List<Victory>();

    public void Add(Victory toAdd)
    {
      VictoryList.Add(toAdd);
    }

    public IOrderedEnumerable<Victory> GetHighScoreList(String scenarioName)
    {
      // The query is deferred and matches scenario names exactly. Ties keep insertion order
      // because the ordering is stable, and victories added later still appear when the query is
      // enumerated.
      var result = from v in VictoryList
                   where v.ScenarioName == scenarioName
                   orderby v.Score descending
                   select v;

      return result;
    }
  }
}
