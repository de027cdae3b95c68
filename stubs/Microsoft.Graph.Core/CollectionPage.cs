// Stand-in for Microsoft.Graph.Core's collection pages (ICollectionPage<T>, CollectionPage<T>), the
// base of Graph 4.x's *CollectionPage model types: a list with the page's extra data.
using System.Collections.Generic;

namespace Microsoft.Graph
{
    /// <summary>
    /// One page of a collection.
    /// </summary>
    public interface ICollectionPage<T> : IList<T>
    {
        /// <summary>
        /// The items of this page.
        /// </summary>
        IList<T> CurrentPage { get; }

        /// <summary>
        /// Extra data that came with the page.
        /// </summary>
        IDictionary<string, object> AdditionalData { get; set; }
    }

    /// <summary>
    /// A collection page backed by a list.
    /// </summary>
    public class CollectionPage<T> : List<T>, ICollectionPage<T>
    {
        /// <summary>
        /// An empty page.
        /// </summary>
        public CollectionPage()
        {
        }

        /// <summary>
        /// The items of this page.
        /// </summary>
        public IList<T> CurrentPage => this;

        /// <summary>
        /// Extra data that came with the page.
        /// </summary>
        public IDictionary<string, object> AdditionalData { get; set; }
    }
}
