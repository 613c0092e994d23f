/*
 * Reuses the observer plumbing to turn notifications into positioned sound cues instead of
 * on-screen text. AddSubject subscribes to the sound and voice events, and voice cues play only
 * while the voiceover option is on. Plain text updates and drawing are overridden to do nothing.
 */
using ZalteVan.ModelSpace.GameOptions;
using ZalteVan.ModelSpace.Players;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZalteVan.Controllers.Reports.Observers
{
  /// <summary>
  /// Observer for just spatial sounds
  /// </summary>
  public class SoundObserver : GameObserver
  {
    public override void AddSubject(Subject sub)
    {
      if (sub == null) { return; }
      sub.Notify += Update;
      sub.NotifyMsg += Update;
      sub.NotifySound += Update;
      sub.NotifyVoice += SubOnNotifyVoice;
      sub.NotifyVoiceName += SubOnNotifyVoiceName;
    }

    private void SubOnNotifyVoiceName(PlayerName playerName, string s)
    {
      if (OptionManager.Instance.PlayVoiceovers())
      {
        Update(playerName, s);
      }
    }

    void SubOnNotifyVoice(Player player, string s)
    {
      if (OptionManager.Instance.PlayVoiceovers())
      {
        Update(player, s);
      }
    }

    /// <summary>
    /// Text messages are ignored, so nothing is added to the inherited lists from this path.
    /// </summary>
    public override void Update(string msg) { }

    public override void Update(ISpaceSounder spaceSounder, string cueName)
    {
      // Plays the cue from the sounder's own sound bank at the sounder's position.
      AudioCentral.PlayCue(spaceSounder.GetSoundBankName(), cueName, spaceSounder.GetPosition());
    }

    public override void Update(Player player, string cueName)
    {
      if (player == null) { return; }
      AudioCentral.PlayCue(player.GetSoundBankName(), cueName, player.GetPosition());
    }
    public override void Update(PlayerName playerName, string cueName)
    {
      // The player name doubles as the sound bank name, and a null position gives a non-positional
      // cue.
      AudioCentral.PlayCue(playerName.ToString(), cueName, default(Vector3?));
    }

    public override void Draw(GameTime gameTime, GraphicsDevice device, SpriteBatch batch)
    {
    }
  }
}
