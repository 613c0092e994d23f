/*
 * An IP address and a port, compared by value (copies arrive through JSON and key dictionaries).
 */
namespace NetworkGame
{
	public class AddressAndPort
	{
		public string Address { get; set; }
		public int Port { get; set; }

		public AddressAndPort()
		{
			// NOTE: Needed for JSON deserialization
		}

		public AddressAndPort(string address, int port)
		{
			Address = address;
			Port = port;
		}

		public static bool operator ==(AddressAndPort a, AddressAndPort b)
		{
			return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
		}

		public static bool operator !=(AddressAndPort a, AddressAndPort b)
		{
			return !(a == b);
		}

		public override bool Equals(object obj)
		{
			var other = obj as AddressAndPort;
			return !ReferenceEquals(other, null) && other.Address == Address && other.Port == Port;
		}

		public override int GetHashCode()
		{
			return (Address ?? "").GetHashCode() ^ Port;
		}

		public override string ToString()
		{
			return Address + ":" + Port;
		}
	}
}
