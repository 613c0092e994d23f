/*
 * Represents one side in the game: its name, team, whether it is computer-run or local, and its
 * AI. Display name, colour and sound bank are derived from its PlayerName. Textures, the
 * display-name cache and the AI are excluded from serialization. The AI and display name are
 * rebuilt lazily on first read, while the officer mugshot and symbols must be loaded or assigned
 * again.
 */
using System;
using System.IO;
using ZalteVan.Application;
using ZalteVan.Controllers.Reports.Observers;
using ZalteVan.ModelSpace.AI;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.ModelSpace.Map;
using ZalteVan.ViewSpace;
using ZalteVan.ViewSpace.Models3d;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZalteVan.ModelSpace.Players {
  [Serializable, System.Diagnostics.DebuggerDisplay("Name = {Name}")]
  public class Player : ISpaceSounder {
    public PlayerName Name;

    [NonSerialized]
    private string m_DisplayName;

    public TeamName TeamName;
    public TeamName EnemyTeamName;

    ///<summary>
    /// For announcing a change in the leadership, as in a Banzai Go. Will be used for any opponent-neutral
    /// postfix, such as "Command."
    ///</summary>
    public string Adjective;

    [NonSerialized]
    public Texture2D OfficerMugshot;

    [NonSerialized]
    private PlayerAI m_AI;

    public int SkipActivation;
    [NonSerialized]
    private Texture2D m_Symbol;
    [NonSerialized]
    private Texture2D m_SmallSymbol;


    /// <summary>
    /// Player's name (such as "Germans" or "Russians"
    /// </summary>
    public string DisplayName {
      get {
        if (m_DisplayName == null) {
          // Any Name other than Germans, NoPlayer included, gets the Russian text; the result is
          // cached after the first read.
          m_DisplayName = (Name == PlayerName.Germans) ? Properties.Resources.Player_DisplayName_Germans : Properties.Resources.Player_DisplayName_Russians;
        }
        return m_DisplayName;
      }
    }

    /// <summary>
    /// Maps each PlayerName to a tint; any other value throws ArgumentOutOfRangeException.
    /// </summary>
    public Color Color {
      get {
        switch (Name) {
          case PlayerName.NoPlayer:
            return Color.White;
          case PlayerName.Germans:
            return Color.LightGray;
          case PlayerName.Russians:
            return Color.Red;
          default:
            throw new ArgumentOutOfRangeException();
        }
      }
    }

    /// <summary>
    /// Is this a human player or an automated player?
    /// </summary>
    public bool IsComputer { get; set; }
    /// <summary>
    /// The constructor defaults a player to human and local.
    /// </summary>
    public bool IsLocal { get; set; } // Lead machine (human) controls this player

    public bool IsHuman {
      get { return !IsComputer; }
    }

    public bool IsHumanAndLocal {
      get { return IsHuman && IsLocal; }
    }

    public bool IsNonLocalHuman {
      get { return IsHuman && !IsLocal; }
    }

    /// <summary>
    /// Manager that handles game play.
    /// </summary>
    public PlayerAI AI {
      // Recreates the AI after deserialization, when m_AI is null.
      get { return m_AI ?? (m_AI = new PlayerAI(this)); }
      private set { m_AI = value; }
    }

    /// <summary>
    /// If this player is automated, this determines whether the automated player should pass through the
    /// ENTIRE turn, instead of calculating actions for each phase.
    /// </summary>
    public bool PassEntireTurn {
      get; set;
    }

    /// <summary>
    /// The custom folder is checked first, so a custom file overrides a standard file of the same
    /// name. If neither exists, the method returns false and leaves OfficerMugshot as it was.
    /// </summary>
    public bool LoadOfficerMugshot(string name, GraphicsDevice device) {
      string custompath = Path.Combine(AppPath.CustomMugshotPath, name);
      string stdpath = Path.Combine(AppPath.StandardMugshotPath, name);
      if (File.Exists(custompath)) {
        OfficerMugshot = (Texture2D)Texture.FromFile(device, custompath);
        return true;
      }
      if (File.Exists(stdpath)) {
        OfficerMugshot = (Texture2D)Texture.FromFile(device, stdpath);
        return true;
      }
      return false;
    }


    /// <summary>
    /// Returns false whenever a different active player is a local human. Otherwise it returns true
    /// only if this player is a local human. For example, a local human German gets true while a
    /// computer-run Russian is active, and false while a local human Russian is active.
    /// </summary>
    public bool HasHumanVisibleSight(Player activePlayer) {
      if (activePlayer != null
        && activePlayer.Name != Name) {
        if (activePlayer.IsHuman && activePlayer.IsLocal) {
          return false;
        }
      }
      return IsHuman && IsLocal;
    }




    public Texture2D Symbol {
      get
      {return m_Symbol;}
      set
      {
        m_Symbol = value;
      }
    }

    public Texture2D SmallSymbol {
      get
      {
        return m_SmallSymbol;
      }
      set
      {
        m_SmallSymbol = value;
      }
    }

    #region 3D Drawing.

    public Player() {
      this.IsComputer = false;
      this.IsLocal = true;
        AI = new PlayerAI(this);
    }

    /// <summary>
    /// Lets a Player be passed wherever a PlayerName is expected; null maps to NoPlayer.
    /// </summary>
    public static implicit operator PlayerName(Player p) {
      return (p != null) ? p.Name : PlayerName.NoPlayer;
    }





    public void DrawSymbol(bool active, SpriteBatch spriteBatch)
    {
        // Drawn at the origin, full colour when active and dark grey otherwise; Symbol must be set
        // first.
        spriteBatch.Draw(Symbol, new Vector2(0, 0), active?Color.White:Color.DarkGray);
    }
    public void DrawSymbol(bool active, SpriteBatch spriteBatch, Vector2 pos)
    {
        spriteBatch.Draw(Symbol, pos, active?Color.White:Color.DarkGray);
    }
    public void Draw(bool active, Context context, GameTime gameTime, GraphicsDevice device, SpriteBatch spriteBatch)
    {
        DrawSymbol(active, spriteBatch);
        int boxHeight = Symbol.Height;

        boxHeight += 30;
        boxHeight += 30; // End turn text height + "Hex Movement left".
    }
    #endregion
    #region ISpaceSounder Members

    /// <summary>
    /// The player has no world position to give a sound.
    /// </summary>
    public Vector3? GetPosition() {
      return null;
    }

    public string GetSoundBankName() {
      // NoPlayer has no sound bank; values outside the three names throw.
      switch (Name) {
        case PlayerName.NoPlayer:
          return null;
        case PlayerName.Germans:
          return "Germans";
        case PlayerName.Russians:
          return "Russians";
        default:
          throw new ArgumentOutOfRangeException();
      }
    }

    #endregion
  }
}
