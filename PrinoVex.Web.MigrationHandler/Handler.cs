using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using PrinoVex.Web.Common;
using PrinoVex.Web.MigrationHandler.Converter;
using System.Globalization;
using PrinoVex.Web.DataProvider.Model.User;
using PrinoVex.Web.ProviderFacade;
using PrinoVex.Web.DataProvider.Model;
using static System.Math;
using Google.GData.Contacts;
using Google.GData.Extensions;
using Google.GData.Client;

namespace PrinoVex.Web.MigrationHandler
{
    /// <summary>
    /// Implements HandlerBase's category hooks for any pairing of source and destination facades.
    /// The only state of its own is the lock for unique document names; everything else comes from
    /// the base class or the execution contexts passed in.
    /// </summary>
    public class Handler : HandlerBase
    {
        /// <summary>
        /// Shared by every write task this instance starts, so that the unique-name check for a
        /// document and the save of its record run as one step even when tasks for several
        /// documents run on different thread-pool threads.
        /// </summary>
        private readonly object UniqueNameLock;
        /// <summary>
        /// Hands all arguments to HandlerBase unchanged and only creates the lock object.
        /// </summary>
        public Handler(long ProfileID, IProviderFacade Source, IProviderFacade Destination, DataProvider.IRepository Repository 
            ) : base(ProfileID, Source, Destination, Repository)
        {
            UniqueNameLock = new object();
        }


        #region Email

        /// <summary>
        /// Processess the email item
        /// </summary>
        /// <param name="ItemContextObj"></param>
        /// <param name="Context"></param>
        /// <param name="WriteEmailTask"></param>
        /// <returns></returns>
        protected override Error ProcessEmailItem(ItemContext ItemContextObj, ExecutionContext Context, ref Task<Error> WriteEmailTask)
        {
            // Works in two stages. The source read happens on the caller's thread and any failure
            // returns at once. Conversion and write are queued as a task stored back into
            // WriteEmailTask. The caller passes the same ref variable for each item of a batch, so
            // at most one email write is pending while the next email is read. The returned Error
            // is the read failure, the stopping error left by the previous write, or whatever
            // ResultErrorObj holds when the task has been started.
            EmailItem SourceEmailItem = null;
            Error ResultErrorObj = null;
            PrinoVex.Web.DataProvider.Model.User.Thread objThread = null;
            try
            {
                // read item from source
                try
                {
                    // The folder's source ID goes along as ParentID when the item belongs to a
                    // known folder. The null-conditional leaves ParentID null for items read
                    // without a folder.
                    SourceEmailItem = Context.Source.ReadEmail(new ProviderSelect(ItemContextObj.SourceID)
                    {
                        ParentID = ItemContextObj.Folder?.SourceID
                    });

                    // Replaces the listing's item with the full read, so that logging and the
                    // later error paths report the item as actually read.
                    ItemContextObj.SourceItem = SourceEmailItem;
                    Context.UserContext.LogWarningInfo(ItemContextObj.SourceItem, null, "Email Read", HandlerLogger);
                }
                catch (ProviderException PrvExcep)
                {
                    // A read failure is recorded on the item with the true flag and logged. The
                    // error is returned before any task is created, so WriteEmailTask still holds
                    // the previous item's task for the next call to wait on.
                    ResultErrorObj = new Error(ErrorCode.ProviderReadItemFailed, PrvExcep);
                    Context.UserContext.UpdateCategoryItemState(ItemContextObj, true, ResultErrorObj);
                    Context.UserContext.LogError(
                        new LogInformation()
                        {
                            FunctionName = nameof(ProcessEmailItem),
                            ItemID = ItemContextObj.SourceItem?.ItemID,
                            CategoryType = CategoryType.Email.ToString(),
                            Message = "Email read failed "
                        }, PrvExcep, HandlerLogger);
                    return ResultErrorObj;
                }

                // Only GoogleFacade sources copy the email's ParentItemID into the processed
                // record as SourceParentID. A null ParentItemID leaves the record as it was.
                if (Source is GoogleFacade)
                {
                    //To handle conflicts release of child email items, the changes was made to resolve in migration
                    //and not to impact the target provider, when this releases
                    if (SourceEmailItem?.ParentItemID != null)
                    {
                        ItemContextObj.ProcessedItemRecord.SourceParentID = SourceEmailItem.ParentItemID;
                    }
                }
                // Looks up the stored source-to-destination thread mapping before the task starts.
                // Emails without a ThreadID leave objThread null, and the task may look it up
                // again from the converted item.
                if (SourceEmailItem.ThreadID != null)
                {
                    objThread = Context.UserContext.GetEmailThread(SourceEmailItem.ThreadID);
                }


                // Blocks until the previous email's write task finishes. If that task's Error is
                // one that ValidateErrorToDisContinue treats as stopping, it is returned and no
                // task is queued for this email. An already completed task is not inspected here,
                // because WaitForAsyncTask returns false for it without reading its Result.
                if (WriteEmailTask != null && WaitForAsyncTask(Context, CategoryType.Email,
                    WriteEmailTask,
                    out ResultErrorObj))
                {
                    return ResultErrorObj;
                }
                // The lambda captures SourceEmailItem, objThread, ItemContextObj and the method's
                // ResultErrorObj. Whatever the lambda returns becomes the task's Result. That
                // Result is what the next call, or the final wait in ProcessCategoryMain, passes
                // to ValidateErrorToDisContinue.
                WriteEmailTask = new Task<Error>(() =>
                {
                    try
                    {
                        EmailItem DestinationEmail = null;
                        DocumentItem EMLDocumentItem = null;
                        EmailItem DestinationEmailItem = null;

                        //Do Convert
                        try
                        {
                            // ProviderItemConveter is the converter for this source/destination
                            // pairing. It turns the source email into a destination-shaped
                            // EmailItem, using the folder mappings carried in ConverterParam.
                            DestinationEmail = ProviderItemConveter.Convert(SourceEmailItem, ItemContextObj.ConverterParam);
                            Context.UserContext.LogWarningInfo(DestinationEmail, SourceEmailItem.ItemID, "Email Convert", HandlerLogger);
                        }
                        catch (ConvertException ConvertExcep)
                        {
                            ResultErrorObj = new Error(ErrorCode.DestinationItemConvertionFailed, ConvertExcep);
                            Context.UserContext.UpdateCategoryItemState(ItemContextObj, true, ResultErrorObj);

                            Context.UserContext.LogError(
                            new LogInformation()
                            {
                                FunctionName = nameof(ProcessEmailItem),
                                ItemID = ItemContextObj.SourceItem?.ItemID,
                                CategoryType = CategoryType.Email.ToString(),
                                Message = "Email Conversion failed "
                            }, ConvertExcep, HandlerLogger);

                            // A conversion failure ends the task before any write. The error
                            // becomes the task's Result, and the item is already marked with the
                            // true flag.
                            return ResultErrorObj;
                        }

                        #region //Thread
                        //if thread available get it from source release, get the mapping destination thread, 
                        //update this email thread id with destination thread id. thread id is a custom field
                        string SourceThreadID = DestinationEmail.ThreadID;
                        // The ThreadID is taken from the converted item. If the lookup before the
                        // task found nothing and this ID is set, it is looked up again. For
                        // example, a converted ThreadID with no stored mapping leaves objThread
                        // null.
                        if (SourceThreadID != null && objThread == null)
                        {
                            objThread = Context.UserContext.GetEmailThread(SourceThreadID);
                        }
                        // The destination thread ID is used only when the mapping's SourceThreadID
                        // equals this email's ID. In every other case ThreadID is cleared, so the
                        // write never carries a source-side thread ID to the destination.
                        if (objThread != null && objThread.SourceThreadID == SourceThreadID)
                        {
                            DestinationEmail.ThreadID = objThread.DestinationThreadID;
                        }
                        else
                        {
                            DestinationEmail.ThreadID = null;
                        }
                        #endregion

                        //Do Write
                        try
                        {
                            // A successful write stores the destination item on the context and
                            // records the state with false and no error. DestinationEmailItem is
                            // what the thread-mapping step after the write reads.
                            DestinationEmailItem = Context.Destination.Write(DestinationEmail);
                            ItemContextObj.DestinationItem = DestinationEmailItem;
                            Context.UserContext.UpdateCategoryItemState(ItemContextObj, false);
                            Context.UserContext.LogWarningInfo(
                                ItemContextObj.DestinationItem, SourceEmailItem.ItemID, "Email Write", HandlerLogger);
                        }
                        catch (ProviderException PrvExcep)
                        {
                            ResultErrorObj = new Error(ErrorCode.DestinationWriteFailed, PrvExcep);
                            // The EML fallback is taken in two cases: the destination rejects the
                            // message as OverSizeMessage while no destination item exists, or the
                            // write fails with DocumentNotFound. Any other write error is only
                            // recorded, under the false flag.
                            if
                                ((DestinationEmailItem == null
                                && Error.ErrorCodeIs(ErrorCode.OverSizeMessage, ResultErrorObj))
                                || Error.ErrorCodeIs(ErrorCode.DocumentNotFound, ResultErrorObj))
                            {
                                try
                                {
                                    //Dont Do convertion again. As it has already been done
                                    if (Error.ErrorCodeIs(ErrorCode.DocumentNotFound, ResultErrorObj))
                                    {
                                        // The note starts with the reason for the fallback. After
                                        // the upload, ", " and the uploaded file's name are
                                        // appended, giving for example "DocumentNotFound, "
                                        // followed by the file name, or a trailing ", " when no
                                        // destination item was set.
                                        ItemContextObj.ProcessedItemRecord.Note
                                         = ErrorCode.DocumentNotFound.ToString();
                                    }
                                    else
                                    {
                                        ItemContextObj.ProcessedItemRecord.Note
                                         = WriteFailReason.OverSizeMessage.ToString();
                                    }

                                    // UploadEMLToDrive converts the source email to an EML
                                    // document and writes it in chunks. It returns null on
                                    // success, and that value replaces the DestinationWriteFailed
                                    // error built above, so a successful upload records the item
                                    // without an error.
                                    ResultErrorObj = UploadEMLToDrive(Context, ItemContextObj, EMLDocumentItem);
                                    ItemContextObj.ProcessedItemRecord.Note += ", " + ItemContextObj.DestinationItem?.ItemName;
                                    // The destination path is set to "Drive\" plus the EmailFolder
                                    // well-known value whether or not the upload succeeded. The
                                    // state update after it carries the upload's error, if any.
                                    ItemContextObj.ProcessedItemRecord.DestinationPath
                                        = "Drive\\" + WellKnownFolderSupported.EmailFolder;
                                    Context.UserContext.UpdateCategoryItemState(ItemContextObj, false, ResultErrorObj);
                                }
                                catch (ProviderException uploadExcep)
                                {
                                    // UploadEMLToDrive catches every exception inside itself, so
                                    // this catch sees only ProviderExceptions thrown by the note,
                                    // path or state updates after the call. The error is recorded
                                    // with false and logged.
                                    ResultErrorObj = new Error(ErrorCode.DestinationWriteFailed, uploadExcep);
                                    Context.UserContext.UpdateCategoryItemState(ItemContextObj, false, ResultErrorObj);
                                    Context.UserContext.LogError(
                                        new LogInformation()
                                        {
                                            FunctionName = nameof(ProcessEmailItem),
                                            ItemID = ItemContextObj.SourceItem?.ItemID,
                                            CategoryType = CategoryType.Email.ToString(),
                                            Message = "Email write failed "
                                        }, uploadExcep, HandlerLogger);
                                }
                            }
                            else
                            {
                                // Write failures that do not qualify for the EML fallback are
                                // recorded with false. The task's Result is this
                                // DestinationWriteFailed error.
                                Context.UserContext.UpdateCategoryItemState(ItemContextObj, false, ResultErrorObj);
                            }
                        }

                        #region //Thread
                        // A new thread mapping is stored only when no mapping was found, the
                        // source ThreadID was set, and the destination returned a ThreadID. Later
                        // emails of the same source thread then find it in the thread lookups and
                        // are written into the same destination thread.
                        if (SourceThreadID != null && objThread == null && DestinationEmailItem != null && DestinationEmailItem.ThreadID != null)
                        {
                            PrinoVex.Web.DataProvider.Model.User.Thread objThrd = new Thread()
                            {
                                SourceThreadID = SourceThreadID,
                                DestinationThreadID = DestinationEmailItem.ThreadID
                            };
                            Context.UserContext.AddEmailThreadItem(objThrd);
                        }
                        #endregion 
                        // Returns null after a clean write or a successful EML fallback, and
                        // otherwise the write or upload error.
                        return ResultErrorObj;

                    }
                    catch (Exception writeExep)
                    {
                        // Catches any other exception raised inside the task, such as a null
                        // converted item. It is logged, recorded with true, and returned as the
                        // task's Result instead of faulting the task.
                        Context.UserContext.LogError(
                            new LogInformation()
                            {
                                FunctionName = nameof(ProcessEmailItem),
                                ItemID = ItemContextObj.SourceItem?.ItemID,
                                CategoryType = CategoryType.Email.ToString(),
                                Message = "Email write failed "
                            }, writeExep, HandlerLogger);
                        ResultErrorObj = new Error(ErrorCode.ProviderReadItemFailed, writeExep);
                        Context.UserContext.UpdateCategoryItemState(ItemContextObj, true, ResultErrorObj);
                    }
                    return ResultErrorObj;
                });
                // Start queues the task on the default scheduler. The method returns without
                // waiting, so the write overlaps the next item's read.
                WriteEmailTask.Start();
                return ResultErrorObj;
            }
            catch (Exception exception)
            {
                // Catches exceptions outside the inner handlers, such as from the thread lookup or
                // from waiting. It records the item with true and returns the error, and
                // WriteEmailTask keeps whatever task it held.
                ResultErrorObj = new Error(ErrorCode.ProviderReadItemFailed, exception);
                Context.UserContext.UpdateCategoryItemState(ItemContextObj, true, ResultErrorObj);
                Context.UserContext.LogError(
                       new LogInformation()
                       {
                           FunctionName = nameof(ProcessEmailItem),
                           ItemID = SourceEmailItem?.ItemID,
                           CategoryType = CategoryType.Email.ToString(),
                           Message = "Email read failed "
                       }, exception, HandlerLogger);
                return ResultErrorObj;
            }
        }

