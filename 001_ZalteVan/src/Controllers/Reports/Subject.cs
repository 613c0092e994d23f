/*
 * Relays game reports, sounds and voice cues to subscribed handlers. Each public method raises one
 * event and does nothing for it when there are no subscribers. A texture slot uses its own event:
 * SetTexture hands a texture to its handlers, and every report except ReportNoWrap afterwards
 * passes null. A shown texture therefore lasts only until the next report.
 */
#region

using ZalteVan.Controllers.Reports.Observers;
using ZalteVan.ModelSpace.Players;
using Microsoft.Xna.Framework.Graphics;

#endregion

namespace ZalteVan.Controllers.Reports
{
    public class Subject
    {
        public delegate void Callback(string s);

        public delegate void CallbackColor(string s, Color color);

        public delegate void CallbackMsg(ObserverMsg s);

        public delegate void CallbackSound(ISpaceSounder sounder, string s);

        public delegate void CallbackVoice(Player player, string s);

        public delegate void CallbackVoiceName(PlayerName playerName, string s);

        /// <summary>
        /// Receives the texture to show, or null when a report clears it.
        /// </summary>
        public delegate void TextureSetting(Texture2D texture);

        public event Callback Notify;
        public event CallbackColor NotifyColor;
        public event CallbackColor NotifyColorNoWrap;
        public event CallbackMsg NotifyMsg;
        public event CallbackSound NotifySound;
        public event CallbackVoice NotifyVoice;
        public event CallbackVoiceName NotifyVoiceName;
        public event TextureSetting TextureSettingHandler;

        public void Report(string s)
        {
            if (this.Notify != null)
                this.Notify(s);
            this.ClearTexture();
        }


        public void Report(string s, Color color)
        {

            if (this.NotifyColor != null)
                this.NotifyColor(s, color);
            this.ClearTexture();
        }

        /// <summary>
        /// Unlike the other reports, this one leaves the current texture in place.
        /// </summary>
        public void ReportNoWrap(string s, Color color)
        {

            if (this.NotifyColorNoWrap != null)
                this.NotifyColorNoWrap(s, color);
        }

        public void Report(ObserverMsg m)
        {

            if (this.NotifyMsg != null)
                this.NotifyMsg(m);
            this.ClearTexture();
        }

        public void Report(ISpaceSounder sounder, string cueName)
        {

            if (this.NotifySound != null)
                this.NotifySound(sounder, cueName);
            this.ClearTexture();
        }

        public void Voice(Player player, string cueName)
        {

            if (this.NotifyVoice != null)
                this.NotifyVoice(player, cueName);
            this.ClearTexture();
        }

        public void Voice(PlayerName playerName, string cueName)
        {

            if (this.NotifyVoiceName != null)
                this.NotifyVoiceName(playerName, cueName);
            this.ClearTexture();
        }

        /// <summary>
        /// Runs after a report's event fires, so handlers see the message before the texture is
        /// removed.
        /// </summary>
        private void ClearTexture()
        {
            if (this.TextureSettingHandler != null)
            {
                this.TextureSettingHandler(null);
            }
        }

        /// <summary>
        /// With no handler subscribed the texture is dropped, not kept for later subscribers.
        /// </summary>
        public void SetTexture(Texture2D texture)
        {
            if (this.TextureSettingHandler != null)
            {
                this.TextureSettingHandler(texture);
            }
        }
    }
}
