/*
 * Identifies one user to the routing server: an integer id, compared by value. Zero means broadcast.
 */
namespace NetworkGame
{
	public class Suid
	{
		public static readonly Suid Zero = new Suid(0);

		public int Id { get; set; }

		public Suid()
		{
			// NOTE: Needed for JSON deserialization
		}

		public Suid(int id)
		{
			Id = id;
		}

		public static bool operator ==(Suid a, Suid b)
		{
			return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
		}

		public static bool operator !=(Suid a, Suid b)
		{
			return !(a == b);
		}

		public override bool Equals(object obj)
		{
			var other = obj as Suid;
			return !ReferenceEquals(other, null) && other.Id == Id;
		}

		public override int GetHashCode()
		{
			return Id;
		}

		public override string ToString()
		{
			return Id.ToString();
		}
	}
}
