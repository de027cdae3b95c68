// Stand-in for the Lotus Domino COM library's document (Domino.NotesDocument): only the members this
// project uses, with the document's items kept in a dictionary.
using System;
using System.Collections.Generic;

namespace Domino
{
    /// <summary>
    /// A Notes document: named items, each holding an array of values.
    /// </summary>
    public class NotesDocument
    {
        public DateTime Created { get; set; }

        public DateTime LastModified { get; set; }

        /// <summary>
        /// The document's items: item name to its values.
        /// </summary>
        public Dictionary<string, object[]> Items { get; set; } = new Dictionary<string, object[]>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The values of an item as an object[]; an item the document lacks gives one empty string.
        /// </summary>
        public object GetItemValue(string Name)
        {
            object[] Values;
            if (this.Items != null && this.Items.TryGetValue(Name, out Values) && Values != null)
            {
                return Values;
            }
            return new object[] { string.Empty };
        }
    }
}
