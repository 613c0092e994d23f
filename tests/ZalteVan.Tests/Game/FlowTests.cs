/*
 * Exercises control flow without the game window: keyboard presses with and without Shift and
 * Control, the scene state machine's switch, push and pop commands over a hand-filled state table,
 * and a chat packet sent over a loopback TCP session and echoed back to the receiver. The network
 * test touches static state (the client session, the parser list, the chat subject), so its
 * finally block closes the session and takes the receiver off the list. ReadPacket gathers the
 * peer's bytes until one whole named packet has arrived.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using NetworkGame;
using NetworkGame.Packets;
using ZalteVan.Controllers.GameStates.Machine;
using ZalteVan.Controllers.Network;
using ZalteVan.DORVADEX.Keyboards;
using ZalteVan.ModelSpace.Command;
using Xunit;

namespace ZalteVan.Tests
{
	public class FlowTests
	{
		[Fact]
		public void KeyboardManagerFiresOncePerPressWithExactModifiers()
		{
			// Three actions share the Delete key: no modifier, Shift only, and Shift with Control;
			// the last adds its two tokens each time it fires.
			int plain = 0, shifted = 0, both = 0;
			var keys = new KeyboardManager();
			keys.Add(new PressAction(Keys.Delete, () => plain++));
			var shiftCommand = new NoCommand();
			shiftCommand.AddExecutor(() => shifted++);
			keys.Add(new PressAction(Keys.Delete, true, false, shiftCommand));
			keys.Add(new PressAction(Keys.Delete, (tokens) => both += tokens.Length, new[] { "a", "b" }) { shift = true, control = true });
			var none = new KeyboardState();
			var delete = new KeyboardState(Keys.Delete);

			// Update takes the current keyboard state, then the previous one: Delete newly down
			// fires the plain action once, and Delete held in both fires nothing more.
			keys.Update(new GameTime(), delete, none);
			keys.Update(new GameTime(), delete, delete);
			Assert.Equal(new[] { 1, 0, 0 }, new[] { plain, shifted, both });

			// Delete newly down with LeftShift fires only the Shift action; then with RightShift
			// and LeftControl only the Shift-and-Control one, adding 2, so either Shift key
			// counts.
			keys.Update(new GameTime(), new KeyboardState(Keys.Delete, Keys.LeftShift), new KeyboardState(Keys.LeftShift));
			keys.Update(new GameTime(), new KeyboardState(Keys.Delete, Keys.RightShift, Keys.LeftControl), none);
			Assert.Equal(new[] { 1, 1, 2 }, new[] { plain, shifted, both });
		}

		/// <summary>
		/// Counts SwitchTo and Refresh calls so the test can see which one the machine made on each
		/// state.
		/// </summary>
		private class CountingState : GameSceneState
		{
			public int Switched, Refreshed;
			public CountingState() : base(null, null, null, 0) { }
			public override void SwitchTo() { Switched++; }
			public override void Refresh() { Refreshed++; }
		}

		[Fact]
		public void MachineSwitchesPushesAndPopsByTheStateIds()
		{
			// Uninitialised objects skip the constructors; the machine gets only its state table
			// and an empty stack.
			var turnSetup = (CountingState)FormatterServices.GetUninitializedObject(typeof(CountingState));
			var commandQueue = (CountingState)FormatterServices.GetUninitializedObject(typeof(CountingState));
			var machine = (GameSceneStateMachine)FormatterServices.GetUninitializedObject(typeof(GameSceneStateMachine));
			var dict = new Dictionary<int, GameSceneState>
				{
					{ (int)CohMachineFactory.States.TurnSetup, turnSetup },
					{ (int)GameSceneStateMachine.States.CommandQueue, commandQueue }
				};
			typeof(GameSceneStateMachine).GetField("StateDict", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(machine, dict);
			typeof(GameSceneStateMachine).GetField("StateStack", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(machine, new Stack<GameSceneState>());

			// Switching calls SwitchTo on TurnSetup, pushing calls it on CommandQueue and makes
			// that current, and popping returns to TurnSetup with Refresh rather than a second
			// SwitchTo, hence counts of 1, 1, 1.
			machine.SwitchCommand((int)CohMachineFactory.States.TurnSetup).Execute();
			machine.PushStateCommand((int)GameSceneStateMachine.States.CommandQueue).Execute();
			Assert.Same(commandQueue, machine.GameSceneState);
			machine.PopStateCommand().Execute();
			Assert.Same(turnSetup, machine.GameSceneState);
			Assert.Equal((int)CohMachineFactory.States.TurnSetup, machine.CurrentState);
			Assert.Equal(new[] { 1, 1, 1 }, new[] { turnSetup.Switched, turnSetup.Refreshed, commandQueue.Switched });
			// Victory has no entry in the table, so building the command already throws, before
			// any Execute.
			Assert.Throws<ArgumentException>(() => machine.SwitchCommand((int)CohMachineFactory.States.Victory));
		}

		[Fact]
		public void UserInterfaceSendsAPacketThatTheReceiverDispatchesToTheSameMethod()
		{
			var chat = new List<string>();
			UserInterface.ChatSubject.NotifyColor += (s, c) => chat.Add(s);
			// Port 0 lets the system pick a free port, read back below for the client.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			UserInterfaceReceiver receiver = null;
			try
			{
				NetworkFacade.Game.MakeUsAClient("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port, "tester", null, null);
				receiver = new UserInterfaceReceiver(null, null);
				using (var peer = listener.AcceptTcpClient())
				{
					// A five second timeout makes a lost packet fail the read rather than hang the
					// test.
					peer.ReceiveTimeout = 5000;
					var stream = peer.GetStream();
					new UserInterface(null, null).ChatString(new[] { "hello" });
					string packet = ReadPacket(stream, "ChatString");
					// The packet's third token holds the chat text.
					Assert.Equal("hello", Packet.Tokenize(packet)[2]);

					// Sends the same UTF-16 text back, so the receiver parses exactly what the
					// interface sent.
					var echo = Encoding.Unicode.GetBytes(packet);
					stream.Write(echo, 0, echo.Length);
					// Polls the receiver up to 100 times, 50 ms apart, until two chat entries have
					// arrived.
					for (int i = 0; i < 100 && chat.Count < 2; i++)
					{
						System.Threading.Thread.Sleep(50);
						receiver.Update();
					}
				}
				Assert.Equal(new[] { "hello", "hello" }, chat);
				// Parse answers false both for an unknown method name and for a packet this
				// receiver doesn't handle.
				Assert.False(receiver.Parse(new Packet("NotANetworkMethod", "1")));
				Assert.False(receiver.Parse(new Packet("ServerReady")));
			}
			finally
			{
				NetworkFacade.Game.CloseGame();
				listener.Stop();
				// the receiver subscribes itself to the facade for good; the other tests' sessions must not reach it
				((List<IPacketParser>)typeof(NetworkFacade.Game).GetField("_GameParserList", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Remove(receiver);
			}
		}

		/// <summary>
		/// Reads the peer's text (UTF-16, as sessions send it) until a whole packet naming the method has come.
		/// </summary>
		private static string ReadPacket(Stream stream, string method)
		{
			// One Read may return part of a packet or more than one, so text accumulates until the
			// method name with | and a later end marker are both present; the result runs from the
			// name through the marker.
			var text = new StringBuilder();
			var buffer = new byte[4096];
			while (true)
			{
				int n = stream.Read(buffer, 0, buffer.Length);
				// Zero bytes means the peer closed; failing here stops an endless loop.
				Assert.True(n > 0);
				text.Append(Encoding.Unicode.GetString(buffer, 0, n));
				string all = text.ToString();
				int start = all.IndexOf(method + "|");
				int end = start < 0 ? -1 : all.IndexOf(Packet.EndOfPacket, start);
				if (end >= 0)
					return all.Substring(start, end - start) + Packet.EndOfPacket;
			}
		}
	}
}