        #endregion

        #region Calendar
        /// <summary>
        /// This calls the Calendar item wriet
        /// </summary>
        /// <param name="ItemContextObj"></param>
        /// <param name="Context"></param>
        /// <returns></returns>
        protected override Error ProcessCalendarItem(ItemContext ItemContextObj, ExecutionContext Context, ref Task<Error> WriteTask)
        {
            // Follows the same read, wait, then queued convert-and-write shape as the email path.
            // It also carries a time zone through the processed record's ContextData and may
            // migrate attachments as documents before conversion.
            CalendarItem SourceCalendarItem = null;
            Error ResultErrorObj = null;
            string SourceItemTimeZone = null;
            try
            {
                // read item from source
                try
                {
                    // The calendar read passes the folder's source ID as ParentID, or null when no
                    // folder is known.
                    SourceCalendarItem = Context.Source.ReadCalendar(new ProviderSelect(ItemContextObj.SourceID)
                    {
                        ParentID = ItemContextObj.Folder?.SourceID
                    });

                    // The time zone is taken from the listing item already on the context, if it
                    // is a CalendarItem with a TimeZone. Failing that it comes from ContextData
                    // saved by an earlier successful write. It then overwrites the freshly read
                    // item's TimeZone, even with null.
                    SourceItemTimeZone = (ItemContextObj.SourceItem as CalendarItem)?.TimeZone ??
                                         ItemContextObj.ProcessedItemRecord.ContextData;
                    SourceCalendarItem.TimeZone = SourceItemTimeZone;
                    ItemContextObj.SourceItem = SourceCalendarItem;

                    Context.UserContext.LogWarningInfo(ItemContextObj.SourceItem, null, "Calendar Read", HandlerLogger);
                }
                catch (ProviderException PrvExcep)
                {
                    ResultErrorObj = new Error(ErrorCode.ProviderReadItemFailed, PrvExcep);
                    Context.UserContext.UpdateCategoryItemState(ItemContextObj, true, ResultErrorObj);
                    Context.UserContext.LogError(
                    new LogInformation()
                    {
                        FunctionName = nameof(ProcessCalendarItem),
                        ItemID = ItemContextObj.SourceItem?.ItemID,
                        CategoryType = CategoryType.Calendar.ToString(),
                        Message = "Calendar read failed "
                    }, PrvExcep, HandlerLogger);
                    return ResultErrorObj;
                }

                // Waits for the previous calendar write. A stopping error from it is returned and
                // no task is created for this item.
                if (WriteTask != null && WaitForAsyncTask(Context, CategoryType.Calendar,
                    WriteTask,
                    out ResultErrorObj))
                {
                    return ResultErrorObj;
                }
                // The task captures SourceCalendarItem and the time zone chosen above. Its Result
                // is the last error assigned, null after a clean write.
                WriteTask = new Task<Error>(() =>
                {
                    try
                    {
                        //add attachment if has atachment
                        if (SourceCalendarItem.HasAttachments)
                        {
                            //in case of m-m the attachment item functions are used, else use alternet media if available
                            if (!(Source is MicrosoftFacade && Destination is MicrosoftFacade))
                            {
                                // Attachments are migrated through AddAttachment unless both
                                // facades are MicrosoftFacade. Its error is stored, but conversion
                                // and write still go ahead, using whatever attachments
                                // AddAttachment put back on the item.
                                ResultErrorObj =
                                    AddAttachment(Context, ItemContextObj.CategoryJob,
                                    ItemContextObj.ConverterParam, Context.Source,
                                    Context.Destination, SourceCalendarItem);
                            }
                        }

                        CalendarItem DestinationCalendarItem = null;

                        try
                        {
                            // The converter receives the item with its Attachments list already
                            // replaced by destination documents, when AddAttachment ran.
                            DestinationCalendarItem = ProviderItemConveter.Convert(SourceCalendarItem, ItemContextObj.ConverterParam);
                            Context.UserContext.LogWarningInfo(DestinationCalendarItem, SourceCalendarItem.ItemID, "Calendar Convert", HandlerLogger);
                        }
                        catch (ConvertException ConvertExcep)
                        {
                            ResultErrorObj = new Error(ErrorCode.DestinationItemConvertionFailed, ConvertExcep);
                            Context.UserContext.UpdateCategoryItemState(ItemContextObj, true, ResultErrorObj);

                            Context.UserContext.LogError(
                            new LogInformation()
                            {
                                FunctionName = nameof(ProcessCalendarItem),
                                ItemID = SourceCalendarItem?.ItemID,
                                CategoryType = CategoryType.Calendar.ToString(),
                                Message = "Calendar Conversion failed "
                            }, ConvertExcep, HandlerLogger);

                            return ResultErrorObj;
                        }
                        try
                        {
                            // If the converter left no parent, the item is placed in the
                            // destination folder mapped from the context's folder. The value is
                            // null when the item has no folder.
                            if (DestinationCalendarItem.ParentItemID == null)
                            {
                                DestinationCalendarItem.ParentItemID = ItemContextObj.Folder?.DestinationID;
                            }
                            CalendarItem DestinationItem = Context.Destination.Write(DestinationCalendarItem);
                            ItemContextObj.DestinationItem = DestinationItem;

                            // To resolve issue for time issue in cros timezones
                            ItemContextObj.ProcessedItemRecord.ContextData = SourceItemTimeZone;
                            // ContextData is set to the time zone used for this item just before
                            // the state is saved, so a later run of this item can reuse the same
                            // zone.
                            Context.UserContext.UpdateCategoryItemState(ItemContextObj, false);
                            Context.UserContext.LogWarningInfo(
                                ItemContextObj.DestinationItem, SourceCalendarItem.ItemID, "Contact Write", HandlerLogger);
                        }
                        catch (ProviderException PrvExcep)
                        {
                            // A destination write failure is recorded with false and logged under
                            // the ProviderReadItemFailed code. The task returns that error as its
                            // Result.
                            ResultErrorObj = new Error(ErrorCode.ProviderReadItemFailed, PrvExcep);
                            Context.UserContext.UpdateCategoryItemState(ItemContextObj, false, ResultErrorObj);
                            Context.UserContext.LogError(
                            new LogInformation()
                            {
                                FunctionName = nameof(ProcessCalendarItem),
                                ItemID = SourceCalendarItem?.ItemID,
                                CategoryType = CategoryType.Calendar.ToString(),
                                Message = "Calendar write failed "
                            }, PrvExcep, HandlerLogger);
                        }
                        return ResultErrorObj;

                    }
                    catch (Exception writeExep)
                    {
                        // Catches any other exception in the task. It is logged and returned as
                        // the Result, without a state update in this handler.
                        ResultErrorObj = new Error(ErrorCode.ProviderReadItemFailed, writeExep);
                        Context.UserContext.LogError(
                        new LogInformation()
                        {
                            FunctionName = nameof(ProcessCalendarItem),
                            ItemID = SourceCalendarItem?.ItemID,
                            CategoryType = CategoryType.Calendar.ToString(),
                            Message = "Calendar write failed "
                        }, writeExep, HandlerLogger);
                    }

                    return ResultErrorObj;
                });
                // The task starts at once, and the method returns while the write runs.
                WriteTask.Start();
                return ResultErrorObj;
            }
            catch (Exception exception)
            {
                // Errors outside the inner handlers, such as from waiting, are recorded with false
                // and returned.
                ResultErrorObj = new Error(ErrorCode.ProviderReadItemFailed, exception);
                Context.UserContext.UpdateCategoryItemState(ItemContextObj, false, ResultErrorObj);
                Context.UserContext.LogError(
                new LogInformation()
                {
                    FunctionName = nameof(ProcessCalendarItem),
                    ItemID = ItemContextObj.SourceItem?.ItemID,
                    CategoryType = CategoryType.Calendar.ToString(),
                    Message = "Calendar read failed "
                }, exception, HandlerLogger);
                return ResultErrorObj;
            }
        }

        /// <summary>
        /// This func handles the atatchment for Calendar item
        /// </summary>
        /// <param name="Context"></param>
        /// <param name="ConvertParamObj"></param>
        /// <param name="Sourceprovider"></param>
        /// <param name="DestinationDocumentProvider"></param>
        /// <param name="SourceCalendarItem"></param>
        /// <returns></returns>
        private Error AddAttachment(ExecutionContext Context, CategoryJob CategoryJob,
            ConverterParam ConvertParamObj,
            IUserServices Sourceprovider, IUserServices DestinationDocumentProvider,
            CalendarItem SourceCalendarItem)
        {
            // Collects one destination DocumentItem per attachment that made it to the
            // destination, in source order. The list replaces SourceCalendarItem.Attachments at
            // the end, so attachments that failed drop out of the converted event.
            List<DocumentItem> AttachmentObj = new List<DocumentItem>();
            ItemContext ItemContextObj = null;
            // Shared by every ProcessDocumentItem call below through ref. It is waited on after
            // each attachment, so attachment uploads never overlap each other.
            Task<Error> WriteChunkTask = null;
            Error ResultErrorObj = null;
            // Only ErrorObj is returned. It is filled by ValidateErrorToDisContinue when an error
            // is stopping, so an attachment that fails without a stopping error only drops out of
            // the list.
            Error ErrorObj = null;
            try
            {
                foreach (var attachmentitem in SourceCalendarItem.Attachments)
                {
                    // Each attachment gets its own ItemContext with no folder and no
                    // ProcessedItemRecord, marked IsAttachment. Its ConverterParam targets the
                    // Document category but shares the calendar job's folder list.
                    ItemContextObj
                       = new ItemContext(attachmentitem.ItemID, null, CategoryJob)
                       {
                           SourceItem = attachmentitem,
                           ConverterParam =
                           new ConverterParam(Context.Destination.UserEmailID,
                               CategoryType.Document, MigrationSettings)
                           { Folders = ConvertParamObj.Folders },
                           IsAttachment = true
                       };

                    //To handle destination write failure, now if we find failed source iten already in our DB then 
                    //push item again to drive in that case we wont find destination item in DB since failed
                    var AtchmntPrcdItm = Context.UserContext.GetProcessedItem(attachmentitem.ItemID, CategoryType.Document);
                    // An attachment whose earlier upload succeeded is not uploaded again. Its
                    // destination copy is read back by the recorded DestinationID. Failed,
                    // unfinished or unknown attachments go through ProcessDocumentItem instead.
                    if (AtchmntPrcdItm != null && AtchmntPrcdItm.Status == MigrationStatus.Success)
                    {
                        try
                        {
                            var DesDocs = Context.Destination.ReadDocument(new ProviderSelect(AtchmntPrcdItm.DestinationID));
                            // A null read leaves the attachment out of the list. The loop still
                            // moves on without uploading it.
                            if (DesDocs != null)
                            {
                                AttachmentObj.Add(new DocumentItem(Context.Destination.UserEmailID, DesDocs)
                                {
                                    ItemName = attachmentitem.ItemName,
                                    MimeType = attachmentitem.MimeType,
                                    IsAttachment = attachmentitem.IsAttachment,
                                    WebContentLink = DesDocs.WebContentLink,
                                    WebViewLink = DesDocs.WebViewLink,
                                    FileData = DesDocs.FileData,
                                    ItemID = DesDocs.ItemID,
                                });
                            }
                            // Skips the upload path for this attachment, because its destination
                            // copy has already been handled.
                            continue;
                        }
                        catch (ProviderException pe)
                        {
                            ResultErrorObj = new Error(ErrorCode.ProviderReadItemFailed, pe);
                            // A stopping read error ends the loop with ErrorObj set; any other
                            // error just skips this attachment.
                            if (ValidateErrorToDisContinue(Context, CategoryType.Document, ResultErrorObj, out ErrorObj))
                            {
                                break;
                            }
                            continue;
                        }
                    }

                    //Its not OverSize Attachments Or Empty File Write the attachment in the 
                    //destination and corrosponding attachment details to mapping table
                    ResultErrorObj = ProcessDocumentItem(ItemContextObj, Context, ref WriteChunkTask);
                    // A stopping error from ProcessDocumentItem ends the whole attachment loop;
                    // any other error falls through to the wait.
                    if (ValidateErrorToDisContinue(Context, CategoryType.Document, ResultErrorObj, out ErrorObj))
                    {
                        break;
                    }
                    // Waiting here ensures the write task has set DestinationItem before the check
                    // below reads it.
                    if (WriteChunkTask != null && !WriteChunkTask.IsCompleted) { WriteChunkTask.Wait(); }

                    // DestinationItem is set either by the write task or, for MicrosoftFacade
                    // destinations, to the in-memory source item. The new DocumentItem keeps the
                    // attachment's own name, MIME type and flag, with the destination copy's
                    // links, data and ID.
                    if (ItemContextObj.DestinationItem != null)
                    {
                        var DestinationItem = ItemContextObj.DestinationItem as DocumentItem;
                        AttachmentObj.Add(new DocumentItem(Context.Destination.UserEmailID, DestinationItem)
                        {
                            ItemName = attachmentitem.ItemName,
                            MimeType = attachmentitem.MimeType,
                            IsAttachment = attachmentitem.IsAttachment,
                            WebContentLink = DestinationItem.WebContentLink,
                            WebViewLink = DestinationItem.WebViewLink,
                            FileData = DestinationItem.FileData,
                            ItemID = DestinationItem.ItemID,
                        });
                    }
                }
                // Covers the case where the loop ended by break before waiting, so no upload task
                // is still running when the attachment list is swapped.
                if (WriteChunkTask != null && !WriteChunkTask.IsCompleted) { WriteChunkTask.Wait(); }

                // Replaces the source attachments with their destination copies; an empty list
                // results when none made it.
                SourceCalendarItem.Attachments = AttachmentObj;
            }
            catch (Exception exception)
            {
                // Any exception ends attachment processing. It is logged, and the ErrorObj already
                // set, normally null, is returned.
                Context.UserContext.LogError(
                    new LogInformation()
                    {
                        ItemID = SourceCalendarItem?.ItemID,
                        CategoryType = CategoryType.Calendar.ToString(),
                        Message = "AddAttachment() "
                    }, exception, HandlerLogger);
            }
            return ErrorObj;
        }


