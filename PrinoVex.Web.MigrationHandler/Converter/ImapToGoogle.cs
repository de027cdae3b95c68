/*
 * Turns IMAP-sourced items into Gmail API objects: messages become a Message carrying the raw
 * content and one label, and folders become a Label named by their path, while user items pass
 * through unchanged. Email conversion depends on converterParam.Folders already mapping each
 * source folder ID to a destination label ID; if Folders is null, the lookup throws and the
 * failure surfaces as a ConvertException. Every failure in the email and folder conversions is
 * rethrown as ConvertException with ErrorCode.ItemConvertIssue.
 */
using Google.Apis.Gmail.v1.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider.Model;

namespace PrinoVex.Web.MigrationHandler.Converter
{
    class ImapToGoogle : BaseConverter
    {
        /// <summary>
        /// Copies date, ID and size onto Destination and returns that same instance, so the
        /// caller's downcast back to EmailItem holds.
        /// </summary>
        private ProviderItem Common(ProviderItem Source, ProviderItem Destination)
        {
            Destination.ItemDateTime = Source.ItemDateTime;
            Destination.ItemID = Source.ItemID;
            Destination.SizeEstimate = Source.SizeEstimate;
            return Destination;
        }

        /// <summary>
        /// Nothing needs translating for users, so the same instance is returned.
        /// </summary>
        public override UserItem Convert(UserItem UserItem, ConverterParam converterParam)
        {
            return UserItem;
        }

        public override EmailItem Convert(EmailItem SourceEmailItem, ConverterParam converterParam)
        {
            EmailItem returnEmail = null;
            try
            {
                // Only the first folder whose SourceID equals the message's ParentItemID is used;
                // with no match, or a null or empty DestinationID, labelId is null or empty.
                var labelId = converterParam.Folders.Where(f => f.SourceID == SourceEmailItem.ParentItemID).FirstOrDefault()?.DestinationID;
                // Item must already be a string; any other type throws InvalidCastException, which
                // is wrapped below.
                var message = new Message
                              {
                                  LabelIds = new List<string>(),
                                  Raw = (string)SourceEmailItem.Item
                              };

                if (!string.IsNullOrEmpty(labelId))
                {
                    message.LabelIds.Add(labelId);
                }
                else
                {
                    // A message whose folder has no mapped label yields null rather than an
                    // exception, so callers must treat null as skipped.
                    return null;
                }

                var EmailItem = new EmailItem(converterParam.DestinationEmailID, message)
                                {
                                    ItemID = SourceEmailItem.ItemID,
                                    SizeEstimate = SourceEmailItem.SizeEstimate
                                };
                // Common writes ItemID and SizeEstimate again and adds ItemDateTime.
                returnEmail = (EmailItem)Common(SourceEmailItem, EmailItem);
            }
            catch (Exception ex)
            {
                throw new ConvertException($"Error convert email item", new Error(ErrorCode.ItemConvertIssue, ex));
            }
            return returnEmail;
        }

        public override FolderItem Convert(FolderItem SourceFolderItem, ConverterParam converterParam)
        {
            DataProvider.Model.User.Folder parentFolder = null;
            FolderItem outValue = null;
            Label lbl = null;
            try
            {
                if (SourceFolderItem.WarningErrors == null)
                {
                    // Guarantees a non-null warnings list on the source item for whoever reads or
                    // appends to it next.
                    SourceFolderItem.WarningErrors = new List<Error>();
                }

                lbl = new Label
                      {
                          Name = SourceFolderItem.Path
                      };
                
                // A newly built Label has no Type set, so this branch runs and Id stays null.
                if(lbl.Type != "system")
                {
                    lbl.Id = null;
                }

                // ItemName is set from the label here but overwritten below by the source folder's
                // ItemName.
                outValue = new FolderItem(converterParam.DestinationEmailID, lbl)
                           {
                               ItemName = lbl.Name
                           };
                outValue.IsRootFolder = SourceFolderItem.IsRootFolder;
                outValue.FolderType = SourceFolderItem.FolderType;
                outValue.Path = SourceFolderItem.Path;
                // parentFolder is never assigned, so ParentItemID is always null.
                outValue.ParentItemID = parentFolder?.DestinationID;

                outValue.ItemDateTime = SourceFolderItem.ItemDateTime;
                outValue.ItemID = SourceFolderItem.ItemID;
                outValue.ItemName = SourceFolderItem.ItemName;
            }
            catch (Exception ex)
            {
                // The original exception travels inside the Error, so the root cause stays
                // available to the caller.
                throw new ConvertException($"Error convert folder item", new Error(ErrorCode.ItemConvertIssue, ex));
            }
            return outValue;
        }
    }
}
