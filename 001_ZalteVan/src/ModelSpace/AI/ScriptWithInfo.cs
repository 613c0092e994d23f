/*
 * Pairs a script identifier with a count of how many times it has fired. It is marked serializable
 * so it can be stored with other serialized data.
 */
using System;
using ZalteVan.ModelSpace.AI.Scripts;

namespace ZalteVan.ModelSpace.AI
{
    [Serializable]
    public class ScriptWithInfo
    {
        #region Logic Members

        public ScriptId Id { get; set; }
        public int TimesTriggered;

        #endregion

        #region Event Definitions And Constructors

        public ScriptWithInfo(ScriptId id)
        {
            Id = id;
        }
        #endregion

        #region Logic Methods

        public void RecordTrigger()
        {
            TimesTriggered++;
        }
        #endregion
    }
}
