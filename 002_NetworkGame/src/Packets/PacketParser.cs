/*
 * Turns incoming text packets into game actions. Parse splits a packet with Packet.Tokenize and
 * looks up the first token in a command table filled by the constructor. The matching handler gets
 * all the tokens. Each handler checks the token count, drops packets that are too short, and
 * passes its arguments to NetworkFacade.Game. ServerCancel and ServerReady also raise events.
 */
using System;
using System.Collections.Generic;

namespace NetworkGame.Packets
{
  internal class PacketParser : IPacketParser
  {
    #region Delegates

    private delegate void ParsingPacket(string[] tokens);
    public delegate void ServerCanceling();
    public delegate void ServerReadying();

    #endregion

    #region Events

    public event ServerCanceling ServerCancelingHandler;
    public event ServerReadying ServerReadyingHandler;

    #endregion

    /// <summary>
    /// Keys use the default case-sensitive comparison, so "chat" does not match "Chat".
    /// </summary>
    private readonly Dictionary<string, ParsingPacket> ParsingDict = new Dictionary<string, ParsingPacket>();

    public PacketParser()
    {
      ParsingDict["Chat"] = Chat;
      ParsingDict["WillPlay"] = WillPlay;
      ParsingDict["WontPlay"] = WontPlay;
      ParsingDict["AddGamer"] = AddGamer;
      ParsingDict["ServerReady"] = ServerReady;
      ParsingDict["ServerCancel"] = ServerCancel;
      ParsingDict["SetScenarioName"] = SetScenarioName;
      ParsingDict["SetHandicap"] = SetHandicap;
    }

    private static void Chat(string[] tokens)
    {
      if (tokens.Length < 2)
      {
        return;
      }
      NetworkFacade.Game.InvokeGameMessageHandler(tokens[1] + Environment.NewLine);
    }

    private void SetScenarioName(string[] tokens)
    {
      if (tokens.Length < 2)
      {
        return;
      }
      NetworkFacade.Game.SetScenarioName(tokens[1]);
    }

    private void ServerCancel(string[] tokens)
    {
      NetworkFacade.Game.InvokeGameMessageHandler("Server has canceled the session." + Environment.NewLine);
      NetworkFacade.Game.CloseGame();
      // The event is raised without a null check, so a handler must be subscribed before a
      // ServerCancel packet arrives; the same applies to ServerReadyingHandler.
      ServerCancelingHandler();
    }

    private void ServerReady(string[] tokens)
    {
      NetworkFacade.Game.InvokeGameMessageHandler("Server is starting the game." + Environment.NewLine);
      ServerReadyingHandler();
    }

    /// <summary>
    /// Returns false when tokenizing yields nothing or the command is unknown, and true once a
    /// handler has run, even if that handler ignored the packet. For example, "SetHandicap", "Bob",
    /// "x" returns true but changes nothing, because "x" is not an integer.
    /// </summary>
    public bool Parse(string packet)
    {
      string[] returnTokens = Packet.Tokenize(packet);
      if (returnTokens == null || returnTokens.Length == 0 || returnTokens[0] == null)
      {
        return false;
      }
      ParsingPacket parsingDel;
      if (ParsingDict.TryGetValue(returnTokens[0], out parsingDel))
      {
        parsingDel(returnTokens);
        return true;
      }
      return false;
    }

    private static void WillPlay(string[] tokens)
    {
      if (tokens.Length < 3)
      {
        return;
      }
      // The second and third tokens are passed in that order; any extra tokens are ignored.
      NetworkFacade.Game.MakeGamerPlayNation(tokens[1], tokens[2]);
    }

    private static void WontPlay(string[] tokens)
    {
      if (tokens.Length < 2)
      {
        return;
      }
      NetworkFacade.Game.ClearGamerPlayNation(tokens[1]);
    }

    private static void SetHandicap(string[] tokens)
    {
      if (tokens.Length < 3)
      {
        return;
      }
      int handicap;
      // A handicap that is not an integer drops the packet without any message.
      if (!int.TryParse(tokens[2], out handicap))
      {
        return;
      }
      NetworkFacade.Game.SetHandicap(tokens[1], handicap);
    }

    private static void AddGamer(string[] tokens)
    {
      if (tokens.Length < 2)
      {
        return;
      }
      NetworkFacade.Game.AddGamer(tokens[1]);
    }
  }
}
