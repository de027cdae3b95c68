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
        IList<T> CurrentPage { get; }

        IDictionary<string, object> AdditionalData { get; set; }
    }

    /// <summary>
    /// A collection page backed by a list.
    /// </summary>
    public class CollectionPage<T> : List<T>, ICollectionPage<T>
    {
        public CollectionPage()
        {
        }

        public IList<T> CurrentPage => this;

        public IDictionary<string, object> AdditionalData { get; set; }
    }
}
