/*
 * Plain [Serializable] data holders: TopicInfoJson keeps every field of one forum topic as a
 * string, and ViewForumJson groups four LobbyAndForum.ForumInfo references.
 */
using System;

namespace NetworkGame.DataObjects
{
  [Serializable]
  public class TopicInfoJson
  {
    public string ID;
    public string Status;
    public string Type;
    public string Name;
    public string Poster;
    public string PostDate;
    public string Text;
    public string URL;

    public TopicInfoJson()
    {
    }
  }

  [Serializable]
  public class ViewForumJson
  {
    public LobbyAndForum.ForumInfo This;
    public LobbyAndForum.ForumInfo Parent;
    public LobbyAndForum.ForumInfo Forum;
    public LobbyAndForum.ForumInfo Topic;
  }
}
