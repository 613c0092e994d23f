/*
 * Owns the two sides of a game: a German player on Axis and a Russian player on Allies, created in
 * that order with symbol textures loaded through the ContentManager. Textures are loaded again by
 * RestoreAfterOpening after the object is read back. List order drives turn order in the
 * next-player helpers, and team names decide who is an enemy. Lookups by name, by name string or
 * by index return players, and the single-human and single-computer queries return null unless
 * exactly one player matches.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.Properties;
using ZalteVan.DORVADEX;
using ZalteVan.DORVADEX.RandomNumbers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;


namespace ZalteVan.ModelSpace.Players
{
    [Serializable]
    public class PlayerManager
    {
        /// <summary>
        /// Germans are at index 0 and Russians at index 1; GetNextPlayer and the indexer by int
        /// depend on this order.
        /// </summary>
        readonly List<Player> Players;
        readonly List<TeamName> m_TeamNames;

        /// <summary>
        /// Wraps the list so callers cannot add or remove players, but the Player objects
        /// themselves stay mutable.
        /// </summary>
        public ReadOnlyCollection<Player> PlayerList { get { return Players.AsReadOnly(); } }

        public ReadOnlyCollection<TeamName> TeamNames { get{ return m_TeamNames.AsReadOnly();}}


        public PlayerManager(ContentManager content)
        {
            Players = new List<Player>();
            var germanPlayer = new Player
            {
                Name = PlayerName.Germans,
                TeamName = TeamName.Axis,
                EnemyTeamName = TeamName.Allies,
                Adjective = Resources.PlayerManager_PlayerManager_German
            };
            var russianPlayer = new Player
            {
                Name = PlayerName.Russians,
                TeamName = TeamName.Allies,
                EnemyTeamName = TeamName.Axis,
                Adjective = Resources.PlayerManager_PlayerManager_Russian
            };
            germanPlayer.Symbol = content.Load<Texture2D>("Textures\\Players\\GermanPlayer");
            russianPlayer.Symbol = content.Load<Texture2D>("Textures\\Players\\RussianPlayer");
            germanPlayer.SmallSymbol = content.Load<Texture2D>("Textures\\Players\\GermanPlayerSmall");
            russianPlayer.SmallSymbol = content.Load<Texture2D>("Textures\\Players\\RussianPlayerSmall");
            Players.Add(germanPlayer);
            Players.Add(russianPlayer);

            m_TeamNames = new List<TeamName>()
                {    
                    TeamName.Axis, 
                    TeamName.Allies
                };
        }

        /// <summary>
        /// Matches players by Name, so every player named Germans or Russians gets both symbols; a
        /// player with any other name is left without textures.
        /// </summary>
        public void RestoreAfterOpening(ContentManager content)
        {
            // Recover stuff that cannot be serialized
            foreach (var germanPlayer in Players.Where(x => x.Name == PlayerName.Germans))
            {
                germanPlayer.Symbol = content.Load<Texture2D>("Textures\\Players\\GermanPlayer");
                germanPlayer.SmallSymbol = content.Load<Texture2D>("Textures\\Players\\GermanPlayerSmall");
            }
            foreach (var russianPlayer in Players.Where(x => x.Name == PlayerName.Russians))
            {
                russianPlayer.Symbol = content.Load<Texture2D>("Textures\\Players\\RussianPlayer");
                russianPlayer.SmallSymbol = content.Load<Texture2D>("Textures\\Players\\RussianPlayerSmall");
            }
        }
       
        /// <summary>
        /// True only when the team names differ, so two players on the same team, or one player
        /// compared with itself, are not enemies.
        /// </summary>
        public bool AreEnemies(Player a, Player b)
        {
            return a.TeamName != b.TeamName;
        }

        public bool AreEnemies(Piece a, Piece b)
        {
            return AreEnemies(a.TeamName, b.TeamName);
        }
        /// <summary>
        /// Returns a name only when exactly one player has IsHuman set; with zero or two humans it
        /// returns null.
        /// </summary>
        public PlayerName? GetHumanPlayerInHumanVsAIGame()
        {
            int count = 0;
            PlayerName? humanPlayer = null;
            foreach (var player in PlayerList)
            {
                if (player.IsHuman)
                {
                    count++;
                    humanPlayer = player.Name;
                }
            }  
            if (count != 1)
                return null;
            return humanPlayer;
            
        }
 
        public bool AreEnemies(TeamName a, TeamName b)
        {
            return a != b;
        }

        /// <summary>
        /// Reads every value of the TeamName enum rather than m_TeamNames, so each enum member
        /// other than the given one counts as an enemy team.
        /// </summary>
        public IEnumerable<TeamName> GetEnemyTeams(TeamName teamName)
        {
            return ((TeamName[]) Enum.GetValues(typeof (TeamName))).AsEnumerable().Where(t => AreEnemies(teamName, t));
        }

        // Implementation for the GetEnumerator method.
        public System.Collections.Generic.IEnumerator<Player> GetEnumerator()
        {
            return Players.GetEnumerator();
        }

        public IEnumerable<Player> GetEnumerable()
        {
            return Players;
        }

        public Player this[PlayerName index]
        {
            // Find returns null when no player has that name.
            get { return Players.Find(x => x.Name == index); }
        }

        public Player this[string index]
        {
            // Compares against the enum's ToString text exactly, so "germans" finds nothing and
            // returns null.
            get { return Players.Find(x => x.Name.ToString() == index); }
        }

        public Player this[int index]
        {
            get { return Players[index]; }
        }

        /// <summary>
        /// The loop stops before the last player, so the last player or an unknown name wraps to
        /// index 0. Example: Germans gives Russians, and Russians gives Germans.
        /// </summary>
        public Player GetNextPlayer(PlayerName currentPlayerName)
        {
            for (int i = 0; i < Players.Count - 1; i++)
            {
                if (Players[i].Name == currentPlayerName)
                    return Players[i + 1];
            }
            return Players[0];
        }

        /// <summary>
        /// Same scan as GetNextPlayer, but the last player or an unknown name yields null instead
        /// of wrapping.
        /// </summary>
        public Player GetNextPlayerOrEnd(PlayerName currentPlayerName)
        {
            for (int i = 0; i < Players.Count - 1; i++)
            {
                if (Players[i].Name == currentPlayerName)
                    return Players[i + 1];
            }
            return null;
        }
        
        /// <summary>
        /// Behaves the same as GetNextPlayerOrEnd.
        /// </summary>
        public Player GetNextPlayerThenEnd(PlayerName currentPlayerName)
        {
            for (int i = 0; i < Players.Count - 1; i++)
            {
                if (Players[i].Name == currentPlayerName)
                    return Players[i + 1];
            }
            return null;
        }
        public Player GetOnlyHumanPlayer()
        {
            Player ret = null;
            int count = 0;
            foreach (var player in Players)
            {
                if (player.IsHuman == true)
                {
                    count++;
                    ret = player;
                }
            }
            if (count != 1)
                return null;
            return ret;
        }
        
        /// <summary>
        /// Mirrors GetOnlyHumanPlayer but tests IsComputer, returning null unless exactly one
        /// player matches.
        /// </summary>
        public Player GetOnlyComputerPlayer()
        {
            Player ret = null;
            int count = 0;
            foreach (var player in Players)
            {
                if (player.IsComputer == true)
                {
                    count++;
                    ret = player;
                }
            }
            if (count != 1)
                return null;
            return ret;
        }

        public bool DoesTeamHaveALocalHumanPlayer(TeamName teamName)
        {
            // All three must hold: same team, IsLocal and IsHuman.
            return Players.Any(p => p.TeamName == teamName && p.IsLocal && p.IsHuman);
        }

        /// <summary>
        /// Returns null when the team has no players; otherwise GetSingleRandom picks from the list
        /// using FluffyRandGen.GetRandom().
        /// </summary>
        public Player GetRandomPlayerForTeam(TeamName teamName)
        {
            var teamPeople = Players.Where(p => p.TeamName == teamName);
            if (teamPeople.Count() > 0)
            {
                var list = teamPeople.ToList();
                return list.GetSingleRandom(FluffyRandGen.GetRandom());
            }
            return null;
        }
    }
}
