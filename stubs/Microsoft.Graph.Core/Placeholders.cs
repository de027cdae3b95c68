// Stand-in for Microsoft.Graph.Core's request and client interfaces. Graph 4.x model types name them
// (collection pages expose their next-page request, subscriptions implement the encryption
// interface), so they must load when a model type is loaded; this project sends no Graph request,
// so they are empty.

namespace Microsoft.Graph
{
    /// <summary>
    /// A Graph request; a placeholder here.
    /// </summary>
    public interface IBaseRequest
    {
    }

    /// <summary>
    /// A Graph client; a placeholder here.
    /// </summary>
    public interface IBaseClient
    {
    }

    /// <summary>
    /// A subscription with encrypted content; a placeholder here.
    /// </summary>
    public interface IEncryptableSubscription
    {
    }
}
