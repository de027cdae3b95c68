using System;
using System.Linq;
using Microsoft.Graph;
using PrinoVex.Web.Common;
using Tenant;
using Error = PrinoVex.Web.Common.Error;

namespace PrinoVex.Web.SysMicrosoft
{
    /// <summary>
    /// The OneDrive of a Microsoft 365 user: Graph DriveItems, files (collection "DriveFiles",
    /// dated by their modified time, content in chunks) in folders (collection "DriveFolders");
    /// "ROOT" is the drive's root. Files are listed with IsPartialData, their content coming by
    /// ReadChunk; a write creates the file and WriteChunk appends its content.
    /// </summary>
    public class DocumentProvider : MicrosoftProvider<DocumentItem>, IDocumentProvider<DocumentItem>
    {
        /// <summary>
        /// The largest file a single read gives the content of: the most an event attachment may
        /// carry (the handler embeds such content into Microsoft events).
        /// </summary>
        private const long MaxReadContent = 4194304;

        private const string DriveFiles = "DriveFiles";
        private const string DriveFolders = "DriveFolders";

        /// <summary>
        /// One file by its ID, with its content in FileData when it is small enough to be an
        /// attachment; DocumentNotFound when there is none.
        /// </summary>
        public override DocumentItem Read(ProviderSelect ProviderSelect)
        {
            return Call(() =>
            {
                DocumentItem Document = this.ToItem(this.ReadStored(DriveFiles, ProviderSelect.ID, ErrorCode.DocumentNotFound));
                if (Document.SizeEstimate <= MaxReadContent)
                {
                    Document.FileData = this.Store.ReadContent(this.UserEmailID, DriveFiles, Document.ItemID, 0, (int)Document.SizeEstimate);
                }
                return Document;
            });
        }

        public override IPageIterator<DocumentItem> Read(ProviderQuery ProviderQuery)
        {
            return this.Page(DriveFiles, ProviderQuery, this.ToItem);
        }

        /// <summary>
        /// Creates an empty file named ItemName under ParentItemID; its content follows by
        /// WriteChunk.
        /// </summary>
        public override DocumentItem Write(DocumentItem DocumentItem)
        {
            return Call(() =>
            {
                DriveItem DriveFile = DocumentItem.Item as DriveItem ?? new DriveItem();
                DriveFile.Name = DocumentItem.ItemName ?? DriveFile.Name;
                DriveFile.File = DriveFile.File ?? new File { MimeType = DocumentItem.MimeType };
                DriveFile.ParentReference = new ItemReference { Id = DocumentItem.ParentItemID ?? Root };
                DriveFile.Size = 0;
                DriveFile.CreatedDateTime = Stamp(DocumentItem.ItemCreatedDateTime);
                DriveFile.LastModifiedDateTime = Stamp(DocumentItem.ItemDateTime);
                DriveFile.Id = NewID();
                this.WriteStored(DriveFiles, DocumentItem.ParentItemID, DriveFile.LastModifiedDateTime.Value.UtcDateTime, DriveFile, DriveFile.Id);
                return new DocumentItem(this.UserEmailID, DriveFile)
                {
                    ItemID = DriveFile.Id,
                    ParentItemID = DriveFile.ParentReference.Id,
                    ItemName = DriveFile.Name,
                    MimeType = DriveFile.File.MimeType,
                    ItemDateTime = DriveFile.LastModifiedDateTime.Value.UtcDateTime,
                    ItemCreatedDateTime = DriveFile.CreatedDateTime.Value.UtcDateTime,
                    IsPartialData = true
                };
            }, ErrorCode.DestinationWriteFailed);
        }

        /// <summary>
        /// Reads the chunk at ChunkIndex (ChuckSize bytes; fewer at the end) from the file, or from
        /// the content of an event's file attachment; at the last chunk sets IsEOF on the chunk and
        /// the item.
        /// </summary>
        public override bool ReadChunk(DocumentItem DocumentItem, ref ChunkData ChunkData)
        {
            ChunkData Chunk = ChunkData;
            return Call(() =>
            {
                long Start = Chunk.ChunkIndex * Chunk.ChuckSize;
                byte[] Attachment = (DocumentItem.Item as FileAttachment)?.ContentBytes;
                Chunk.FileSize = Attachment?.Length ?? this.Store.ContentLength(this.UserEmailID, DriveFiles, DocumentItem.ItemID);
                Chunk.FileData = Attachment != null ? Attachment.Skip((int)Start).Take(Chunk.ChuckSize).ToArray()
                    : this.Store.ReadContent(this.UserEmailID, DriveFiles, DocumentItem.ItemID, Start, Chunk.ChuckSize);
                Chunk.StartOffset = Start;
                Chunk.EndOffset = Start + Chunk.FileData.Length - 1;
                Chunk.IsEOF = Start + Chunk.FileData.Length >= Chunk.FileSize;
                DocumentItem.IsEOF = DocumentItem.IsEOF || Chunk.IsEOF;
                return true;
            });
        }

        /// <summary>
        /// Appends the chunk's data to the file Write created.
        /// </summary>
        public override bool WriteChunk(DocumentItem DocumentItem, ref ChunkData ChunkData)
        {
            ChunkData Chunk = ChunkData;
            return Call(() =>
            {
                DocumentItem.SizeEstimate = this.Store.AppendContent(this.UserEmailID, DriveFiles, DocumentItem.ItemID, Chunk.FileData);
                return true;
            }, ErrorCode.DestinationWriteFailed);
        }

        public override IPageIterator<FolderItem> ReadFolders(ProviderQuery ProviderQuery)
        {
            return this.PageFolders(ProviderQuery, () => this.ListFolders<DriveItem>(DriveFolders, FolderType.Document));
        }

        /// <summary>
        /// A folder named ItemName under ParentItemID; one of that name already there is reused.
        /// </summary>
        public override FolderItem WriteFolder(FolderItem FolderItem)
        {
            DriveItem DriveFolder = FolderItem.Item as DriveItem ?? new DriveItem();
            DriveFolder.Name = FolderItem.ItemName ?? DriveFolder.Name;
            DriveFolder.Folder = new Folder();
            DriveFolder.ParentReference = new ItemReference { Id = FolderItem.ParentItemID ?? Root };
            return this.WriteFolder(DriveFolders, FolderItem.ParentItemID, DriveFolder.Name, DriveFolder, FolderType.Document);
        }

        private DocumentItem ToItem(TenantItem Stored)
        {
            DriveItem DriveFile = Stored.Get<DriveItem>();
            DriveFile.Id = Stored.Id;
            DriveFile.Size = this.Store.ContentLength(this.UserEmailID, DriveFiles, Stored.Id);
            return new DocumentItem(this.UserEmailID, DriveFile)
            {
                ItemID = Stored.Id,
                ParentItemID = Stored.ParentId ?? Root,
                ItemName = DriveFile.Name,
                MimeType = DriveFile.File?.MimeType,
                SizeEstimate = DriveFile.Size.Value,
                ItemDateTime = Stored.Date,
                ItemCreatedDateTime = DriveFile.CreatedDateTime?.UtcDateTime ?? Stored.Date,
                IsPartialData = true
            };
        }
    }
}
