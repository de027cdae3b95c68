// Stand-in for the GData client library's base types (Google.GData.Client): only what this project
// uses; Entry is the base of the contacts library's Contact and Group.

namespace Google.GData.Client
{
    /// <summary>
    /// A feed entry with a title, a summary and content.
    /// </summary>
    public class Entry
    {
        public string Id { get; set; }

        public string Title { get; set; }

        public string Summary { get; set; }

        /// <summary>
        /// The entry's content (for a contact: its notes).
        /// </summary>
        public string Content { get; set; }
    }
}