        #endregion

        #region Document

        /// <summary>
        /// Processes document in chunk by chunk
        /// </summary>
        /// <param name="Context"></param>
        /// <param name="ItemContextObj"></param>
        /// <param name="WriteChunkTask"></param>
        /// <param name="IsDocAsAttcahment"></param>
        /// <param name="IsSucess"></param>
        /// <returns>Error Object</returns>
        private Error ProcessDocumentChunks(
            ExecutionContext Context, ItemContext ItemContextObj,
            ref Task<Error> WriteChunkTask, bool IsDocAsAttcahment, out bool IsSucess)
        {
            // Streams one document in chunks. Chunk N is read on the calling thread while chunk
            // N-1 is written by a task, and the next write starts only after the previous one
            // finished cleanly. The loop continues until the source item's IsEOF is set. IsSucess
            // turns true only after the last write returns null. IsDocAsAttcahment is not read by
            // this method.
            IsSucess = false;
            long ChunkCount = 0;
            Error ResultErrorObj = null;
            try
            {
                DocumentItem SourceDocumentItem = (DocumentItem)ItemContextObj.SourceItem;
                DocumentItem DestinationDocument = (DocumentItem)ItemContextObj.DestinationItem;
                do
                {
                    // A new ChunkData each pass, built from the configured chunk size and the
                    // source's size estimate. ChunkIndex tells the providers which slice this is.
                    ChunkData ChunkDataObj = new ChunkData(this.MigrationSettings.Document.ChunkSize,
                                                           SourceDocumentItem.SizeEstimate)
                    { ChunkIndex = ChunkCount };
                    try
                    {
                        // For attachments going from MicrosoftFacade to GoogleFacade the bytes are
                        // already in memory, so the whole array is sent as one final chunk and
                        // IsEOF ends the loop after one pass. For example, 10 bytes at index 0
                        // give StartOffset 0 and EndOffset 9.
                        if (SourceDocumentItem.IsAttachment && Source is MicrosoftFacade && Destination is GoogleFacade)
                        {
                            ChunkDataObj.StartOffset = ChunkDataObj.ChunkIndex * ChunkDataObj.ChuckSize;
                            ChunkDataObj.EndOffset = SourceDocumentItem.FileData.Length - 1;
                            ChunkDataObj.FileData = SourceDocumentItem.FileData;
                            ChunkDataObj.IsEOF = true;
                            DestinationDocument.MimeType = SourceDocumentItem.MimeType;
                            SourceDocumentItem.IsEOF = true;
                        }
                        else
                        {
                            // ReadDocumentChunk fills ChunkDataObj through ref. A false result is
                            // turned into a plain Exception, which the inner catch does not take,
                            // so the outer handler reports it as DestinationWriteFailed.
                            IsSucess = Context.Source.ReadDocumentChunk(SourceDocumentItem,
                                                                               ref ChunkDataObj);

                            if (!IsSucess)
                            {
                                throw new Exception("Read Chunk Fails");
                            }
                            // Once the final chunk is read, the record's Size is replaced by the
                            // provider's FileSize, which may differ from the estimate.
                            if (ChunkDataObj.IsEOF && ItemContextObj.ProcessedItemRecord != null)
                            {
                                ItemContextObj.ProcessedItemRecord.Size = ChunkDataObj.FileSize;
                            }
                        }
                    }
                    catch (ProviderException Excep)
                    {
                        // A read failure returns at once with IsSucess false. The previous chunk's
                        // write task may still be running and stays in WriteChunkTask for the
                        // caller.
                        ResultErrorObj = new Error(ErrorCode.ProviderReadItemFailed, Excep);
                        IsSucess = false;
                        Context.UserContext.LogError(
                         new LogInformation()
                         {
                             FunctionName = nameof(ProcessDocumentChunks),
                             ItemID = SourceDocumentItem?.ItemID,
                             CategoryType = CategoryType.Document.ToString(),
                             Message = "Error processing chuncks"
                         }, Excep, HandlerLogger);
                        return ResultErrorObj;
                    }
                    // Waits for the previous chunk's write before this chunk's write starts, which
                    // keeps chunk writes strictly in order. WaitForAsyncTask skips a task that has
                    // already completed, so the Result check below is what catches a write error
                    // returned by a fast task.
                    if (WriteChunkTask != null)
                    {
                        if (WaitForAsyncTask(Context, CategoryType.Document,
                            WriteChunkTask,
                            out ResultErrorObj))
                        {
                            IsSucess = false;
                            return ResultErrorObj;
                        }
                        // Any non-null Error returned by the previous write ends the method,
                        // whether or not ValidateErrorToDisContinue calls it stopping.
                        if (WriteChunkTask.Result != null)
                        {
                            IsSucess = false;
                            return WriteChunkTask.Result;
                        }
                    }
                    // ChunkDataObj is declared inside the loop, so each task captures its own
                    // chunk and not the next one being read.
                    WriteChunkTask = new Task<Error>(() =>
                    {
                        bool Success = false;
                        // Each write keeps its own error: ResultErrorObj is reset by the loop
                        // thread while it waits on this task.
                        Error WriteErrorObj = null;
                        try
                        {
                            // WriteDocumentChunk takes the destination item created by the earlier
                            // Write and the chunk by ref.
                            Success = Context.Destination.WriteDocumentChunk(DestinationDocument,
                                                                    ref ChunkDataObj);
                            if (!Success)
                            {
                                // This plain Exception is not caught by the task's
                                // ProviderException handler, so the task faults. Reading its
                                // Result then throws, and the outer handler turns that into
                                // DestinationWriteFailed.
                                throw new Exception("Write Chunk Fails");
                            }
                        }
                        catch (ProviderException Excep)
                        {
                            WriteErrorObj = new Error(ErrorCode.DestinationWriteFailed, Excep);
                            Success = false;
                            Context.UserContext.LogError(
                            new LogInformation()
                            {
                                FunctionName = nameof(ProcessDocumentChunks),
                                ItemID = SourceDocumentItem?.ItemID,
                                CategoryType = CategoryType.Document.ToString(),
                                Message = "Error processing chuncks"
                            }, Excep, HandlerLogger);
                            return WriteErrorObj;
                        }
                        // Both operands are already bools, so the non-short-circuit & gives the
                        // same result as &&. On the last chunk the destination is marked EOF and
                        // the chunk's bytes are released.
                        if (ChunkDataObj.IsEOF & Success)
                        {
                            DestinationDocument.IsEOF = true;
                            ChunkDataObj.FileData = null;
                            WriteErrorObj = null;
                        }
                        // Progress bookkeeping runs in its own try with an empty catch, so a
                        // failure to save progress never fails the chunk write.
                        try
                        {
                            if (ItemContextObj.ProcessedItemRecord != null)
                            {
                                // Progress is (EndOffset + 1) / FileSize × 100, rounded to two
                                // decimals, and a zero FileSize counts as 100. For example, a
                                // chunk ending at offset 499 of a 2000-byte file gives 25.00.
                                ItemContextObj.ProcessedItemRecord.PercentCompleted =
                                    ChunkDataObj.FileSize == 0 ? 100
                                                               : Round(
                                                                      ((decimal)(ChunkDataObj.EndOffset + 1)
                                                                      / (decimal)ChunkDataObj.FileSize) * 100,
                                                                  2);
                                // Progress is saved only after even chunk indexes. A file of five
                                // chunks saves after chunks 0, 2 and 4, and later state updates
                                // carry the last value.
                                if (ChunkDataObj.ChunkIndex % 2 == 0)
                                {
                                    Context.UserContext.UpdateProcessedItem(ItemContextObj.ProcessedItemRecord);
                                }
                            }
                        }
                        catch { }

                        return WriteErrorObj;
                    });
                    // The write task starts while the loop goes on to read the next chunk.
                    WriteChunkTask.Start();
                    ChunkCount++;

                }
                while (!SourceDocumentItem.IsEOF);

                // make a call to writing EOF Chunk
                if (WriteChunkTask != null)
                {
                    // After the loop, the last chunk's write is awaited and its Result checked.
                    // IsSucess becomes true only if a task existed and it returned null.
                    if (WaitForAsyncTask(Context, CategoryType.Document,
                        WriteChunkTask,
                        out ResultErrorObj))
                    {
                        IsSucess = false;
                        return ResultErrorObj;
                    }
                    if (WriteChunkTask.Result != null)
                    {
                        IsSucess = false;
                        return WriteChunkTask.Result;
                    }
                    // Reached only when the final write returned null. A document that produced no
                    // write task leaves IsSucess false.
                    IsSucess = true;
                }
                return ResultErrorObj;
            }
            catch (Exception exception)
            {
                // Catches everything else, including false read results, faulted write tasks and
                // invalid casts. All of them are reported as DestinationWriteFailed.
                ResultErrorObj = new Error(ErrorCode.DestinationWriteFailed, exception);
                Context.UserContext.LogError(
                    new LogInformation()
                    {
                        FunctionName = nameof(ProcessDocumentChunks),
                        ItemID = ItemContextObj.SourceItem?.ItemID,
                        CategoryType = CategoryType.Document.ToString(),
                        Message = "Error processing chuncks"
                    }, exception, HandlerLogger);
                return ResultErrorObj;
            }
        }

