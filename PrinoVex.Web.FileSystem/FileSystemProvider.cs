using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using PrinoVex.Web.Common;

namespace PrinoVex.Web.FileSystem
{
    /// <summary>
    /// What the four file system providers share. A category's files go under
    /// &lt;Folder&gt;/&lt;user&gt;/&lt;Category&gt;; source folders become directories there, and
    /// &lt;Folder&gt;/&lt;user&gt;/&lt;Category&gt;.index.json maps each written folder's ID to its
    /// directory, so items find their folder by ParentItemID. Items are listed as the files
    /// there; folders are not listed.
    /// </summary>
    public abstract class FileSystemProvider<T> : ProviderBase<T> where T : ProviderItem
    {
        /// <summary>
        /// Serialises name choice, file creation and the index for every user, since one user's
        /// providers are shared by concurrent batches.
        /// </summary>
        private static readonly object WriteLock = new object();

        private readonly string Category;

        protected FileSystemProvider(string Category)
        {
            this.Category = Category;
        }

        private string IndexFile
        {
            get { return Path.Combine(this.Authenticator.Folder, this.UserEmailID, this.Category + ".index.json"); }
        }

        /// <summary>
        /// An item per file under the category's directory, its size the file's length.
        /// </summary>
        public override IPageIterator<T> Read(ProviderQuery ProviderQuery)
        {
            string Top = this.FullPath("");
            return PageIterator<T>.Of(() => Directory.Exists(Top) ? Directory.GetFiles(Top, "*", SearchOption.AllDirectories).Select(this.ReadFile) : Enumerable.Empty<T>(), ProviderQuery.PageSize);
        }

        /// <summary>
        /// The file as an item: its ID as Write gives it, its name, size and last write time.
        /// </summary>
        protected T ReadFile(string FilePath)
        {
            FileInfo Info = new FileInfo(FilePath);
            T Item = (T)Activator.CreateInstance(typeof(T), this.UserEmailID, null);
            Item.ItemID = this.Category + "/" + Path.GetRelativePath(this.FullPath(""), FilePath).Replace(Path.DirectorySeparatorChar, '/');
            Item.ItemName = Info.Name;
            Item.SizeEstimate = Info.Length;
            Item.ItemDateTime = Info.LastWriteTime;
            return Item;
        }

        /// <summary>
        /// Not supported: nothing lists a destination's folders.
        /// </summary>
        public override IPageIterator<FolderItem> ReadFolders(ProviderQuery ProviderQuery)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Creates the folder's directory in its parent's and returns the folder with the ItemID it
        /// was given (the source ID), by which its items name it; a folder written before keeps its
        /// directory.
        /// </summary>
        public override FolderItem WriteFolder(FolderItem FolderItem)
        {
            return this.Locked(() =>
            {
                Dictionary<string, string> Index = this.ReadIndex();
                if (!Index.TryGetValue(FolderItem.ItemID, out string Folder) || !Directory.Exists(this.FullPath(Folder)))
                {
                    Folder = this.NewName(this.Resolve(FolderItem.ParentItemID), FolderItem.ItemName);
                    Directory.CreateDirectory(this.FullPath(Folder));
                    Index[FolderItem.ItemID] = Folder;
                    File.WriteAllText(this.IndexFile, JsonConvert.SerializeObject(Index));
                }
                return new FolderItem(this.UserEmailID)
                {
                    ItemID = FolderItem.ItemID,
                    ParentItemID = FolderItem.ParentItemID,
                    ItemName = Folder.Substring(Folder.LastIndexOf('/') + 1),
                    FolderType = FolderItem.FolderType
                };
            });
        }

        /// <summary>
        /// Runs a write under the lock; a failure becomes a ProviderException.
        /// </summary>
        protected TResult Locked<TResult>(Func<TResult> Write)
        {
            try
            {
                lock (WriteLock)
                {
                    return Write();
                }
            }
            catch (Exception ex) when (!(ex is ProviderException))
            {
                throw new ProviderException("File system write failed", new Error(ErrorCode.DestinationWriteFailed, ex));
            }
        }

        /// <summary>
        /// Writes the text as a new file named Name in the directory of the folder ParentItemID and
        /// gives its ID: its path under the user's folder, '/'-separated.
        /// </summary>
        protected string WriteFile(string ParentItemID, string Name, string Text)
        {
            string FileName = this.NewName(this.Resolve(ParentItemID), Name);
            Directory.CreateDirectory(Path.GetDirectoryName(this.FullPath(FileName)));
            File.WriteAllText(this.FullPath(FileName), Text);
            return this.Category + "/" + FileName;
        }

        /// <summary>
        /// The directory, relative to the category's, of the folder written with that ID; the
        /// category's top for "ROOT", null or a folder not written.
        /// </summary>
        protected string Resolve(string ParentItemID)
        {
            return ParentItemID != null && this.ReadIndex().TryGetValue(ParentItemID, out string Folder) ? Folder : "";
        }

        /// <summary>
        /// The full path of a path relative to the category's directory.
        /// </summary>
        protected string FullPath(string RelativePath)
        {
            return Path.Combine(this.Authenticator.Folder, this.UserEmailID, this.Category, RelativePath.Replace('/', Path.DirectorySeparatorChar));
        }

        /// <summary>
        /// The full path of an item by its ID.
        /// </summary>
        protected string ItemPath(string ItemID)
        {
            return this.FullPath(ItemID.Substring(this.Category.Length + 1));
        }

        /// <summary>
        /// A free path for Name in Folder: a '\' in Name makes sub-directories, and a name taken in
        /// its directory gets a counter ("a.txt", "a (2).txt").
        /// </summary>
        private string NewName(string Folder, string Name)
        {
            string[] Parts = Folder.Split('/').Concat(Name.Split('\\')).Where(P => P != "").ToArray();
            string Candidate = string.Join("/", Parts);
            for (int Counter = 2; File.Exists(this.FullPath(Candidate)) || Directory.Exists(this.FullPath(Candidate)); Counter++)
            {
                Candidate = string.Join("/", Parts.Take(Parts.Length - 1).Append(Helper.PrepareFileFolderNameWithCounter(Parts.Last(), Counter)));
            }
            return Candidate;
        }

        private Dictionary<string, string> ReadIndex()
        {
            return File.Exists(this.IndexFile) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(this.IndexFile)) : new Dictionary<string, string>();
        }
    }
}
