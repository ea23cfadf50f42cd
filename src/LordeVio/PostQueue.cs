/*
 * Holds the pending event and identity-link posts in a list, oldest first. The whole list is
 * rewritten to a file after each change, so a new tracker rebuilds the queue from that file. The
 * tracker reads the head with Peek, removes a post only after a successful reply, and clears
 * everything when consent is denied.
 */
using System.Collections.Generic;
using System.Linq;

namespace LordeVio
{
    /// <summary>
    /// The posts waiting to be sent, in order, kept in the storage path so that they outlive a restart
    /// </summary>
    class PostQueue
    {
        private Tracker thisTracker;
        private List<Post> posts = new List<Post>();

        internal PostQueue(Tracker parentTracker)
        {
            thisTracker = parentTracker;
            DataMap savedQueue = new DataMap(Util.File.ReadText(FileName, false));
            // Each saved post is a dictionary under "PostQueue". It is turned back into JSON text
            // to rebuild a Post with its "_action" and "_url".
            foreach (object savedPost in savedQueue.Get("PostQueue", new object[0]))
            {
                posts.Add(new Post(Util.Json.DictionaryToString((Dictionary<string, object>)savedPost)));
            }
        }

        private string FileName
        {
            get
            {
                // The file name is prefixed with the tracker's storageID value, or with nothing
                // when that is unset.
                return thisTracker.values.Get("storageID", "") + "valnolorPostQueue.txt";
            }
        }

        internal Post Peek()
        {
            // Returns null on an empty queue, which NextPost passes on to mean there is nothing to
            // send.
            return posts.FirstOrDefault();
        }

        internal void Add(Post post)
        {
            posts.Add(post);
            Save();
        }

        internal void Remove(Post post)
        {
            // The file is rewritten only when the post was actually in the list.
            if (posts.Remove(post))
            {
                Save();
            }
        }

        internal void Clear()
        {
            if (posts.Count > 0)
            {
                Tracker.Log("Dropping " + posts.Count + " queued posts", LogLevel.debug);
                posts.Clear();
                Save();
            }
        }

        internal void Save()
        {
            DataMap savedQueue = new DataMap();
            savedQueue.Set("PostQueue", posts.Select(post => post.GetDictionary()).ToArray<object>(), true, true);
            Util.File.WriteText(FileName, savedQueue.Stringify());
        }
    }
}
