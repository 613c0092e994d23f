/*
 * Builds a serializable forum request that creates a topic, with fixed Action and Type values and
 * the forum id, text and name supplied by the caller.
 */
using System;

namespace NetworkGame.DataObjects {
    [Serializable]
    public class NewTopicForumJson {
        public readonly string Action = "TopicNew";
        public readonly string Type = "Normal";
        public string ForumID;
        public string Text;
        public string Name;

        public NewTopicForumJson( string forumId, string text, string name) {
            ForumID = forumId;
            Text    = text;
            Name    = name;
        }
    }
}
