/*
 * Keeps one lazily created set of yes/no preference options, keyed by a private enum and built
 * from localized resource strings. Callers reach it through Instance. They read flags that compare
 * an option's current value with the localized Yes text, advance the dice camera option with
 * ToggleDiceCamera, and list every option through the two enumeration methods.
 */
using System;
using System.Collections.Generic;
using ZalteVan.ModelSpace.GameOptions;
using ZalteVan.Properties;

namespace ZalteVan.ModelSpace.GamePreferences
{
    [Serializable]
    public class PreferenceManager
    {

        static PreferenceManager _instance;
        private readonly Dictionary<PrefTypes, Option> PrefList;
        enum PrefTypes { UseDiceCamera, ShowEnemyMovement }

        public IEnumerator<Option> GetEnumerator()
        {
            // The values collection's enumerator is a struct, so the cast boxes it to return it
            // through the interface.
            return (IEnumerator<Option>) PrefList.Values.GetEnumerator();
        }
        public IEnumerable<Option> GetEnumerable()
        {
            return PrefList.Values;
        }

        private PreferenceManager()
        {
            PrefList = new Dictionary<PrefTypes, Option>();
            PrefList.Add(PrefTypes.UseDiceCamera, new Option(Resources.PreferenceManager_PreferenceManager_Use_Dice_Camera, 1, new []{Resources.OptionManager_InitOptions_Yes, Resources.OptionManager_InitOptions_No}));
            PrefList.Add(PrefTypes.ShowEnemyMovement, new Option(Resources.PreferenceManager_PreferenceManager_Show_Enemy_Movement, 0, new []{Resources.OptionManager_InitOptions_Yes, Resources.OptionManager_InitOptions_No}));
        }

        public static PreferenceManager Instance { get { return _instance ?? (_instance = new PreferenceManager()); } 
        }

        public bool AreUsingDiceCamera
        {
            get
            {
                // This is true only when the current value equals the localized Yes string.
                return PrefList[PrefTypes.UseDiceCamera].Value == Resources.OptionManager_InitOptions_Yes;
            }
        }

        public void ToggleDiceCamera()
        {
            PrefList[PrefTypes.UseDiceCamera].Next();
        }

        public bool ShowEnemyMovement
        {
            get
            {
                return PrefList[PrefTypes.ShowEnemyMovement].Value == Resources.OptionManager_InitOptions_Yes;
            }
        }
    }
}
