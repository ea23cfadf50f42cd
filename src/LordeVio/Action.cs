/*
 * Represents a named action as a data map, built from a name, a name plus one entry, or a Post.
 */
using JsonFx.Json;

namespace LordeVio
{
    sealed class Action : DataMap
    {
        public Post post;
        public string name;

        public Action(string name)
        {
            this.name = name;
        }
        public Action(string name, string key, object value)
        {
            this.name = name;
            Set(key, value, true, true);
        }

        public Action(Post post)
        {
            // Takes the name from the post's "_action" entry and falls back to an empty name when
            // it is missing.
            name = post.Get<string>("_action", "");
            this.post = post;
        }
    }
}