        /// <summary>
        /// Makes a source read and performs a destination write
        /// </summary>
        /// <param name="ItemContextObj"></param>
        /// <param name="Context"></param>
        /// <param name="WriteDocumentTask"></param>
        /// <returns>Error Object</returns>
        protected override Error ProcessDocumentItem(ItemContext ItemContextObj,
                                                 ExecutionContext Context,
                                                 ref Task<Error> WriteDocumentTask)
        {
            // Reads the document in full when the context has none or only partial data. For
            // attachments bound to a MicrosoftFacade destination it then loads the bytes into
            // memory and returns without a task. Otherwise it waits for the previous document and
            // queues a task that converts, writes, and streams the content through
            // ProcessDocumentChunks when the converted item is partial.
            Error ResultErrorObj = null;
            DocumentItem SourceDocumentItem = null;
            DocumentItem DestinationDocumentItem = null;
            bool IsUploaded = false;
            // Local to this call, so each document has its own chunk chain and chunk tasks never
            // wait on another document's chunks.
            Task<Error> WriteChunkTask = null;
            bool IsBigContent = false;
            try
            {
                // The as cast gives null when the context holds some other item type, and that
                // forces a full read below.
                SourceDocumentItem = ItemContextObj.SourceItem != null ? ItemContextObj.SourceItem as DocumentItem : null;

                try
                {
                    // The in-memory path is used only for attachments going to a MicrosoftFacade
                    // destination.
                    IsBigContent = Destination is MicrosoftFacade && ItemContextObj.IsAttachment;
                    // read item from source if source was null for child element or if source is partial
                    if (SourceDocumentItem == null || (SourceDocumentItem != null && SourceDocumentItem.IsPartialData))
                    {
                        // Reads the full document with the folder's source ID as ParentID, or null
                        // when there is no folder.
                        SourceDocumentItem = Context.Source.ReadDocument(new ProviderSelect(ItemContextObj.SourceID)
                        {
                            ParentID = ItemContextObj.Folder?.SourceID
                        });
                    }
                    // The attachment flag is copied onto the item so that ProcessDocumentChunks
                    // can choose its in-memory branch from the item alone.
                    SourceDocumentItem.IsAttachment = ItemContextObj.IsAttachment;
                    ItemContextObj.SourceItem = SourceDocumentItem;
                    Context.UserContext.LogWarningInfo(ItemContextObj.SourceItem, null, "Document Read", HandlerLogger);
                }
                catch (ProviderException PrvExcep)
                {
                    // For attachments a read failure is neither recorded nor returned here, and
                    // processing continues. Non-attachments are recorded with true, logged and
                    // returned.
                    ResultErrorObj = new Error(ErrorCode.ProviderReadItemFailed, PrvExcep);
                    if (!ItemContextObj.IsAttachment)
                    {
                        Context.UserContext.UpdateCategoryItemState(ItemContextObj, true, ResultErrorObj);
                        Context.UserContext.LogError(
                        new LogInformation()
                        {
                            FunctionName = nameof(ProcessDocumentItem),
                            ItemID = ItemContextObj.SourceItem?.ItemID,
                            CategoryType = CategoryType.Document.ToString(),
                            Message = "Document read failed "
                        }, PrvExcep, HandlerLogger);
                        return ResultErrorObj;
                    }
                }

                //Fist Attachment read need to be done to find next chunk sizes
                //so the next read wont start from 0th byte. but from 1byte
                if (IsBigContent)
                {
                    // Load thefirst part
                    ItemContextObj.DestinationItem = SourceDocumentItem.SizeEstimate > 4194304L ? null : SourceDocumentItem;
                    // The source item is reused as the destination item only when its SizeEstimate
                    // is at most 4194304. Larger attachments get DocumentOverSize, which
                    // AddAttachment passes to ValidateErrorToDisContinue.
                    if (ItemContextObj.DestinationItem == null)
                    {
                        return new Error(ErrorCode.DocumentOverSize, new Exception("Over Size Attachment"));
                    }

                    // Reads only chunk 0, made at least as large as the attachment, so the
                    // whole attachment is carried even past the configured chunk size.
                    var chunkData = new ChunkData(Math.Max(this.MigrationSettings.Document.ChunkSize, (int)SourceDocumentItem.SizeEstimate),
                                                          SourceDocumentItem.SizeEstimate)
                    { ChunkIndex = 0 };
                    // Only this single read is attempted; a ProviderException is returned as
                    // ProviderReadItemFailed without a state update.
                    try
                    {
                        // A successful read copies the bytes onto the destination item. A false
                        // result leaves FileData as it was and still returns null.
                        if (Context.Source.ReadDocumentChunk(SourceDocumentItem,
                                                                           ref chunkData))
                        {
                            ((DocumentItem)ItemContextObj.DestinationItem).FileData = chunkData.FileData;
                        }
                        // No task is created on this path, so the caller's WriteDocumentTask keeps
                        // its previous value and AddAttachment's wait finds nothing new.
                        return null;
                    }
                    catch (ProviderException PrvExcep)
                    {
                        ResultErrorObj = new Error(ErrorCode.ProviderReadItemFailed, PrvExcep);
                        return ResultErrorObj;
                    }
                }

                // Waits for the previous document's write task. A stopping error is returned and
                // no task is created for this document.
                if (WriteDocumentTask != null && WaitForAsyncTask(Context, CategoryType.Document,
                    WriteDocumentTask,
                    out ResultErrorObj))
                {
                    return ResultErrorObj;
                }

                // The task captures SourceDocumentItem, ItemContextObj and the local
                // WriteChunkTask, and returns the last error assigned.
                WriteDocumentTask = new Task<Error>(() =>
                {
                    try
                    {
                        //Do Convert
                        DocumentItem DocumentObj = null;
                        try
                        {
                            DocumentObj = ProviderItemConveter.Convert(SourceDocumentItem, ItemContextObj.ConverterParam);
                            // Except for FileSystemFacade destinations, the converted item carries
                            // the DestinationID recorded from an earlier write. On a first run
                            // that ID is null.
                            if (!(Destination is FileSystemFacade))
                            {
                                DocumentObj.ItemID = ItemContextObj.ProcessedItemRecord?.DestinationID;
                            }
                            Context.UserContext.LogWarningInfo(DocumentObj, SourceDocumentItem.ItemID, "Document Convert", HandlerLogger);
                        }
                        catch (ConvertException ConvertExcep)
                        {
                            ResultErrorObj = new Error(ErrorCode.DestinationItemConvertionFailed, ConvertExcep);
                            Context.UserContext.UpdateCategoryItemState(ItemContextObj, true, ResultErrorObj);

                            Context.UserContext.LogError(
                            new LogInformation()
                            {
                                FunctionName = nameof(ProcessDocumentItem),
                                ItemID = ItemContextObj.SourceItem?.ItemID,
                                CategoryType = CategoryType.Document.ToString(),
                                Message = "Document Conversion failed "
                            }, ConvertExcep, HandlerLogger);

                            return ResultErrorObj;
                        }
                        // Unique naming happens only when the setting is on and the record shows
                        // RunCount 0. A missing record makes the null-conditional comparison
                        // false, so attachments never get renamed here.
                        if (MigrationSettings.Document.RequiredUniqueName)
                        {
                            if (ItemContextObj.ProcessedItemRecord?.RunCount == 0)
                            {
                                //As path is still not set we need to makesure that we dont get the name that is same but only the extension is different.
                                lock (UniqueNameLock)
                                {
                                    // EnsureUniqueName may change DocumentObj's name or parent,
                                    // and the record is updated and saved inside the lock before
                                    // the write.
                                    Context.UserContext.EnsureUniqueName(SourceDocumentItem, DocumentObj);
                                    // as unique name is not updating while uploading.. change is made to update the record with unique name.
                                    ItemContextObj.ProcessedItemRecord.DestinationParentID = DocumentObj.ParentItemID;
                                    // DestinationName is stored only when it differs from
                                    // SourceName. An unchanged name stores null, and readers fall
                                    // back to SourceName.
                                    ItemContextObj.ProcessedItemRecord.DestinationName =
                                    ItemContextObj.ProcessedItemRecord.SourceName == DocumentObj.ItemName ? null : DocumentObj.ItemName;
                                    Context.UserContext.UpdateProcessedItem(ItemContextObj.ProcessedItemRecord);
                                }
                            }
                        }

                        try
                        {
                            // Creates the destination file or item; for partial items the content
                            // follows in chunks below.
                            DestinationDocumentItem = Context.Destination.Write(DocumentObj);
                            ItemContextObj.DestinationItem = DestinationDocumentItem;
                            Context.UserContext.LogWarningInfo(
                                ItemContextObj.DestinationItem, SourceDocumentItem.ItemID, "Document Write", HandlerLogger);
                        }
                        catch (ProviderException PrvExcep)
                        {
                            // For attachments a write failure is not recorded or returned here,
                            // and the chunk step below still runs. Non-attachments are recorded
                            // with false and end the task.
                            if (!ItemContextObj.IsAttachment)
                            {
                                ResultErrorObj = new Error(ErrorCode.ProviderReadItemFailed, PrvExcep);
                                Context.UserContext.UpdateCategoryItemState(ItemContextObj, false, ResultErrorObj);
                                Context.UserContext.LogError(
                                 new LogInformation()
                                 {
                                     FunctionName = nameof(ProcessDocumentItem),
                                     ItemID = ItemContextObj.SourceItem?.ItemID,
                                     CategoryType = CategoryType.Document.ToString(),
                                     Message = "Document write failed "
                                 }, PrvExcep, HandlerLogger);
                                return ResultErrorObj;
                            }
                        }
                        // Zero length files also be partial data since data is empty it wont write first chunk till we make this check.
                        if (DocumentObj.IsPartialData)
                        {
                            // Streams the content when the converted item is partial, including
                            // zero-length files as the comment above notes. The chunk result
                            // becomes the task's Result, and the IsUploaded flag is not read
                            // afterwards.
                            ResultErrorObj = ProcessDocumentChunks(Context, ItemContextObj,
                                   ref WriteChunkTask, ItemContextObj.IsAttachment, out IsUploaded);
                        }

                        // Non-attachments record their final state here, with a null error meaning
                        // success; attachments leave state to the caller.
                        if (!ItemContextObj.IsAttachment)
                        {
                            Context.UserContext.UpdateCategoryItemState(ItemContextObj, false, ResultErrorObj);
                        }
                    }
                    catch (Exception writeExep)
                    {
                        // Any other exception in the task is recorded with false, logged and
                        // returned as the task's Result.
                        ResultErrorObj = new Error(ErrorCode.ProviderReadItemFailed, writeExep);
                        Context.UserContext.UpdateCategoryItemState(ItemContextObj, false, ResultErrorObj);
                        Context.UserContext.LogError(
                            new LogInformation()
                            {
                                FunctionName = nameof(ProcessDocumentItem),
                                ItemID = ItemContextObj.SourceItem?.ItemID,
                                CategoryType = CategoryType.Document.ToString(),
                                Message = "Document write failed "
                            }, writeExep, HandlerLogger);
                        return ResultErrorObj;
                    }
                    return ResultErrorObj;
                });

                // Starts the write task; the method then returns ResultErrorObj without waiting.
                WriteDocumentTask.Start();
            }
            catch (Exception exception)
            {
                // For attachments the error skips the state update and log, but it is still
                // returned by the final return of the method.
                ResultErrorObj = new Error(ErrorCode.ProviderReadItemFailed, exception);
                if (!ItemContextObj.IsAttachment)
                {
                    Context.UserContext.UpdateCategoryItemState(ItemContextObj, true, ResultErrorObj);
                    Context.UserContext.LogError(
                        new LogInformation()
                        {
                            FunctionName = nameof(ProcessDocumentItem),
                            ItemID = ItemContextObj.SourceItem?.ItemID,
                            CategoryType = CategoryType.Document.ToString(),
                            Message = "Document read failed "
                        }, exception, HandlerLogger);
                    return ResultErrorObj;
                }
            }
            // Normally null once a task has been started; it is the read error for an attachment
            // whose outer code failed.
            return ResultErrorObj;
        }

        /// <summary>
        /// Uploads the EML file to drive when destination fails to create message
        /// </summary>
        /// <param name="Context"></param>
        /// <param name="ItemContextObj"></param>
        /// <param name="DestinationDocumentItem"></param>
        /// <returns></returns>
        private Error UploadEMLToDrive(ExecutionContext Context, ItemContext ItemContextObj, DocumentItem DestinationDocumentItem)
        {
            // Fallback for emails the destination cannot store as messages. The source email is
            // converted to an EML DocumentItem, created on the destination with Write, then filled
            // with WriteDocumentChunk in ChunkSize slices. The incoming DestinationDocumentItem is
            // replaced by the Write result, and the method returns null on success.
            Error ErrorObj = null;
            bool IsSuccess = false;
            int ChunkCount = 0;
            int ReadLength = 0;
            int StartOffset = 0;
            // EndOffset is an inclusive end, so the first slice covers bytes 0 to ChunkSize-1.
            int EndOffset = MigrationSettings.Document.ChunkSize - 1;
            DocumentItem EMLDocumentItem = null;
            try
            {
                try
                {
                    // ConvertEMLMime casts the context's source item to EmailItem, so this is only
                    // meaningful for email contexts.
                    EMLDocumentItem
                        = ProviderItemConveter.ConvertEMLMime((EmailItem)ItemContextObj.SourceItem, ItemContextObj.ConverterParam);
                    Context.UserContext.LogWarningInfo(EMLDocumentItem, ItemContextObj.SourceItem.ItemID, "EML Convert", HandlerLogger);
                }
                catch (ConvertException cex)
                {
                    // At this point ErrorObj is still null, so the state is recorded with true and
                    // no error object, while the returned Error carries the conversion exception.
                    Context.UserContext.UpdateCategoryItemState(ItemContextObj, true, ErrorObj);
                    return new Error(ErrorCode.DestinationItemConvertionFailed, cex);
                }

                try
                {
                    //Lets write a 0 lemgth file first.
                    ReadLength = EMLDocumentItem.FileData.Length;
                    // ReadLength, taken just before this, is the EML's total byte count and is
                    // used for every EOF and end-offset test. Write creates the file and its
                    // result becomes the context's DestinationItem.
                    DestinationDocumentItem = Context.Destination.Write(EMLDocumentItem);

                    ItemContextObj.DestinationItem = DestinationDocumentItem;
                    Context.UserContext.LogWarningInfo(DestinationDocumentItem, ItemContextObj.SourceItem.ItemID, "EML Convert", HandlerLogger);
                }
                catch (ProviderException PrvExcep)
                {
                    ErrorObj = new Error(ErrorCode.ProviderReadItemFailed, PrvExcep);
                    Context.UserContext.UpdateCategoryItemState(ItemContextObj, true, ErrorObj);
                    Context.UserContext.LogError(
                        new LogInformation()
                        {
                            FunctionName = nameof(UploadEMLToDrive),
                            ItemID = DestinationDocumentItem?.ItemID,
                            CategoryType = CategoryType.Email.ToString(),
                            Message = "Upload EML To Drive failed "
                        }, PrvExcep, HandlerLogger);

                    return ErrorObj;
                }
                // A file smaller than one chunk clamps EndOffset to the length itself, not
                // length-1. For example, ChunkSize 100 and 40 bytes give EndOffset 40.
                if (EndOffset >= EMLDocumentItem.FileData.Length)
                {
                    EndOffset = EMLDocumentItem.FileData.Length;
                }
                //Chunks upload
                do
                {
                    // Object initializer assignments run in order, so GetByteChunk may move
                    // StartOffset and EndOffset through ref before those values are stored in the
                    // chunk.
                    ChunkData ChunkDataObj = new ChunkData(
                        this.MigrationSettings.Document.ChunkSize, ReadLength)
                    {
                        ChunkIndex = ChunkCount,
                        FileData =
                            Helper.GetByteChunk(ref StartOffset,
                                                ref EndOffset,
                                                EMLDocumentItem.FileData,
                                                this.MigrationSettings.Document.ChunkSize),
                        StartOffset = StartOffset,
                        EndOffset = EndOffset
                    };

                    // The next slice starts right after this slice's inclusive end.
                    StartOffset = EndOffset + 1;
                    // EOF is when the next start passes the data or the end reached the clamped
                    // length. For 250 bytes with ChunkSize 100, if GetByteChunk keeps the offsets,
                    // the slices are 0–99, 100–199 and 200–250, and the third sets EOF because 251
                    // ≥ 250.
                    if (StartOffset >= ReadLength || (EndOffset == ReadLength))
                    {
                        ChunkDataObj.IsEOF = true;
                    }

                    // If the remaining bytes fit in one more slice, the next end is clamped to
                    // ReadLength; otherwise it advances by ChunkSize. With 250 bytes, after the
                    // first slice 250 > 200 gives 199, and after the second 250 ≤ 300 gives 250.
                    if (ReadLength <= StartOffset + this.MigrationSettings.Document.ChunkSize)
                    {
                        EndOffset = ReadLength;
                    }
                    else
                    {
                        EndOffset += this.MigrationSettings.Document.ChunkSize;
                    }
                    //Write the Chunk
                    IsSuccess = Context.Destination.WriteDocumentChunk(DestinationDocumentItem,
                                                                                ref ChunkDataObj);

                    // The loop ends once the destination reports EOF, or at the first failed
                    // write, in the middle or at the end.
                    if (ChunkDataObj.IsEOF && IsSuccess)
                    {
                        // On a successful final chunk the destination is marked EOF and the bytes
                        // are released; break skips the loop condition.
                        DestinationDocumentItem.IsEOF = true;
                        ChunkDataObj.FileData = null;
                        break;
                    }

                    // Counts chunks for ChunkIndex; reached only when the write was not the final
                    // one.
                    ChunkCount++;

                }
                while (IsSuccess && !DestinationDocumentItem.IsEOF);
                // A failed write clears only this local variable, so
                // ItemContextObj.DestinationItem keeps the partly written file.
                if (!IsSuccess)
                {
                    // Sets the returned error to DestinationWriteFailed with a plain exception,
                    // which the caller stores on the item state.
                    DestinationDocumentItem = null;
                    ErrorObj = new Error(ErrorCode.DestinationWriteFailed, new Exception("Write Chunk Fails"));
                }
            }
            catch (Exception exception)
            {
                // Any other exception, such as from the cast or chunk slicing, is logged and
                // returned as ProviderReadItemFailed.
                DestinationDocumentItem = null;
                ErrorObj = new Error(ErrorCode.ProviderReadItemFailed, exception);
                Context.UserContext.LogError(
                    new LogInformation()
                    {
                        FunctionName = nameof(UploadEMLToDrive),
                        ItemID = DestinationDocumentItem?.ItemID,
                        CategoryType = CategoryType.Email.ToString(),
                        Message = "Email read failed "
                    }, exception, HandlerLogger);
                return ErrorObj;
            }
            return ErrorObj;
        }

