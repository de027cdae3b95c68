namespace PrinoVex.Web.Common
{
    /// <summary>
    /// What a facade needs to reach its accounts: a folder (a tenant or a file system), or a
    /// server with its port and password, and the users it names.
    /// </summary>
    public interface IAuthenticator
    {
        string Folder { get; }
        string Server { get; }
        int Port { get; }
        string Password { get; }
        string[] UserEmailIDs { get; }
    }

    public class Authenticator : IAuthenticator
    {
        public string Folder { get; set; }
        public string Server { get; set; }
        public int Port { get; set; }
        public string Password { get; set; }
        public string[] UserEmailIDs { get; set; }
    }

    /// <summary>
    /// Reads and writes one kind of item and its folders for one user.
    /// </summary>
    public interface IProvider<T>
    {
        void Initialize(string UserEmailID, IAuthenticator Authenticator);
        T Read(ProviderSelect ProviderSelect);
        IPageIterator<T> Read(ProviderQuery ProviderQuery);
        T Write(T Item);
        FolderItem ReadFolder(ProviderSelect ProviderSelect);
        IPageIterator<FolderItem> ReadFolders(ProviderQuery ProviderQuery);
        FolderItem WriteFolder(FolderItem FolderItem);
    }

    public interface IEmailProvider<T> : IProvider<T>
    {
    }

    public interface ICalendarProvider<T> : IProvider<T>
    {
    }

    public interface IContactProvider<T> : IProvider<T>
    {
    }

    public interface IDocumentProvider<T> : IProvider<T>
    {
        /// <summary>
        /// Reads the chunk at ChunkData.ChunkIndex; sets IsEOF on the item and the chunk at the end.
        /// </summary>
        bool ReadChunk(T Item, ref ChunkData ChunkData);
        /// <summary>
        /// Appends ChunkData.FileData to the document written before.
        /// </summary>
        bool WriteChunk(T Item, ref ChunkData ChunkData);
    }

    /// <summary>
    /// Defaults for a provider: a listing gives no items (a category the service does not have),
    /// and a read or write that no job reaches is not supported.
    /// </summary>
    public abstract class ProviderBase<T>
    {
        protected string UserEmailID { get; private set; }
        protected IAuthenticator Authenticator { get; private set; }

        public virtual void Initialize(string UserEmailID, IAuthenticator Authenticator)
        {
            this.UserEmailID = UserEmailID;
            this.Authenticator = Authenticator;
        }

        public virtual T Read(ProviderSelect ProviderSelect)
        {
            throw new System.NotSupportedException();
        }

        public virtual IPageIterator<T> Read(ProviderQuery ProviderQuery)
        {
            return PageIterator<T>.Of(System.Linq.Enumerable.Empty<T>, 0);
        }

        public virtual T Write(T Item)
        {
            throw new System.NotSupportedException();
        }

        public virtual FolderItem ReadFolder(ProviderSelect ProviderSelect)
        {
            throw new System.NotSupportedException();
        }

        public virtual IPageIterator<FolderItem> ReadFolders(ProviderQuery ProviderQuery)
        {
            return PageIterator<FolderItem>.Of(System.Linq.Enumerable.Empty<FolderItem>, 0);
        }

        public virtual FolderItem WriteFolder(FolderItem FolderItem)
        {
            throw new System.NotSupportedException();
        }

        public virtual bool ReadChunk(T Item, ref ChunkData ChunkData)
        {
            throw new System.NotSupportedException();
        }

        public virtual bool WriteChunk(T Item, ref ChunkData ChunkData)
        {
            throw new System.NotSupportedException();
        }
    }
}
