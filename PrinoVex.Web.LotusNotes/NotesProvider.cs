using System;
using System.Collections.Generic;
using System.Linq;
using Domino;
using Newtonsoft.Json;
using PrinoVex.Web.Common;
using Tenant;

namespace PrinoVex.Web.LotusNotes
{
    /// <summary>
    /// One kind of a user's Notes documents in the tenant stand-in (the Domino server): the
    /// folders of one collection (each a NotesDocument whose "$TITLE" is the folder name, under
    /// its parent folder) and the documents of another (each under its folder). Attachments of
    /// any document are kept in the collection "Attachments" under the document's ID: a
    /// NotesDocument whose "$FILE" is the file name, with the file as its content.
    /// </summary>
    public abstract class NotesProvider<T> : ProviderBase<T>
    {
        internal const string AttachmentCollection = "Attachments";

        private readonly string FolderCollection;
        private readonly FolderType FolderType;
        protected readonly string DocumentCollection;

        protected NotesProvider(string FolderCollection, FolderType FolderType, string DocumentCollection)
        {
            this.FolderCollection = FolderCollection;
            this.FolderType = FolderType;
            this.DocumentCollection = DocumentCollection;
        }

        protected TenantStore Store
        {
            get { return new TenantStore(this.Authenticator.Folder); }
        }

        /// <summary>
        /// The item of a listing: the NotesDocument with the fields the handler reads.
        /// </summary>
        protected abstract T ToItem(TenantItem Stored);

        /// <summary>
        /// The folders, parents before children, in pages of ProviderQuery.PageSize.
        /// </summary>
        public override IPageIterator<FolderItem> ReadFolders(ProviderQuery ProviderQuery)
        {
            return PageIterator<FolderItem>.Of(() => Run(() => ReadAllFolders()), ProviderQuery.PageSize);
        }

        /// <summary>
        /// The documents dated From to To, under ParentID when given, in pages.
        /// </summary>
        public override IPageIterator<T> Read(ProviderQuery ProviderQuery)
        {
            return PageIterator<T>.Of(() => Run(() => this.Store.List(this.UserEmailID, this.DocumentCollection, ProviderQuery.ParentID,
                ProviderQuery.From, ProviderQuery.To).Select(ToItem).ToList()), ProviderQuery.PageSize);
        }

        public override T Read(ProviderSelect ProviderSelect)
        {
            return Run(() => ToItem(ReadStored(ProviderSelect)));
        }

        private List<FolderItem> ReadAllFolders()
        {
            Dictionary<string, TenantItem> Folders = this.Store.List(this.UserEmailID, this.FolderCollection, null, null, null)
                .ToDictionary(F => F.Id);
            return Helper.ParentsFirst(Folders.Values.Select(Stored =>
            {
                NotesDocument Document = Stored.Get<NotesDocument>();
                string Path = "";
                for (TenantItem Folder = Stored; Folder != null; Folder = Folder.ParentId == null ? null : Folders[Folder.ParentId])
                {
                    Path = "\\" + Text(Folder.Get<NotesDocument>(), "$TITLE") + Path;
                }
                return new FolderItem(this.UserEmailID, Document)
                {
                    ItemID = Stored.Id,
                    ParentItemID = Stored.ParentId ?? "ROOT",
                    ItemName = Text(Document, "$TITLE"),
                    FolderType = this.FolderType,
                    Path = Path,
                    ItemDateTime = Stored.Date,
                    ItemCreatedDateTime = Document.Created
                };
            }).ToList(), "ROOT");
        }

        /// <summary>
        /// The stored document; throws when there is none (in the folder, when one is given).
        /// </summary>
        protected TenantItem ReadStored(ProviderSelect ProviderSelect)
        {
            TenantItem Stored = this.Store.Read(this.UserEmailID, this.DocumentCollection, ProviderSelect.ID);
            if (Stored == null || (ProviderSelect.ParentID != null && ProviderSelect.ParentID != Stored.ParentId))
            {
                throw new ProviderException("Notes document not found: " + ProviderSelect.ID, new Error(ErrorCode.ProviderReadItemFailed));
            }
            return Stored;
        }

        /// <summary>
        /// The document's attachments with their content.
        /// </summary>
        protected List<DocumentItem> ReadAttachments(string DocumentID)
        {
            TenantStore Store = this.Store;
            return Store.List(this.UserEmailID, AttachmentCollection, DocumentID, null, null).Select(A =>
            {
                NotesDocument File = A.Get<NotesDocument>();
                long Length = Store.ContentLength(this.UserEmailID, AttachmentCollection, A.Id);
                return new DocumentItem(this.UserEmailID, File)
                {
                    ItemID = A.Id,
                    ParentItemID = DocumentID,
                    ItemName = Text(File, "$FILE"),
                    ItemDateTime = A.Date,
                    SizeEstimate = Length,
                    FileData = Store.ReadContent(this.UserEmailID, AttachmentCollection, A.Id, 0, (int)Length),
                    IsAttachment = true
                };
            }).ToList();
        }

        /// <summary>
        /// The size of the stored NotesDocument.
        /// </summary>
        protected static long Size(TenantItem Stored)
        {
            return Stored.Item == null ? 0 : Stored.Item.ToString(Formatting.None).Length;
        }

        /// <summary>
        /// The first value of a text item, empty when the document lacks it.
        /// </summary>
        protected static string Text(NotesDocument Document, string Name)
        {
            return ((object[])Document.GetItemValue(Name))[0] as string ?? string.Empty;
        }

        /// <summary>
        /// Runs a read of the tenant; a failure is thrown as a ProviderException.
        /// </summary>
        internal static TResult Run<TResult>(Func<TResult> Read)
        {
            return ProviderException.Wrap(Read, ErrorCode.ProviderReadItemFailed, "Notes read failed: ");
        }
    }
}