        #endregion

        #region Contact

        /// <summary>
        /// Makes a source read and performs a destination write
        /// </summary>
        /// <param name="ItemContextObj"></param>
        /// <param name="Context"></param>
        /// <returns>Error Object</returns>
        protected override Error ProcessContactItem(ItemContext ItemContextObj, ExecutionContext Context, ref Task<Error> writetask)
        {
            // Reads the contact on the calling thread, waits for the previous contact's write,
            // then queues conversion and write as a task. Unlike the other categories, the read
            // passes no ParentID, and the task has no catch-all, so an unexpected exception faults
            // the task instead of becoming its Result.
            Error ResultErrorObj = null;
            ContactItem SourceContactItem = null;

            try
            {
                // read item from source
                try
                {
                    SourceContactItem = ItemContextObj.SourceItem != null ? ItemContextObj.SourceItem as ContactItem : null;

                    // source item can be null when this is a child item and properties were set inside the source
                    // method or it could be a partial source item
                    if (SourceContactItem == null || SourceContactItem.IsPartialData)
                    {
                        // A full read happens when the context has no ContactItem or only partial
                        // data, and it uses just the source ID.
                        SourceContactItem = Context.Source.ReadContact(new ProviderSelect(ItemContextObj.SourceID));
                    }

                    ItemContextObj.SourceItem = SourceContactItem;
                    Context.UserContext.LogWarningInfo(ItemContextObj.SourceItem, null, "Contact Read", HandlerLogger);
                }
                catch (ProviderException PrvExcep)
                {
                    ResultErrorObj = new Error(ErrorCode.ProviderReadItemFailed, PrvExcep);
                    Context.UserContext.UpdateCategoryItemState(ItemContextObj, true, ResultErrorObj);
                    Context.UserContext.LogError(
                    new LogInformation()
                    {
                        FunctionName = nameof(ProcessContactItem),
                        ItemID = ItemContextObj.SourceItem?.ItemID,
                        CategoryType = CategoryType.Contact.ToString(),
                        Message = "Contact read failed "
                    }, PrvExcep, HandlerLogger);
                    return ResultErrorObj;
                }

                // A stopping error from the previous contact's write is returned, and no task is
                // queued for this one.
                if (writetask != null && WaitForAsyncTask(Context, CategoryType.Contact,
                    writetask,
                    out ResultErrorObj))
                {
                    return ResultErrorObj;
                }
                // Exceptions other than ConvertException and ProviderException escape this lambda
                // and fault the task. WaitForAsyncTask then logs the exception thrown by Wait and
                // returns false.
                writetask = new Task<Error>(() =>
                {
                    ContactItem DestinationContact = null;
                    //Do Convert
                    try
                    {
                        DestinationContact = ProviderItemConveter.Convert(SourceContactItem, ItemContextObj.ConverterParam);
                        Context.UserContext.LogWarningInfo(
                            DestinationContact, SourceContactItem.ItemID, "Contact Convert", HandlerLogger);
                    }
                    catch (ConvertException ConvertExcep)
                    {
                        ResultErrorObj = new Error(ErrorCode.DestinationItemConvertionFailed, ConvertExcep);
                        Context.UserContext.UpdateCategoryItemState(ItemContextObj, true, ResultErrorObj);

                        Context.UserContext.LogError(
                           new LogInformation()
                           {
                               FunctionName = nameof(ProcessContactItem),
                               ItemID = ItemContextObj.SourceItem?.ItemID,
                               CategoryType = CategoryType.Contact.ToString(),
                               Message = "Contact Conversion failed "
                           }, ConvertExcep, HandlerLogger);

                        return ResultErrorObj;
                    }

                    try
                    {
                        // A successful write is recorded with false and no error, and the
                        // destination item is kept on the context.
                        ContactItem DestinationItem = Context.Destination.Write(DestinationContact);
                        ItemContextObj.DestinationItem = DestinationItem;
                        Context.UserContext.UpdateCategoryItemState(ItemContextObj, false);

                        Context.UserContext.LogWarningInfo(
                            ItemContextObj.DestinationItem, SourceContactItem.ItemID, "Contact Write", HandlerLogger);
                    }
                    catch (ProviderException PrvExcep)
                    {
                        // A write failure is recorded with false and returned as the task's
                        // Result.
                        ResultErrorObj = new Error(ErrorCode.ProviderReadItemFailed, PrvExcep);
                        Context.UserContext.UpdateCategoryItemState(ItemContextObj, false, ResultErrorObj);
                        Context.UserContext.LogError(
                        new LogInformation()
                        {
                            FunctionName = nameof(ProcessContactItem),
                            ItemID = ItemContextObj.SourceItem?.ItemID,
                            CategoryType = CategoryType.Contact.ToString(),
                            Message = "Contact write failed "
                        }, PrvExcep, HandlerLogger);
                        return ResultErrorObj;
                    }
                    return ResultErrorObj;
                });
                writetask.Start();
            }
            catch (Exception exception)
            {
                // Exceptions outside the task, such as from waiting, are recorded with true and
                // returned.
                ResultErrorObj = new Error(ErrorCode.ProviderReadItemFailed, exception);
                Context.UserContext.UpdateCategoryItemState(ItemContextObj, true, ResultErrorObj);
                Context.UserContext.LogError(
                     new LogInformation()
                     {
                         FunctionName = nameof(ProcessContactItem),
                         ItemID = ItemContextObj.SourceItem?.ItemID,
                         CategoryType = CategoryType.Contact.ToString(),
                         Message = "Contact read failed "
                     }, exception, HandlerLogger);
                return ResultErrorObj;
            }
            return ResultErrorObj;
        }
        #endregion


        #region Folder Process

        /// <summary>
        /// Migrates the category's folders from the source's folder list to the destination's
        /// folder writer, then the well-known folders that this pairing's converter looks up.
        /// </summary>
        /// <param name="Context"></param>
        /// <returns>The first error, null on success</returns>
        protected override Error ProcessCategoryFolders(CategoryJobExecutionContext Context)
        {
            // The source user's address is what the well-known folder lookups are keyed on.
            string UserEmailID = Context.Source.UserEmailID;
            Error ErrorObj = null;
            switch (Context.CategoryJob.CategoryType)
            {
                case CategoryType.Email:
                    // Every category first mirrors the source's own folders, with a null list
                    // meaning the source listing is paged.
                    ErrorObj = ProcessCategoryFolders(Context, Context.Source.ReadEmailFolders, Context.Destination.WriteEmailFolder, null);
                    // Each extra pass runs only if the previous one returned null.
                    // MicrosoftToGoogle email jobs also create the Archive and LowPriority
                    // well-known email folders through the email folder writer.
                    if (ErrorObj == null && ProviderItemConveter is MicrosoftToGoogle)
                    {
                        ErrorObj = ProcessCategoryFolders(Context, Context.Source.ReadEmailFolders, Context.Destination.WriteEmailFolder, new List<FolderItem>
                        {
                            WellKnownFolder.GetWellKnownFolder(UserEmailID, CategoryType.Mail, WellKnownFolderSupported.ArchiveEmail).Folder,
                            WellKnownFolder.GetWellKnownFolder(UserEmailID, CategoryType.Mail, WellKnownFolderSupported.LowPriorityEmail).Folder
                        });
                    }
                    // Both cross pairings create the EmailFolder well-known folder through the
                    // document folder writer. It is recorded under the email job's category, and
                    // UploadEMLToDrive reports its path for oversize emails.
                    if (ErrorObj == null && (ProviderItemConveter is MicrosoftToGoogle || ProviderItemConveter is GoogleToMicrosoft))
                    {
                        ErrorObj = ProcessCategoryFolders(Context, Context.Source.ReadEmailFolders, Context.Destination.WriteDocumentFolder, new List<FolderItem>
                        {
                            WellKnownFolder.GetWellKnownFolder(UserEmailID, CategoryType.Document, WellKnownFolderSupported.EmailFolder).Folder
                        });
                    }
                    break;
                case CategoryType.Document:
                    ErrorObj = ProcessCategoryFolders(Context, Context.Source.ReadDocumentFolders, Context.Destination.WriteDocumentFolder, null);
                    break;
                case CategoryType.Contact:
                    ErrorObj = ProcessCategoryFolders(Context, Context.Source.ReadContactFolders, Context.Destination.WriteContactFolder, null);
                    break;
                case CategoryType.Calendar:
                    ErrorObj = ProcessCategoryFolders(Context, Context.Source.ReadCalendarFolders, Context.Destination.WriteCalendarFolder, null);
                    // MicrosoftToGoogle and GoogleToGoogle calendar jobs also create the
                    // CalendarFolder well-known folder in the document store.
                    if (ErrorObj == null && (ProviderItemConveter is MicrosoftToGoogle || ProviderItemConveter is GoogleToGoogle))
                    {
                        ErrorObj = ProcessCategoryFolders(Context, Context.Source.ReadCalendarFolders, Context.Destination.WriteDocumentFolder, new List<FolderItem>
                        {
                            WellKnownFolder.GetWellKnownFolder(UserEmailID, CategoryType.Document, WellKnownFolderSupported.CalendarFolder).Folder
                        });
                    }
                    break;
            }
            // The file system destination puts the items of the source's top in the category's
            // top, which the converters find through a ROOT folder record.
            if (ErrorObj == null && Context.Destination is FilesystemUserService
                && !Context.UserContext.GetFolderItems(Context.CategoryJob.CategoryType).Any(F => F.SourceID == WellKnownFolder.ROOT_FOLDERID))
            {
                // Added only when no ROOT record exists for the category, so repeated runs do not
                // add it twice; it maps "\" to "\" with Success status.
                Context.UserContext.AddUpdateFolderItem(new Folder
                {
                    SourceID = WellKnownFolder.ROOT_FOLDERID,
                    SourceName = Context.CategoryJob.CategoryType.ToString(),
                    DestinationID = WellKnownFolder.ROOT_FOLDERID,
                    CategoryType = Context.CategoryJob.CategoryType,
                    Status = MigrationStatus.Success,
                    SourcePath = "\\",
                    DestinationPath = "\\"
                });
            }
            // The first error from the folder passes, or null; the ROOT record step is skipped
            // when there was one.
            return ErrorObj;
        }

