/*
 * Declares lookups of gamer data by gamer or nation name, and records and reads the time of each
 * gamer's last ping.
 */
using System.Security.Cryptography;
using System;

namespace NetworkGame.Gamers
{
    public interface IGamerManager
    {
        void SetPing(string gamerName, DateTime time);
        DateTime? GetPing(string gamerName);
        TimeSpan? GetPingInterval(string gamerName);
        GamerData Find(string gamerName);
        GamerData FindNation(string nationName);
    }
}
