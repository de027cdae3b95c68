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
    /// Exchange helpers; none is needed by the code here.
    /// </summary>
    public static class EWSHelper
    {
    }
}