        /// <summary>
        /// To Process folders of desired Category.
        /// Note: if folder id is given it will get the folder and return only them.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="ReadFolder"></param>
        /// <param name="WriteFolder"></param>
        /// <param name="wellKnownFolderList"></param>
        /// <returns></returns>
        private Error ProcessCategoryFolders(CategoryJobExecutionContext Context,
                                        ReadFolder ReadFolder,
                                        WriteFolder WriteFolder,
                                        List<FolderItem> WellKnownFolderList)
        {
            // 1. find the category library / email inbox from source
            // 2. Get folder iterator
            // 3. get folders from source
            // 4. call user context to create same folders in destination
            // 5. record the created folders in the mapping store

            Error ErrorObj = null;
            List<Folder> FolderList = null;
            bool PageInitialized = false;
            IPageIterator<FolderItem> srcFolders = null;
            // A non-null list switches to well-known mode. The source is not paged, the loop makes
            // exactly one pass over the given folders, and CreateRootFolder and ByFolder handling
            // still run on that pass.
            bool IsWellKnownFolder = WellKnownFolderList != null;
            CategoryJob CategroyJobObj = Context.CategoryJob;
            ModuleMigrationOptions ModuleMigrationOptions
                                    = HandlerHelper.GetModuleMigrationOptions(CategroyJobObj.CategoryType, MigrationSettings);

            // The listing page size comes from the category's module options.
            ProviderQuery ProviderQueryObj = new ProviderQuery { PageSize = ModuleMigrationOptions.ListPageSize };
            try
            {

                // The delegates' targets are the provider instances. The read provider is used to
                // re-read partial folders, and the write provider's user email builds the
                // ConverterParam; as gives null for targets of another type.
                var ReadProvider = ReadFolder.Target as IUserServices;
                var WriteProvider = WriteFolder.Target as IUserServices;

                // Get the mapping table list from user context and store it in the master folder list
                FolderList = Context.UserContext.GetFolderItems(CategroyJobObj.CategoryType);

                // do we need to process root or is all done here 
                if (!IsWellKnownFolder)
                {
                    // In normal mode the source folder listing starts here; a null iterator means
                    // nothing is processed and null is returned.
                    srcFolders = ReadFolder.Invoke(ProviderQueryObj);
                }

                if (srcFolders != null || IsWellKnownFolder)
                {
                    // The ConverterParam shares the folder list the loop appends to, so folders
                    // created earlier in the run are in the same list object the converter
                    // receives.
                    ConverterParam ConvertParamObj
                        = new ConverterParam(WriteProvider.UserEmailID, CategroyJobObj.CategoryType, MigrationSettings)
                    { Folders = FolderList };

                    do
                    {
                        List<FolderItem> SourceFolderList = null;
                        // Normal mode takes one page per pass; well-known mode starts from an
                        // empty list that the first-pass block fills.
                        if (!IsWellKnownFolder)
                        {
                            SourceFolderList = srcFolders.GetPageData();
                        }
                        else
                        {
                            SourceFolderList = new List<FolderItem>();
                        }

                        // Runs only on the first page. It appends well-known folders and creates
                        // the root entry before any folder of the page is processed.
                        if (!PageInitialized)
                        {
                            // if wellknown add the folders to the batch list...
                            //eg: archieve ,inbox, sentbox, junkemail, User imported

                            if (IsWellKnownFolder) { SourceFolderList.AddRange(WellKnownFolderList); }


                            // With CreateRootFolder, a synthetic "ROOT" folder is inserted at the
                            // front unless a successful ROOT record already exists. Its name is
                            // the user's SourceEmailID, and its FolderType follows the category:
                            // Document gives Drive, and anything unlisted gives Unknown.
                            if (ModuleMigrationOptions.CreateRootFolder)
                            {
                                if (!PageInitialized
                                    && FolderList.Where(folder => folder.SourceID == "ROOT"
                                                            && folder.Status == MigrationStatus.Success)
                                                          .FirstOrDefault() == null)
                                {
                                    FolderType RootFolderType = FolderType.Unknown;

                                    switch (CategroyJobObj.CategoryType)
                                    {
                                        case CategoryType.Document: RootFolderType = FolderType.Drive; break;
                                        case CategoryType.Calendar: RootFolderType = FolderType.Calendar; break;
                                        case CategoryType.Contact: RootFolderType = FolderType.Contact; break;
                                        case CategoryType.Email: RootFolderType = FolderType.Email; break;
                                    }

                                    // Inserting at index 0 makes ROOT the first folder written,
                                    // ahead of the page's own folders.
                                    SourceFolderList.Insert(0, new FolderItem(Context.Source.UserEmailID, null)
                                    {
                                        ItemName = Context.UserContext.User.SourceEmailID,
                                        ItemID = "ROOT",
                                        IsRootFolder = true,
                                        FolderType = RootFolderType,
                                        Path = "\\"
                                    });
                                }
                            }
                            else if (ModuleMigrationOptions.SplitType == JobSplitType.ByFolder)
                            {
                                // In ByFolder mode without CreateRootFolder, MicrosoftUserService
                                // sources in categories other than Calendar and Email get a
                                // ROOT-to-ROOT mapping stored directly, without writing anything
                                // to the destination.
                                if (FolderList.Where(folder => folder.SourceID == "ROOT").FirstOrDefault() == null
                                    && ReadProvider is MicrosoftUserService
                                    && CategroyJobObj.CategoryType != CategoryType.Calendar
                                    && CategroyJobObj.CategoryType != CategoryType.Email)
                                {
                                    Folder Foldr = new Folder()
                                    {
                                        SourceName = "",
                                        SourceID = "ROOT",
                                        DestinationName = "",
                                        DestinationID = "ROOT",
                                        CategoryType = CategroyJobObj.CategoryType,
                                        Status = MigrationStatus.Success,
                                        SourcePath = "\\",
                                        DestinationPath = "\\"
                                    };
                                    // Saved to the store and added to the in-memory list, so the
                                    // ROOT check and the parent lookups see it at once.
                                    Context.UserContext.AddUpdateFolderItem(Foldr);
                                    FolderList.Add(Foldr);
                                }
                            }
                        }
                        PageInitialized = true;

                        // Folders are handled one by one in page order, each through read,
                        // convert, optional rename, write, and record update.
                        foreach (FolderItem FolderItemObj in SourceFolderList)
                        {
                            // An error left by the previous folder that ValidateErrorToDisContinue
                            // calls stopping ends the whole method with that error.
                            if (ValidateErrorToDisContinue(Context, CategroyJobObj.CategoryType, ErrorObj, out ErrorObj))
                            {
                                return ErrorObj;
                            }
                            FolderItem SourcefolderItem = FolderItemObj;

                            // Root folders from the source are skipped unless CreateRootFolder is
                            // set, which also covers the synthetic ROOT inserted above.
                            if (!SourcefolderItem.IsRootFolder ||
                                ModuleMigrationOptions.CreateRootFolder)
                            {
                                // skip if the mapping store already knows about this folder item
                                Folder Foldr
                                    = FolderList.Where(folder =>
                                        folder.SourceID == SourcefolderItem.ItemID).FirstOrDefault();

                                // A folder with a record of any status other than Failed is
                                // skipped. A failed one is retried and its record reused, and a
                                // folder with no record gets a new one after the write.
                                if (Foldr == null || (Foldr != null && Foldr.Status == MigrationStatus.Failed))
                                {
                                    var SourceProviderSelect
                                        = new ProviderSelect(SourcefolderItem.ItemID);

                                    try
                                    {
                                        switch (CategroyJobObj.CategoryType)
                                        {
                                            case CategoryType.Document:
                                                // Each category re-reads a partial folder through
                                                // its own read method; other categories keep the
                                                // listing item.
                                                if (SourcefolderItem.IsPartialData)
                                                {
                                                    SourcefolderItem
                                                        = ReadProvider.ReadDocumentFolder(SourceProviderSelect);
                                                }
                                                break;
                                            case CategoryType.Calendar:
                                                if (SourcefolderItem.IsPartialData)
                                                { SourcefolderItem = ReadProvider.ReadCalendarFolder(SourceProviderSelect); }
                                                break;
                                            case CategoryType.Contact:
                                                if (SourcefolderItem.IsPartialData)
                                                { SourcefolderItem = ReadProvider.ReadContactFolder(SourceProviderSelect); }
                                                break;
                                            case CategoryType.Email:
                                                if (SourcefolderItem.IsPartialData)
                                                { SourcefolderItem = ReadProvider.ReadEmailFolder(SourceProviderSelect); }
                                                break;
                                            default:
                                                break;
                                        }
                                        Context.UserContext.LogWarningInfo(
                                          SourcefolderItem, null, "Folder Read", HandlerLogger);
                                    }
                                    catch (ProviderException PrvExcep) 
                                    {
                                        // A read failure marks the folder record failed. Then the
                                        // folder is skipped, or the method stops when the
                                        // provider's error is stopping.
                                        UpdateFolderRecordToFailed(
                                                "Folder read falied", PrvExcep,
                                                Foldr, SourcefolderItem,
                                                CategroyJobObj.CategoryType,
                                                Context.UserContext
                                                );
                                        if (ValidateErrorToDisContinue(Context, Context.CategoryJob.CategoryType, PrvExcep.Error, out ErrorObj))
                                        {
                                            return ErrorObj;
                                        }
                                        continue;
                                    }

                                    // A folder listed under ROOT keeps that parent even if the
                                    // full re-read returned a different one, so it stays linked to
                                    // the synthetic root.
                                    if (FolderItemObj.ParentItemID == "ROOT")
                                    {
                                        SourcefolderItem.ParentItemID = FolderItemObj.ParentItemID;
                                    }

                                    FolderItem ConvertedFolder = null;
                                    try
                                    {
                                        // Conversion uses the shared ConverterParam with the
                                        // current folder list.
                                        ConvertedFolder = ProviderItemConveter.Convert(SourcefolderItem,
                                                                                      ConvertParamObj);
                                        Context.UserContext.LogWarningInfo(ConvertedFolder,
                                            SourcefolderItem.ItemID, "Folder Convert", HandlerLogger);
                                    }
                                    catch (ConvertException convertExcep)
                                    {
                                        // A conversion failure marks the folder failed and moves
                                        // on, without asking ValidateErrorToDisContinue whether to
                                        // stop.
                                        UpdateFolderRecordToFailed(
                                                "Folder convert falied", convertExcep,
                                                Foldr, SourcefolderItem,
                                                CategroyJobObj.CategoryType,
                                                Context.UserContext
                                                );
                                        continue;
                                    }

                                    // Renaming, when required, uses the in-memory folder list
                                    // only, so it sees folders recorded so far in this run plus
                                    // those loaded at start.
                                    if (ModuleMigrationOptions.RequiredUniqueName)
                                    {
                                        SetUniqueFolderName(FolderList, ConvertedFolder);
                                    }

                                    // When the source parent is unknown, it is derived from the
                                    // converted folder's '/'-separated Path, and it stays null
                                    // when no record has that parent path.
                                    if (SourcefolderItem.ParentItemID == null)
                                    {
                                        SourcefolderItem.ParentItemID
                                    = GetSourceFolderParentID(ConvertedFolder, FolderList);
                                    }

                                    FolderItem DestinationFolder = null;
                                    try
                                    {
                                        // Invokes the destination's folder writer; a null result
                                        // without an exception is treated as a failure below.
                                        DestinationFolder = WriteFolder.Invoke(ConvertedFolder);
                                        Context.UserContext.LogWarningInfo(DestinationFolder,
                                            SourcefolderItem.ItemID, "Folder Write", HandlerLogger);
                                    }
                                    catch (ProviderException PrvExcep)
                                    {
                                        UpdateFolderRecordToFailed(
                                                "Folder write falied", PrvExcep,
                                                Foldr, SourcefolderItem,
                                                CategroyJobObj.CategoryType,
                                                Context.UserContext
                                                );
                                        if (ValidateErrorToDisContinue(Context, Context.CategoryJob.CategoryType, PrvExcep.Error, out ErrorObj))
                                        {
                                            return ErrorObj;
                                        }
                                        continue;
                                    }

                                    // A first-time folder gets a record built from the source
                                    // item; a retried folder reuses its failed record.
                                    if (Foldr == null)
                                    {
                                        Foldr = new Folder()
                                        {
                                            CategoryType = CategroyJobObj.CategoryType,
                                            SourceID = SourcefolderItem.ItemID,
                                            SourceParentID = SourcefolderItem.ParentItemID,
                                            SourceName = SourcefolderItem.ItemName,
                                            SourcePath = SourcefolderItem.Path,
                                            IsMakedForMigration = SourcefolderItem.IsMakedForMigration,
                                        };
                                    }
                                    // The previous error is cleared before the outcome is set, so
                                    // a retried folder that now succeeds carries no stale error.
                                    Foldr.Error = null;
                                    // SourcePath is computed only if the record has none, from the
                                    // parent record's path.
                                    Foldr.SourcePath = GetSourceFolderPath(Foldr, FolderList);

                                    // A null destination folder marks the record failed with the
                                    // current ErrorObj, which may be null.
                                    if (DestinationFolder == null)
                                    {
                                        Foldr.Status = MigrationStatus.Failed;
                                        Foldr.Error = ErrorObj;
                                    }
                                    else
                                    {
                                        Foldr.DestinationID = DestinationFolder.ItemID;
                                        Foldr.DestinationParentID = DestinationFolder.ParentItemID;
                                        // DestinationName is stored only when the destination
                                        // renamed the folder; otherwise null means it equals
                                        // SourceName.
                                        Foldr.DestinationName = SourcefolderItem.ItemName != DestinationFolder.ItemName
                                            ? DestinationFolder.ItemName : null;
                                        Foldr.Status = MigrationStatus.Success;
                                        Foldr.DestinationPath = GetDestinationFolderPath(Foldr, FolderList);
                                    }
                                    // Paths that match are stored once. A null DestinationPath
                                    // makes GetDestinationFolderPath fall back to SourcePath for
                                    // children.
                                    if (Foldr.DestinationPath == Foldr.SourcePath)
                                    {
                                        Foldr.DestinationPath = null;
                                    }
                                    Foldr.CompletedOn = DateTime.Now;
                                    Context.UserContext.AddUpdateFolderItem(Foldr);
                                    // Added to the in-memory list so that later folders in the
                                    // same run find it as a parent and count it for unique names.
                                    FolderList.Add(Foldr);
                                    // Counts folders actually written or marked failed after a
                                    // write attempt; skipped and early-failed folders are not
                                    // counted.
                                    CategroyJobObj.ProcessedCount++;
                                }
                            }
                        }
                        SourceFolderList = null;
                        // The job is saved after each page, including its ProcessedCount.
                        Context.UserContext.UpdateCategoryJob(CategroyJobObj);


                        // This condition will make sure this thread exits instead of iterating if both
                        //source is null and target is wellknown folder
                        // if wellknown folder is not null, then it doesnt have any pages.

                    } while (!IsWellKnownFolder && srcFolders.HasNextPage());
                }
            }
            catch (Exception exception)
            {
                Context.UserContext.LogError(
                   new LogInformation()
                   {
                       CategoryType = CategroyJobObj.CategoryType.ToString(),
                       Message = nameof(ProcessCategoryFolders)
                   }, exception, HandlerLogger);
                // Unexpected exceptions end folder processing with ErrorCode.Exception; records
                // already saved stay in the store.
                ErrorObj = new Error(ErrorCode.Exception, exception);
            }
            return ErrorObj;
        }

        /// <summary>
        /// This func renames the destination name if found the same name already exist in same hierarchy
        /// </summary>
        /// <param name="FolderList"></param>
        /// <param name="ConvertedItem"></param>
        private void SetUniqueFolderName(List<Folder> FolderList, FolderItem ConvertedItem)
        {
            // Caps the search for a free name at 500 candidates.
            int MaxRecursionBreak = 500;
            // Counts siblings under the same destination parent whose effective destination name
            // matches, ignoring case, as in "Docs" and "docs".
            int CountWithSameName
                    = FolderList.Where(folder =>
                        HandlerHelper.GetItemDestinationName(folder).ToLower() == ConvertedItem.ItemName.ToLower()
                        && folder.DestinationParentID == ConvertedItem.ParentItemID)
                                        .Count();

            if (CountWithSameName > 0)
            {
                int CountWithSameNameInner = 0;
                string NextName = null;
                do
                {
                    // Candidates are built from the original name and a counter that starts at the
                    // number of clashes, and the counter grows by one for each candidate that is
                    // also taken.
                    NextName = Helper.PrepareFileFolderNameWithCounter(ConvertedItem.ItemName, CountWithSameName);
                    CountWithSameNameInner
                        = FolderList.Where(folder =>
                                    HandlerHelper.GetItemDestinationName(folder).ToLower() == NextName.ToLower()
                                && folder.DestinationParentID == ConvertedItem.ParentItemID)
                                .Count();
                    // A clash on the candidate moves the counter on; no clash ends the loop with
                    // that candidate.
                    if (CountWithSameNameInner > 0)
                    {
                        CountWithSameName++;
                    }
                    MaxRecursionBreak--;
                } while (CountWithSameNameInner != 0 && MaxRecursionBreak > 0);
                // After 500 attempts the last candidate is used even if it still clashes.
                ConvertedItem.ItemName = NextName;
            }
        }

