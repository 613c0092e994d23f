/*
 * One firefight a host can offer: its category (the scenario folder), its display name and its
 * file name relative to the scenario folder.
 */
namespace NetworkGame
{
	public class DirectoryAndFirefight
	{
		public string Category { get; private set; }
		public string Firefight { get; private set; }
		public string Filename { get; private set; }

		public DirectoryAndFirefight(string category, string firefight, string filename)
		{
			Category = category;
			Firefight = firefight;
			Filename = filename;
		}
	}
}
