/*
 * Holds three topic records, This, Parent and Post, for a serializable topic view.
 */
using System;
namespace NetworkGame.DataObjects {
    [Serializable]
    public class ViewTopicJson {
        public TopicInfoJson This;
        public TopicInfoJson Parent;
        public TopicInfoJson Post;
    }
}