        /// <summary>
        /// if operation to create folders fail,then update the mapping table.
        /// </summary>
        /// <param name="Message"></param>
        /// <param name="exception"></param>
        /// <param name="FolderRecord"></param>
        /// <param name="Folder"></param>
        /// <param name="CategoryType"></param>
        /// <param name="UserContext"></param>
        private void UpdateFolderRecordToFailed(string Message, Exception exception, Folder FolderRecord,
            FolderItem Folder, CategoryType CategoryType, UserContext UserContext)
        {
            // Read, convert and write failures are all stored under the ProviderReadItemFailed
            // code, with the message naming the stage.
            Error ErrorObj = new Error(ErrorCode.ProviderReadItemFailed, exception);
            UserContext.LogError(new LogInformation()
            {
                ItemID = Folder?.ItemID,
                CategoryType = CategoryType.ToString(),
                Message = Message
            }, exception, HandlerLogger);

            // Without a record, a new one is built from the folder item when available, or holds
            // only the category when the item is null.
            if (FolderRecord == null)
            {
                FolderRecord = new Folder() { CategoryType = CategoryType };
                if (Folder != null)
                {
                    FolderRecord.SourceID = Folder.ItemID;
                    FolderRecord.SourceParentID = Folder.ParentItemID;
                    FolderRecord.SourceName = Folder.ItemName;
                    FolderRecord.SourcePath = Folder.Path; // Microsoft.Graph does not give path.
                    FolderRecord.IsMakedForMigration = Folder.IsMakedForMigration;
                }
            }
            FolderRecord.Status = MigrationStatus.Failed;
            FolderRecord.Error = ErrorObj;
            FolderRecord.CompletedOn = DateTime.Now;
            // Saved to the store only; the in-memory folder list is not changed here.
            UserContext.AddUpdateFolderItem(FolderRecord);
        }

        #endregion

        #region Custom Category Main Processing and Retry Functions


        /// <summary>
        /// Processes the whole category (Email, Document, Calendar, Contact) in batches
        /// </summary>
        /// <param name="BatchContext"></param>
        /// <returns>Error Object</returns>
        protected override Error ProcessCategoryMain(BatchExecutionContext Context) //Handler will assign specific batch context. 
        {
            // execute task in batch and wait for all of its children to finish
            Error ResultErrorObj = null;
            // One write task shared across the batch through ref. Each item's function waits for
            // the previous item's write before starting its own.
            Task<Error> WriteTask = null;
            try
            {
                foreach (var Item in Context.ToProcessItemsContexts)
                {
                    try
                    {
                        // Checked before every item. Once the batch's error queue has anything,
                        // DisContinuedDueToErrors is added to both queues and the rest of the
                        // batch is skipped.
                        if (Context.ErrorQueue.Count > 0)
                        {
                            // If There is error in the error queue then dont process any batch.
                            // This is intentionaley placed inside the loop so that we can dequeue and send the erros faster
                            // bring all tasks to ERROR_NON_RECOVERABLE status so that remaining batches wont be paralelized.
                            Error Err = new Error(ErrorCode.DisContinuedDueToErrors);
                            Context.ErrorQueue.Enqueue(Err);
                            Context.ProducerConsumer.ErrorQueue.Enqueue(Err);
                            break;
                        }

                        // Calls the category's item function chosen by
                        // GetCategoryJobExecutionFunction, such as ProcessEmailItem for email
                        // jobs.
                        ResultErrorObj = Context.CategoryItemProcessingFunction.Invoke(
                                                                            Item
                                                                            , Context
                                                                            , ref WriteTask);


                        // Stopping errors go to the batch queue and to the producer-consumer
                        // queue, which the page loop in ProcessCategoryInBatchs checks before
                        // reading more pages.
                        if (ValidateErrorToDisContinue(
                            Context, Context.CategoryJob.CategoryType, ResultErrorObj, out ResultErrorObj))
                        {
                            Context.ErrorQueue.Enqueue(ResultErrorObj);
                            Context.ProducerConsumer.ErrorQueue.Enqueue(ResultErrorObj);
                            break;
                        }
                    }
                    catch (Exception Excep)
                    {
                        // An exception from one item is logged and the loop goes on to the next
                        // item.
                        Context.UserContext.LogError(
                                new LogInformation()
                                {
                                    ItemID = Item != null ? Item.SourceID : null,
                                    CategoryType = Context.CategoryJob.CategoryType.ToString(),
                                    Message = "ProcessCategoryMain() - foreach loop : "
                                }, Excep, HandlerLogger);
                    }
                }
                // The last item's write must finish before the batch reports that it is complete.
                // WaitForAsyncTask logs a faulted write instead of throwing, so the batch still reports.
                WaitForAsyncTask(Context, Context.CategoryJob.CategoryType, WriteTask, out _);

                // Callback that raises the batch completed event.
                // this is how the parent knows that this particular batch has been completed.
                Context.RaiseOnCompletedEvent();
            }
            catch (Exception Excep)
            {
                Context.UserContext.LogError(
                           new LogInformation()
                           {
                               ItemID = null,
                               CategoryType = Context.CategoryJob.CategoryType.ToString(),
                               Message = "ProcessCategoryMain() "
                           }, Excep, HandlerLogger);
            }
            // The last result left by ValidateErrorToDisContinue, or null when the batch was
            // empty.
            return ResultErrorObj;
        }

        /// <summary>
        /// This Process methods does following things
        /// 1. Creates First batch. Gets the given query
        /// 2. Iterate through the item to create batches. But IS NOT PARIALLELIZED yet.
        /// // as we need to complete the existence check of all these items
        /// 3. Create and updates ProccessedItem Records. Now all the items ProcessItm in DB have one to one relaton
        /// with destination items.
        /// But this record is NOT cmplete with destination ID)
        /// 4. Initializes the BatchExecution context and send to producer consumer.
        /// Producer consumer will Enque the batch
        /// And the BatchExec task will dequeue object and executes the ProcessCategoryMain.
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        protected override Error ProcessCategoryInBatchs<T>(CategoryJobExecutionContext Context)
        {
            // Pages the source listing on one thread and creates or updates all ProcessedItem
            // records before any batch runs. It queues batches of two on the producer-consumer and
            // makes sure at least one batch exists for the job. Always returns null; failures are
            // logged or put on the error queues.
            Error ErrorObj = null;
            try
            {
               
                List<ProviderItem> ToProcessItems = new List<ProviderItem>();
                List<ProcessedItem> ProcessedItems = new List<ProcessedItem>();
                List<ItemContext> ToProcessItemsContexts = new List<ItemContext>();
                // The folder list is loaded once and shared by every batch and every
                // ConverterParam of this job.
                List<Folder> FolderList = Context.UserContext.GetFolderItems(Context.CategoryJob.CategoryType);

                Folder FolderObj = null;
                // A FolderID of 0 means the whole category. Otherwise the listing is limited to
                // that folder's source ID, and it stays unrestricted if the ID is not in the list.
                if (Context.CategoryJob.FolderID != 0)
                {
                    FolderObj = FolderList.Where(f => f.ID == Context.CategoryJob.FolderID).FirstOrDefault();
                }

                //Day Wise Migration
                DateTime FromDate = DateTime.MinValue;
                ModuleMigrationOptions ModuleMigrationOptions
                        = HandlerHelper.GetModuleMigrationOptions(Context.CategoryJob.CategoryType, MigrationSettings);
                // ByDuration jobs use their From date unchanged; other jobs let the user context
                // work out the start date from From, category and folder.
                if (ModuleMigrationOptions.SplitType == JobSplitType.ByDuration)
                {
                     FromDate = Context.CategoryJob.From;
                }
                else
                {
                    FromDate = Context.UserContext.GetCategoryFromDate(Context.CategoryJob.From, Context.CategoryJob.CategoryType, FolderObj);
                }


                ProviderQuery ProviderQueryObj
                    = new ProviderQuery
                    {
                        From = FromDate,
                        To = Context.CategoryJob.To,
                        ParentID = FolderObj?.SourceID,
                        PageSize = ModuleMigrationOptions.ListPageSize
                    };

                IPageIterator<T> Sources = null;
                // The category's listing is cast to the caller's T; categories not listed here
                // leave Sources null.
                switch (Context.CategoryJob.CategoryType)
                {
                    case CategoryType.Document:
                        Sources = (IPageIterator<T>)Context.Source.ReadDocuments(ProviderQueryObj);
                        break;
                    case CategoryType.Email:
                        Sources = (IPageIterator<T>)Context.Source.ReadEmails(ProviderQueryObj);
                        break;
                    case CategoryType.Calendar:
                        Sources = (IPageIterator<T>)Context.Source.ReadCalendars(ProviderQueryObj);
                        break;
                    case CategoryType.Contact:
                        Sources = (IPageIterator<T>)Context.Source.ReadContact(ProviderQueryObj);
                        break;
                }
                // The item and main functions are chosen once and stored on every batch.
                GetCategoryJobExecutionFunction(Context.CategoryJob.CategoryType, out var CategoryItemProcessing, out var CategoryMainProcessing);

                ConverterParam ConverterParam
                    = new ConverterParam(Context.Destination.UserEmailID, Context.CategoryJob.CategoryType, MigrationSettings)
                { Folders = FolderList };

                do
                {
                    List<T> Items = null;
                    try
                    {
                        // A page read failure is reported on both error queues and ends paging.
                        // Items staged before it are still batched below.
                        Items = Sources.GetPageData();
                    }
                    catch (ProviderException PrvExcep)
                    {
                        Error PrvError = new Error(ErrorCode.ProviderReadItemFailed, PrvExcep);
                        Context.UserContext.LogError(
                                new LogInformation()
                                {
                                    FunctionName = nameof(ProcessCategoryFolders),
                                    CategoryType = Context.CategoryJob.CategoryType.ToString(),
                                    Message = "Get page failed "
                                }, PrvExcep, HandlerLogger);

                        // Notify other batch threads through ProducerConsumer that this job has failed
                        Context.ErrorQueue.Enqueue(PrvError);
                        Context.ProducerConsumer.ErrorQueue.Enqueue(PrvError);
                        break;
                    }

                    //create batch
                    int BatchSize = 2;

                    // Each item on the page is checked against its existing record to decide
                    // whether it is migrated again.
                    foreach (var item in Items)
                    {
                        ProviderItem SourceItem = item as ProviderItem;

                        ProcessedItem processedItemObj 
                            = Context.UserContext.GetProcessedItem(SourceItem.ItemID, Context.CategoryJob.CategoryType);
                        
                        // if the recod is successfully processed do not replicate it again
                        if (processedItemObj != null)
                        {
                            // Records with Success, ToRetry or Failed status are skipped for
                            // email, contact and calendar items. Documents are skipped only when
                            // ItemDateTime is unchanged, so an edited document is migrated again,
                            // and records in any other status are always staged again.
                            if ((processedItemObj.Status == MigrationStatus.Success
                               || processedItemObj.Status == MigrationStatus.ToRetry
                               || processedItemObj.Status == MigrationStatus.Failed))
                            {
                                if ((processedItemObj.CategoryType == CategoryType.Email ||
                                    processedItemObj.CategoryType == CategoryType.Contact ||
                                    processedItemObj.CategoryType == CategoryType.Calendar ||
                                    (Context.CategoryJob.CategoryType == CategoryType.Document && processedItemObj.ItemDateTime == SourceItem.ItemDateTime)))
                                {
                                    continue;
                                }
                            }

                            // As the source data changed and this migration job is an addition to previous job
                            // we need to update it in the processedItem Record also
                            processedItemObj.SourceParentID = SourceItem.ParentItemID; 
                            // The existing record is refreshed with the source's current name,
                            // size and time, then tied to this job.
                            processedItemObj.SourceName = SourceItem.ItemName;
                            processedItemObj.Size = SourceItem.SizeEstimate;
                            processedItemObj.ItemDateTime = SourceItem.ItemDateTime;
                            processedItemObj.CategoryJobID = Context.CategoryJob.ID;
                            processedItemObj.UserJobID = Context.UserContext.UserJob.ID;
                            // Marked InProgress with RunCount raised, so unique naming in
                            // ProcessDocumentItem runs only for records with RunCount still 0.
                            processedItemObj.Status = MigrationStatus.InProgress;
                            processedItemObj.RunCount++;
                        }
                        else
                        {
    
                            // A new record takes the default status and RunCount.
                            processedItemObj = new ProcessedItem()
                            {
                                SourceID = SourceItem.ItemID,
                                SourceParentID = SourceItem.ParentItemID,
                                SourceName = SourceItem.ItemName,
                                Size = SourceItem.SizeEstimate,
                                ItemDateTime = SourceItem.ItemDateTime,
                                CategoryType = Context.CategoryJob.CategoryType,
                                CategoryJobID = Context.CategoryJob.ID,
                                UserJobID = Context.UserContext.UserJob.ID
                            };
                        }
                        // The two lists grow in step; ToProcessItems' count drives batching.
                        ProcessedItems.Add(processedItemObj);
                        ToProcessItems.Add(SourceItem);


                        // Create Batch only when the desired batch size is filled
                        if (ToProcessItems.Count % BatchSize == 0
                            )
                        {
                            // Runs after every second staged item, and the lists are reset inside.
                            // Five items give batches of 2 and 2 here and 1 after the loop.
                            CreateBatch();
                        }
                    }
                    // If Producer consumer queue had error, dont go for next item. Just empty DB.
                } while (Context.ProducerConsumer.ErrorQueue.Count <= 0 && Sources.HasNextPage());
                // Flushes a partial last batch. If nothing was staged and no batch exists yet for
                // this job, an empty batch is queued so the job still has one.
                if (ToProcessItems.Count > 0)
                {
                    CreateBatch();
                }
                else if (Context.CategoryJob.BatchsCreatedCount == 0)
                {
                    CreateBatch();
                }

                #region Local Function

                // Saves the staged records, pairs each record with its staged source item, wraps
                // them in a BatchExecutionContext with the shared producer-consumer, subscribes
                // the completion handler, counts the batch, queues it, and starts new staging
                // lists.
                void CreateBatch()
                {
                    // Open Transaction to update progress and put those items in the producer queue.
                    Context.UserContext.AddUpdateProcessedItem(ProcessedItems);

                    // Each context gets its source item by matching ItemID; an ID not found leaves
                    // SourceItem null, and the item function then reads it from the source.
                    ToProcessItemsContexts =
                        ProcessedItems.Select(item =>
                        new ItemContext(item.SourceID, FolderObj, Context.CategoryJob)
                        {
                            SourceItem = ToProcessItems.Where(p => p.ItemID == item.SourceID).FirstOrDefault(),
                            ProcessedItemRecord = item,
                            ConverterParam = ConverterParam
                        }).ToList();

                    // use subsribe pattern to batch the already done job and notify its completion.
                    BatchExecutionContext batchExecutionContext =
                        new BatchExecutionContext(
                                                    Context.UserContext,
                                                    Context.UserContext.Source,
                                                    Context.UserContext.Destination,
                                                    Context.CategoryJob)
                        {
                            ToProcessItemsContexts = ToProcessItemsContexts,
                            FolderList = FolderList,
                            CategoryItemProcessingFunction = CategoryItemProcessing,
                            CategoryMainProcessingFunction = CategoryMainProcessing,
                            ProducerConsumer = Context.ProducerConsumer
                        };
                    // The completion handler is subscribed before the batch is queued, so it
                    // cannot miss the event.
                    batchExecutionContext.OnCompleted +=
                        new ExecutionContext.Completed(OnProcessCategortJobBacthCompleted);
                    // Counted before it is queued, so a batch that finishes at once sees itself counted.
                    Context.CategoryJob.BatchsCreatedCount++;
                    Context.ProducerConsumer.AddItem(batchExecutionContext);

                    // New lists instead of clearing the old ones, because the queued batch keeps a
                    // reference to its ToProcessItemsContexts list.
                    ToProcessItems = new List<ProviderItem>();
                    ProcessedItems = new List<ProcessedItem>();
                    ToProcessItemsContexts = new List<ItemContext>();
                }
                #endregion
            }
            catch (Exception exception)
            {
                // Exceptions are logged only, and the method still returns null.
                Context.UserContext.LogError(
                    new LogInformation()
                    {
                        CategoryType = Context.CategoryJob.CategoryType.ToString(),
                        Message = "ProcessItemsInBatch()  "
                    }, exception, HandlerLogger);
            }
            return ErrorObj;
        }

