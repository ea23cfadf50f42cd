namespace LordeVio
{
    /// <summary>
    /// One request waiting to be sent: "_action" and "_url" say where it goes, the other keys are its payload
    /// </summary>
    sealed class Post : DataMap
    {
        public Post(string action, string url)
        {
            Set("_action", action, true, true);
            Set("_url", url, true, true);
            Set("action", action, true, true);
        }

        public Post(string savedPost) : base(savedPost)
        {
        }
    }
}
