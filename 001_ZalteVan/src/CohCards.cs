/*
 * Describes one card: its ID, display strings, costs and selection needs, plus the pre- and
 * post-pick commands it carries. The commands are not serialized. When a card has no
 * PrePickScript, the getters look them up from CardManager's table by ID, and an unknown ID throws
 * DataException. Card textures are loaded once into static dictionaries keyed by ID.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using ZalteVan.ModelSpace.Command;
using ZalteVan.ModelSpace.Players;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using ZalteVan.Properties;

namespace ZalteVan
{
    [Serializable]
    [DebuggerDisplay("Name = {Name}")]
    public class CohCards
    {
        public string Name;
        #region Crucial for functionality, don't localize!
        [Localizable(false)]
        public string ID;
        #endregion
        public string Text;
        public PlayerName PlayerName;
        public int APCost = 0;
        public int CapCost = 0;
        public int ApOrCapCost = 0;
        public bool MustSelectHex = false;
        public bool MustSelectPiece = false;
        public string PrePickScript;
        public string PostPickScript;

        /// <summary>
        /// Excluded from binary serialization, so after loading these stay null until the getters
        /// fill them by ID.
        /// </summary>
        [NonSerialized]
        private ICommand PrePickCommand;
        [NonSerialized]
        private ICommand PostPickCommand;

        [NonSerialized]
        public static Dictionary<string, Texture2D> TextureDict = new Dictionary<string, Texture2D>();
        public static Dictionary<string, Texture2D> SmallTextureDict = new Dictionary<string, Texture2D>();

        #region Crucial for functionality, don't localize!
        /// <summary>
        /// Must run once before GetTexture or GetSmallTexture, which otherwise throw
        /// KeyNotFoundException. A second call throws from Dictionary.Add. Each ID needs both a
        /// full asset and a Small-prefixed asset under Textures/Cards.
        /// </summary>
        [Localizable(false)]
        public static void LoadContent(ContentManager content)
        {
            List<string> list =
                new List<string>{
                        "CommandAction", "DefuseLandMine", "Plus1D6APs",
                        "HastyDefense", "RallyAttempt", "Sniper",
                        "RevealHidden", "StopVehicle", "LayLandMine",
                        "DualAttack", "MarkasUsed", "AutoRally"};
            foreach (string s in list)
            {
                Texture2D t = content.Load<Texture2D>("Textures/Cards/" + s);
                TextureDict.Add(s, t);
                var t2 = content.Load<Texture2D>("Textures/Cards/Small" + s);
                SmallTextureDict.Add(s, t2);
            }
        }
        #endregion

        public void SetPrePickCommand(ICommand value)
        {
            PrePickCommand = value;
        }

        /// <summary>
        /// While PrePickScript is null, the commands are looked up again on every call. When
        /// PrePickScript is set, the stored value is returned and may be null.
        /// </summary>
        public ICommand GetPrePickCommand()
        {
            if (PrePickScript == null)
            {
                AssignCommands();
            }
            return PrePickCommand;
        }

        public void SetPostPickCommand(ICommand value)
        {
            PostPickCommand = value;
        }

        public ICommand GetPostPickCommand()
        {
            if (PrePickScript == null)
            {
                AssignCommands();
            }
            return PostPickCommand;
        }
        
        public CohCards()
        {
        }

        /// <summary>
        /// MemberwiseClone copies every field, so the copy shares its strings and command objects
        /// with the original. Assigning to a field of the copy, such as PlayerName, leaves the
        /// original unchanged.
        /// </summary>
        public CohCards ShallowCopy()
        {
            return (CohCards) MemberwiseClone();
        }

        private void AssignCommands()
        {
            ICommand pre, post;
            if (CardManager.FindCommands(ID, out pre, out post))
            {
                PrePickCommand = pre;
                PostPickCommand = post;
                return;
            }
            throw new DataException(Resources.CohCards_AssignCommands_Card_ID_not_in_CardManager__ + ID);
        }

        public Texture2D GetSmallTexture()
        {
            return SmallTextureDict[ID];
        }

        public Texture2D GetTexture()
        {
            return TextureDict[ID];
        }
    }
    #region Crucial for functionality, don't localize!
    /// <summary>
    /// Pairs a card ID with the command instances handed to cards carrying that ID.
    /// </summary>
    public class CardCommandDef
    {
        [Localizable(false)]
        public string ID;
        public ICommand Pre;
        public ICommand Post;
    }
    #endregion
}
