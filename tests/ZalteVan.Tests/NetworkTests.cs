using NetworkGame;
using NetworkGame.LobbyAndForum;
using Xunit;

namespace ZalteVan.Tests
{
	public class NetworkTests
	{
		[Fact]
		public void GuyRoundTripsThroughJsonAndComparesByValue()
		{
			var guy = new Guy { Name = "bob", Suid = new Suid(7), AddressAndPort = new AddressAndPort("127.0.0.1", 1500) };
			bool ok;
			var maker = new JsonMaker<Guy>();
			var back = maker.Deserialize(maker.Serialize(guy), out ok);
			Assert.True(ok);
			Assert.True(back.Suid == guy.Suid);
			Assert.True(back.AddressAndPort == guy.AddressAndPort);
			Assert.False(back.Suid == Suid.Zero);
		}
	}
}
