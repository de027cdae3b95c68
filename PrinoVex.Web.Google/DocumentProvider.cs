using System;
using System.Collections.Generic;
using System.Linq;
using PrinoVex.Web.Common;
using Tenant;
using DriveFile = Google.Apis.Drive.v3.Data.File;

namespace PrinoVex.Web.Google
{
    /// <summary>
    /// Google Drive: files (collection "Files", dated by ModifiedTime, content in "&lt;id&gt;.bin")
    /// and folders (collection "Folders"), each under its first parent; the parent "root" is the
    /// top of the drive, which items name "ROOT".
    /// </summary>
    public class DocumentProvider : GoogleProvider<DocumentItem>, IDocumentProvider<DocumentItem>
    {
        private const string Files = "Files";
        private const string Folders = "Folders";

        public override DocumentItem Read(ProviderSelect ProviderSelect)
        {
            return ToItem(ReadStored(Files, ProviderSelect.ID, ErrorCode.DocumentNotFound));
        }

        /// <summary>
        /// The files modified From to To; in the folder ParentID when it is given.
        /// </summary>
        public override IPageIterator<DocumentItem> Read(ProviderQuery ProviderQuery)
        {
            return PageIterator<DocumentItem>.Of(() => List(Files, ProviderQuery.From, ProviderQuery.To).Select(ToItem)
                .Where(Item => ProviderQuery.ParentID == null || Item.ParentItemID == ProviderQuery.ParentID), ProviderQuery.PageSize);
        }

        /// <summary>
        /// Creates the file with its links; its content follows by WriteChunk.
        /// </summary>
        public override DocumentItem Write(DocumentItem DocumentItem)
        {
            DriveFile File = (DriveFile)DocumentItem.Item;
            File.MimeType = File.MimeType ?? DocumentItem.MimeType;
            File.Id = NewID();
            File.WebViewLink = "https://drive.google.com/file/d/" + File.Id + "/view";
            File.WebContentLink = "https://drive.google.com/uc?id=" + File.Id + "&export=download";
            return ToItem(Save(Files, File));
        }

        /// <summary>
        /// Reads the chunk at ChunkData.ChunkIndex; the item is at its end when the chunk is.
        /// </summary>
        public override bool ReadChunk(DocumentItem DocumentItem, ref ChunkData ChunkData)
        {
            ReadStored(Files, DocumentItem.ItemID, ErrorCode.DocumentNotFound);
            ChunkData.FileSize = this.Store.ContentLength(this.UserEmailID, Files, DocumentItem.ItemID);
            ChunkData.StartOffset = ChunkData.ChunkIndex * ChunkData.ChuckSize;
            ChunkData.FileData = this.Store.ReadContent(this.UserEmailID, Files, DocumentItem.ItemID, ChunkData.StartOffset, ChunkData.ChuckSize);
            ChunkData.EndOffset = ChunkData.StartOffset + ChunkData.FileData.Length - 1;
            ChunkData.IsEOF = ChunkData.EndOffset + 1 >= ChunkData.FileSize;
            DocumentItem.IsEOF = ChunkData.IsEOF;
            return true;
        }

        /// <summary>
        /// Appends the chunk's data to the file written before.
        /// </summary>
        public override bool WriteChunk(DocumentItem DocumentItem, ref ChunkData ChunkData)
        {
            ReadStored(Files, DocumentItem.ItemID, ErrorCode.DocumentNotFound);
            this.Store.AppendContent(this.UserEmailID, Files, DocumentItem.ItemID, ChunkData.FileData);
            return true;
        }

        /// <summary>
        /// The folders, each after its parent; those whose parent is not in the drive come last.
        /// </summary>
        public override IPageIterator<FolderItem> ReadFolders(ProviderQuery ProviderQuery)
        {
            return PageIterator<FolderItem>.Of(() =>
            {
                List<FolderItem> All = List(Folders, null, null).Select(Stored => ToFolder(Stored.Get<DriveFile>())).ToList();
                List<FolderItem> Ordered = Helper.ParentsFirst(All, "ROOT");
                return Ordered.Concat(All.Except(Ordered));
            }, ProviderQuery.PageSize);
        }

        public override FolderItem WriteFolder(FolderItem FolderItem)
        {
            DriveFile Folder = (DriveFile)FolderItem.Item;
            Folder.MimeType = "application/vnd.google-apps.folder";
            Folder.Id = NewID();
            return ToFolder(Save(Folders, Folder).Get<DriveFile>());
        }

        /// <summary>
        /// Stores the file or folder under its first parent, or the top of the drive, dated by its
        /// modified time (now when it has none).
        /// </summary>
        private TenantItem Save(string Collection, DriveFile File)
        {
            File.Parents = new List<string> { File.Parents?.FirstOrDefault() ?? "root" };
            File.ModifiedTime = File.ModifiedTime ?? DateTime.Now;
            File.CreatedTime = File.CreatedTime ?? File.ModifiedTime;
            return Save(Collection, File.Id, File.Parents[0], File.ModifiedTime.Value, File);
        }

        private static string Parent(DriveFile File)
        {
            string ID = File.Parents?.FirstOrDefault() ?? "root";
            return ID == "root" ? "ROOT" : ID;
        }

        private FolderItem ToFolder(DriveFile Folder)
        {
            return new FolderItem(this.UserEmailID, Folder)
            {
                ItemID = Folder.Id,
                ItemName = Folder.Name,
                ParentItemID = Parent(Folder),
                FolderType = FolderType.Document,
                ItemDateTime = Folder.ModifiedTime.GetValueOrDefault(),
                ItemCreatedDateTime = Folder.CreatedTime.GetValueOrDefault()
            };
        }

        /// <summary>
        /// The file as listed: its content is read by chunks.
        /// </summary>
        private DocumentItem ToItem(TenantItem Stored)
        {
            DriveFile File = Stored.Get<DriveFile>();
            File.Size = this.Store.ContentLength(this.UserEmailID, Files, File.Id);
            return new DocumentItem(this.UserEmailID, File)
            {
                ItemID = File.Id,
                ItemName = File.Name,
                ParentItemID = Parent(File),
                MimeType = File.MimeType,
                SizeEstimate = File.Size.Value,
                ItemDateTime = File.ModifiedTime ?? Stored.Date,
                ItemCreatedDateTime = File.CreatedTime ?? Stored.Date,
                WebViewLink = File.WebViewLink,
                WebContentLink = File.WebContentLink,
                IsPartialData = true
            };
        }
    }
}
