/*
 * Holds one forum record as string auto-properties, so even counts such as Topics, Posts, Views
 * and Replies and the last-post date stay unparsed text; the type is marked serializable and has
 * no logic.
 */
namespace NetworkGame.LobbyAndForum
{
    [System.Serializable]
    public class ForumInfo
    {
        public string ID { get; set; }
        public string Status { get; set; }
        public string Type { get; set; }
        public string Name { get; set; }
        public string Poster { get; set; }
        public string Description { get; set; }
        public string Topics { get; set; }
        public string Posts { get; set; }
        public string LastPostDate { get; set; }
        public string LastPostUser { get; set; }
        public string Views { get; set; }
        public string Replies { get; set; }
        public string URL { get; set; }
    }
}
