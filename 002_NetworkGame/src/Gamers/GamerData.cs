/*
 * Plain data holder for one gamer: name, nation played, handicap and the time of the last ping.
 */
namespace NetworkGame.Gamers
{
    using System;

    public class GamerData
    {
        #region Properties

        public String GamerName { get; set; }
        public String PlayingNationName { get; set; }
        public Int32 Handicap { get; set; }
        public DateTime LastPing { get; set; }

        #endregion Properties
    }
}
