using ZalteVan.Controllers.Reports.Observers;
using ZalteVan.ModelSpace.GameOptions;
using ZalteVan.ModelSpace.Players;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace ZalteVan.ViewSpace.Audio
{
    /// <summary>
    /// Plays one music cue at a time from the Music sound bank: the victory music of the winning
    /// team, else the setup music on the setup screen, else the menu music while no game is being
    /// played. Any other cue it started is stopped.
    /// </summary>
    public class MusicManager
    {
        private const string SoundBank = "Music";
        private static readonly string[] Cues = { "MenuMusic", "SetupMusic", "AxisVictoryMusic", "AlliesVictoryMusic" };

        public bool IsPlayingMusic { get; set; }
        public bool IsOnSetupScreen { get; set; }
        public TeamName? VictoryTeam { get; set; }

        private bool Loaded;

        public void LoadContent(ContentManager content)
        {
            Loaded = true;
        }

        public void Update(GameTime gameTime)
        {
            if (!Loaded)
                return;
            string cue = VictoryTeam.HasValue ? VictoryTeam.Value + "VictoryMusic"
                         : IsOnSetupScreen ? "SetupMusic"
                         : IsPlayingMusic ? null : "MenuMusic";
            foreach (string other in Cues)
                if (other != cue && AudioCentral.IsPlayingCue(SoundBank, other))
                    AudioCentral.StopCue(SoundBank, other);
            if (cue != null)
                AudioCentral.PlayCueIfNew(SoundBank, cue, OptionManager.Instance.MusicVolume() * 100);
        }
    }
}