        /// <summary>
        /// Same batch staging varaiables as ProccessCategory inbatch.
        /// BatchSize Can be given here directly but to maintain uniformity it is being calucalted based on their type for now
        /// </summary>
        /// <param name="Context"></param>
        /// <returns></returns>
        protected override Error ProcessCategoryRetryInBatchs(CategoryJobExecutionContext Context)
        {
            // Same batch staging varaiables as ProccessCategory inbatch
            // create batch based on this set of item.
            Error ErrorObj = null;
            try
            {
                ModuleMigrationOptions ModuleMigrationOptions
                    = HandlerHelper.GetModuleMigrationOptions(Context.CategoryJob.CategoryType, MigrationSettings);

                List<ProcessedItem> ProcessedItems = new List<ProcessedItem>();
                List<ItemContext> ToProcessItemsContexts = new List<ItemContext>();
                List<Folder> FolderList = Context.UserContext.GetFolderItems(Context.CategoryJob.CategoryType);
                Folder FolderObj = null;
                GetCategoryJobExecutionFunction(Context.CategoryJob.CategoryType, out var CategoryItemProcessing, out var CategoryMainProcessing);
                ConverterParam ConverterParam
                    = new ConverterParam(Context.Destination.UserEmailID, Context.CategoryJob.CategoryType, MigrationSettings)
                { Folders = FolderList };

                int BatchSize = 2;

                // Batches the records returned by GetItemsRetry for this category into groups of
                // two. No source listing is done; each item function reads its item from the
                // source because no SourceItem is set.
                foreach (var ProcessedItemObj
                    in Context.UserContext.GetItemsRetry(Context.CategoryJob.CategoryType, true))
                {
                    // get folder object from user context
                    FolderObj = FolderList.Where(f => f.SourceID == ProcessedItemObj.SourceParentID).FirstOrDefault();

                    ProcessedItems.Add(ProcessedItemObj);
                    ProcessedItemObj.CategoryJobID = Context.CategoryJob.ID;
                    ProcessedItemObj.UserJobID = Context.UserContext.UserJob.ID;
                    // Retried records go back to InProgress under this job, with RunCount raised
                    // again.
                    ProcessedItemObj.Status = MigrationStatus.InProgress;
                    ProcessedItemObj.RunCount++; //This is the 2nd++

                    // The context has no SourceItem, which forces each item function to read the
                    // item in full.
                    ItemContext ItemContextObj
                          = new ItemContext(ProcessedItemObj.SourceID, FolderObj, Context.CategoryJob)
                          {
                              ProcessedItemRecord = ProcessedItemObj,
                              ConverterParam = ConverterParam
                          };
                    ToProcessItemsContexts.Add(ItemContextObj);
                    // Batches are cut at every second context, as in the main batching method.
                    if (ToProcessItemsContexts.Count % BatchSize == 0)
                    {
                        CreateBatch();
                    }


                }
                // Flushes the remainder, or creates one empty batch when nothing was found and no
                // batch exists yet.
                if (ToProcessItemsContexts.Count() > 0)
                {
                    CreateBatch();
                }
                else if (Context.CategoryJob.BatchsCreatedCount == 0)
                {
                    CreateBatch();
                }

                #region Local Funcitons
                // Same steps as the main batching method's CreateBatch, except that the item
                // contexts are built in the loop instead of matched to source items.
                void CreateBatch()
                {
                    // Open Transaction to update progress and put those items in the producer queue.
                    Context.UserContext.AddUpdateProcessedItem(ProcessedItems);

                    // use subsribe apttern to batch teh already done job and notify its completion.
                    BatchExecutionContext batchExecutionContext =
                        new BatchExecutionContext(
                                                    Context.UserContext,
                                                    Context.UserContext.Source,
                                                    Context.UserContext.Destination,
                                                    Context.CategoryJob)
                        {
                            ToProcessItemsContexts = ToProcessItemsContexts,
                            FolderList = FolderList,
                            CategoryItemProcessingFunction = CategoryItemProcessing,
                            CategoryMainProcessingFunction = CategoryMainProcessing,
                            ProducerConsumer = Context.ProducerConsumer
                        };

                    batchExecutionContext.OnCompleted +=
                        new ExecutionContext.Completed(OnProcessCategortJobBacthCompleted);
                    Context.CategoryJob.BatchsCreatedCount++;
                    Context.ProducerConsumer.AddItem(batchExecutionContext);

                    // New lists, so the queued batch keeps its own contexts.
                    ProcessedItems = new List<ProcessedItem>();
                    ToProcessItemsContexts = new List<ItemContext>();
                }
                #endregion
            }
            catch (Exception exception)
            {
                // Exceptions are logged; the method always returns null.
                Context.UserContext.LogError(
                    new LogInformation()
                    {
                        ItemID = null,
                        CategoryType = Context.CategoryJob.CategoryType.ToString(),
                        Message = "PostProcessCategoryItemRetry() - " + Context.CategoryJob.CategoryType.ToString()
                    }, exception, HandlerLogger);
            }
            return ErrorObj;
        }
        #endregion


        #region Helpers
        /// <summary>
        /// Gets the Full Path by reccursive call to its parent path till root path..
        /// </summary>
        /// <param name="Folder"></param>
        /// <param name="FolderList"></param>
        /// <returns></returns>
        private string GetSourceFolderPath(Folder Folder, List<Folder> FolderList)
        {
            // Looks up one level only: the parent record's SourcePath is reused, not rebuilt. A
            // parent "\Projects" and folder "Notes" give "\Projects\Notes"; with no parent record
            // the result is "\Notes". An existing SourcePath is returned as it is.
            if (Folder.SourcePath == null)
            {
                Folder ParentFolderObj
                    = FolderList.Where(f => f.SourceID == Folder.SourceParentID).FirstOrDefault();
                if (ParentFolderObj == null)
                {
                    return ("\\" + Folder.SourceName);
                }
                else
                {
                    // Collapses the doubled separator that a root parent path "\" would produce,
                    // turning "\\Notes" into "\Notes".
                    return (ParentFolderObj.SourcePath + "\\" + Folder.SourceName).Replace("\\\\", "\\");
                }
            }
            return Folder.SourcePath;
        }

        /// <summary>
        /// Gets the Full Path by reccursive call to its parent path till root path.
        /// </summary>
        /// <param name="Folder"></param>
        /// <param name="FolderList"></param>
        /// <returns></returns>
        private string GetDestinationFolderPath(Folder Folder, List<Folder> FolderList)
        {
            // The parent is matched by destination ID. Both parent and folder fall back to source
            // values, using SourcePath for a null DestinationPath and SourceName for a null
            // DestinationName.
            if (Folder.DestinationPath == null)
            {
                Folder ParentFolderObj = FolderList.Where(f => f.DestinationID == Folder.DestinationParentID).FirstOrDefault();

                if (ParentFolderObj == null)
                {
                    //This is a root File/Folder.
                    return ("\\" + (Folder.DestinationName ?? Folder.SourceName));
                }
                else
                {
                    // A parent whose DestinationPath was nulled for matching its SourcePath still
                    // gives the right prefix through the fallback.
                    return ((ParentFolderObj.DestinationPath ?? ParentFolderObj.SourcePath) + "\\"
                            + (Folder.DestinationName ?? Folder.SourceName)).Replace("\\\\", "\\");
                }
            }
            return Folder.DestinationPath;
        }

        /// <summary>
        /// Gets SourceParent ID from newly Found converted folder
        /// </summary>
        /// <param name="FolderItem"></param>
        /// <param name="FolderList"></param>
        /// <returns></returns>
        private string GetSourceFolderParentID(FolderItem FolderItem, List<Folder> FolderList)
        {

            // Only paths containing '/' are used. For "Root/A/B" the parent path is "Root/A", and
            // the result is the SourceID of the first record whose SourcePath equals that, or
            // null.
            string ParentPath = null;
            string SourceFolderParentID = null;
            if (FolderItem.Path != null && FolderItem.Path.Contains('/'))
            {
                // Everything before the last '/' is kept; a path starting with '/' gives an empty
                // parent path.
                ParentPath = FolderItem.Path.Substring(0, FolderItem.Path.LastIndexOf('/'));
                SourceFolderParentID = FolderList.Where(folder => folder.SourcePath == ParentPath).Select(folder => folder.SourceID).FirstOrDefault();
            }
            return SourceFolderParentID;
        }

        /// <summary>
        /// Match the processing and main processing function with their respective categories
        /// </summary>
        /// <param name="CategoryType"></param>
        /// <param name="CategoryItemProcessingFunction"></param>
        /// <param name="CategoryMainProcessingFunction"></param>
        private void GetCategoryJobExecutionFunction
            (CategoryType CategoryType,
            out CategoryItemProcessing CategoryItemProcessing,
            out CategoryMainProcessing CategoryMainProcessing)
        {
            // All four categories share ProcessCategoryMain; any other category leaves both
            // functions null.
            CategoryMainProcessing = null;
            CategoryItemProcessing = null;

            switch (CategoryType)
            {
                case CategoryType.Document:
                    CategoryMainProcessing = new CategoryMainProcessing(ProcessCategoryMain);
                    CategoryItemProcessing = new CategoryItemProcessing(ProcessDocumentItem);
                    break;
                case CategoryType.Email:
                    CategoryMainProcessing = new CategoryMainProcessing(ProcessCategoryMain);
                    CategoryItemProcessing = new CategoryItemProcessing(ProcessEmailItem);
                    break;
                case CategoryType.Calendar:
                    CategoryMainProcessing = new CategoryMainProcessing(ProcessCategoryMain);
                    CategoryItemProcessing = new CategoryItemProcessing(ProcessCalendarItem);
                    break;
                case CategoryType.Contact:
                    CategoryMainProcessing = new CategoryMainProcessing(ProcessCategoryMain);
                    CategoryItemProcessing = new CategoryItemProcessing(ProcessContactItem);
                    break;
            }

            return;
        }

        /// <summary>
        /// This func wait for the aync processed task to complete
        /// </summary>
        /// <param name="Context"></param>
        /// <param name="CategoryType"></param>
        /// <param name="TaskToWait"></param>
        /// <param name="ReturnError"></param>
        /// <returns></returns>
        private bool WaitForAsyncTask(ExecutionContext Context, CategoryType CategoryType,
            Task<Error> TaskToWait, out Error ReturnError)
        {
            // Waits only for a task that has not completed. A completed task returns false without
            // its Result being read, which is why ProcessDocumentChunks reads Result itself.
            Error TaskResulErrorObj = null;
            ReturnError = null;
            try
            {
                // A faulted task makes Wait throw. The catch logs it and returns false, so callers
                // see no stopping error.
                if (TaskToWait != null && !TaskToWait.IsCompleted)
                {
                    TaskToWait.Wait();
                    TaskResulErrorObj = TaskToWait.Result;
                    // Clears only this parameter; the caller's variable keeps the finished task.
                    TaskToWait = null;
                    // Validate Task result Object
                    if (ValidateErrorToDisContinue(Context, CategoryType, TaskResulErrorObj, out ReturnError))
                    {
                        return true;
                    }
                    return false;
                }
            }
            catch (Exception exception)
            {
                Context.UserContext.LogError(
                    new LogInformation()
                    {
                        FunctionName = nameof(WaitForAsyncTask),
                        Message = "Error waiting Async Task"
                    }, exception, HandlerLogger);
            }
            return false;
        }

        /// <summary>
        /// This func validates the desired error to determine to process further or not 
        /// </summary>
        /// <param name="Context"></param>
        /// <param name="CategoryType"></param>
        /// <param name="InputError"></param>
        /// <param name="ReturnError"></param>
        /// <returns></returns>
        private bool ValidateErrorToDisContinue(ExecutionContext Context, CategoryType CategoryType, Error InputError, out Error ReturnError)
        {
            // Any error carrying an exception is logged before the decision, whatever that
            // decision is.
            if (InputError != null && InputError.ErrorException != null)
            {
                Context.UserContext.LogError(
                    new LogInformation()
                    {
                        CategoryType = CategoryType.ToString(),
                        FunctionName = "Handler -> ValidateErrorToDisContinue",
                        Message = "Error ValidateErrorToDisContinue"
                    }, InputError.ErrorException, HandlerLogger);
            }
            ReturnError = null;
            // A null input gives false with a null ReturnError. Otherwise
            // Error.ValidateErrorToDisContinue decides whether to stop and fills ReturnError.
            if (InputError != null && Error.ValidateErrorToDisContinue(InputError, out ReturnError)) { return true; }
            return false;
        }
        #endregion
    }
}
