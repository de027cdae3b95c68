/*
 * Tracks one item through migration. The source ID, folder and job are fixed at construction,
 * while the source and destination items, converter parameters and processed record are filled in
 * later and stay null until then.
 */
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider.Model.User;
using PrinoVex.Web.MigrationHandler.Converter;
using PrinoVex.Web.ProviderFacade;

namespace PrinoVex.Web.MigrationHandler
{
    public class ItemContext
    {
        public readonly Folder Folder;

        public readonly CategoryJob CategoryJob;

        public readonly string SourceID;

        public ProviderItem SourceItem;

        public ProviderItem DestinationItem;

        public ConverterParam ConverterParam;

        public ProcessedItem ProcessedItemRecord;

        /// <summary>
        /// Stays false unless a caller marks the item as an attachment.
        /// </summary>
        public bool IsAttachment = false;

        public ItemContext(string SourceID, Folder Folder, CategoryJob CategoryJob)
        {
            this.SourceID = SourceID;
            this.Folder = Folder;
            this.CategoryJob = CategoryJob;
        }
    }
}
