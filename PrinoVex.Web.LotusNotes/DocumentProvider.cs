using PrinoVex.Web.Common;
using Tenant;

namespace PrinoVex.Web.LotusNotes
{
    /// <summary>
    /// Notes has no documents category: listings are empty. The chunks it reads are those of the
    /// attachments the calendar provider gives (a Microsoft destination reads chunk 0 of each).
    /// </summary>
    public class DocumentProvider : ProviderBase<DocumentItem>, IDocumentProvider<DocumentItem>
    {
        /// <summary>
        /// Reads the attachment's content at ChunkData.ChunkIndex; sets IsEOF at the end.
        /// </summary>
        public override bool ReadChunk(DocumentItem Item, ref ChunkData ChunkData)
        {
            const string Collection = NotesProvider<DocumentItem>.AttachmentCollection;
            ChunkData Chunk = ChunkData;
            return NotesProvider<DocumentItem>.Run(() =>
            {
                TenantStore Store = new TenantStore(this.Authenticator.Folder);
                if (Store.Read(this.UserEmailID, Collection, Item.ItemID) == null)
                {
                    throw new ProviderException("Notes attachment not found: " + Item.ItemID, new Error(ErrorCode.DocumentNotFound));
                }
                Chunk.StartOffset = Chunk.ChunkIndex * Chunk.ChuckSize;
                Chunk.FileData = Store.ReadContent(this.UserEmailID, Collection, Item.ItemID, Chunk.StartOffset, Chunk.ChuckSize);
                Chunk.FileSize = Store.ContentLength(this.UserEmailID, Collection, Item.ItemID);
                Chunk.EndOffset = Chunk.StartOffset + Chunk.FileData.Length - 1;
                Chunk.IsEOF = Item.IsEOF = Chunk.EndOffset + 1 >= Chunk.FileSize;
                return true;
            });
        }
    }
}
