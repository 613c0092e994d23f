/*
 * Represents a named setting with an ordered list of allowed string values and the position of the
 * current one. Next and Prev move that position with wraparound at both ends. Value maps between
 * the position and the text, falling back to the default position when the text matches nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZalteVan.ModelSpace.GameOptions
{
    [Serializable]
    public class Option
    {
        public string Name { get; private set; }

        public List<string> SettingsList;

        /// <summary>
        /// The Index setter assigns without a range check, so an out-of-range position throws only
        /// later, when Value is read.
        /// </summary>
        private int ValueIndex;

        /// <summary>
        /// Zero when the parameterless constructor is used.
        /// </summary>
        private readonly int DefaultIndex;

        public string Value
        {
            get
            {
                return SettingsList[ValueIndex];
            }
            // Underscores and spaces count as equal, so the value "Very Hard" matches a setting
            // "Very_Hard". The first match wins.
            set
            {
                for(int x = 0; x < SettingsList.Count; ++x)
                {
                    if (SettingsList[x].Replace('_', ' ') == value.Replace('_', ' '))
                    {
                        Index = x;
                        return;
                    }
                }
                ValueIndex = DefaultIndex;
            }
        }

        public int Index
        {
            get { return ValueIndex; }
            set { ValueIndex = value; }
        }

        public Option()
        {
            SettingsList = new List<string>();
        }

        /// <summary>
        /// defaultIndex is not checked against the number of settings given.
        /// </summary>
        public Option(string name, int defaultIndex, params string[] settingsList) : this()
        {
            Name = name;
            foreach (var s in settingsList)
                SettingsList.Add(s);
            ValueIndex = defaultIndex;
            DefaultIndex = defaultIndex;
        }

        public void AddSetting(string setting)
        {
            SettingsList.Add(setting);
        }

        /// <summary>
        /// Wraps from the first setting to the last: with three settings, position 0 becomes 2.
        /// </summary>
        public void Prev()
        {
            --ValueIndex;
            if (ValueIndex < 0)
                ValueIndex = SettingsList.Count - 1;
        }

        /// <summary>
        /// Wraps from the last setting to the first: with three settings, position 2 becomes 0.
        /// </summary>
        public void Next()
        {
            ++ValueIndex;
            if (ValueIndex >= SettingsList.Count)
                ValueIndex = 0;
        }
    }
}
