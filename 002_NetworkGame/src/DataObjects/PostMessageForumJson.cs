/*
 * Serializable forum reply payload that pairs a topic id with text, with Action fixed to
 * TopicReply and Type to Normal.
 */
using System;

namespace NetworkGame.DataObjects
{
	[Serializable]
	public class PostMessageForumJson
	{
		public string TopicID;
		public string Text;
		public string Name;
		public readonly string Action = "TopicReply";
		public readonly string Type = "Normal";

		public PostMessageForumJson(string topicId, string text)
		{
			TopicID = topicId;
			Text = text;
		}
	}
}
