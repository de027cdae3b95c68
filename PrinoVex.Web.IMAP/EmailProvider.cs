using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Search;
using PrinoVex.Web.Common;

namespace PrinoVex.Web.IMAP
{
    /// <summary>
    /// A user's IMAP mailbox, read with MailKit: its folders, and its messages by INTERNALDATE in
    /// pages. A folder's ID is its full name; a message's ID is "&lt;folder full name&gt;:&lt;UID&gt;" and
    /// its Item the whole MIME message, base64url-encoded as Gmail's Raw. One connection per
    /// provider, used under a lock (ImapClient is not thread-safe).
    /// </summary>
    public class EmailProvider : ProviderBase<EmailItem>, IEmailProvider<EmailItem>
    {
        /// <summary>
        /// What a listed item needs of a message.
        /// </summary>
        private const MessageSummaryItems Summaries = MessageSummaryItems.UniqueId | MessageSummaryItems.InternalDate | MessageSummaryItems.Size | MessageSummaryItems.Envelope;

        private readonly object ClientLock = new object();
        private ImapClient Client;

        /// <summary>
        /// The message's MIME bytes as base64url without padding; ItemID, ParentItemID, ItemName,
        /// SizeEstimate and ItemDateTime as listed.
        /// </summary>
        public override EmailItem Read(ProviderSelect ProviderSelect)
        {
            return Run("Read message " + ProviderSelect.ID, Imap =>
            {
                int Separator = ProviderSelect.ID.LastIndexOf(':');
                UniqueId Uid = UniqueId.Parse(ProviderSelect.ID.Substring(Separator + 1));
                IMailFolder Folder = Imap.GetFolder(ProviderSelect.ID.Substring(0, Separator));
                Folder.Open(FolderAccess.ReadOnly);
                IMessageSummary Summary = Folder.Fetch(new[] { Uid }, Summaries).FirstOrDefault();
                if (Summary == null)
                {
                    throw new ProviderException("Message not found: " + ProviderSelect.ID, new Error(ErrorCode.ProviderReadItemFailed));
                }
                byte[] Mime;
                using (Stream Message = Folder.GetStream(Uid))
                using (MemoryStream Buffer = new MemoryStream())
                {
                    Message.CopyTo(Buffer);
                    Mime = Buffer.ToArray();
                }
                EmailItem Item = ToItem(Folder, Summary);
                Item.Item = Convert.ToBase64String(Mime).TrimEnd('=').Replace('+', '-').Replace('/', '_');
                Item.IsPartialData = false;
                return Item;
            });
        }

        /// <summary>
        /// The messages of the folder ParentID (or of every folder) whose INTERNALDATE lies within
        /// From and To, a page at most PageSize messages of one folder. The page token is
        /// "&lt;folder index&gt;:&lt;offset&gt;". Listed items carry no content (IsPartialData).
        /// </summary>
        public override IPageIterator<EmailItem> Read(ProviderQuery ProviderQuery)
        {
            return new PageIterator<EmailItem>((string PageToken, out string NextPageToken) =>
            {
                string Next = null;
                List<EmailItem> Items = Run("List messages", Imap =>
                {
                    List<IMailFolder> Folders = ProviderQuery.ParentID != null
                        ? new List<IMailFolder> { Imap.GetFolder(ProviderQuery.ParentID) }
                        : ListFolders(Imap).Where(F => !F.Attributes.HasFlag(FolderAttributes.NoSelect) && !F.Attributes.HasFlag(FolderAttributes.NonExistent)).ToList();
                    string[] Token = (PageToken ?? "0:0").Split(':');
                    int FolderIndex = int.Parse(Token[0]);
                    int Offset = int.Parse(Token[1]);
                    if (FolderIndex >= Folders.Count)
                    {
                        return new List<EmailItem>();
                    }
                    IMailFolder Folder = Folders[FolderIndex];
                    Folder.Open(FolderAccess.ReadOnly);
                    // The server compares whole days in its own time zone: search a day wider on
                    // each side and compare exactly below.
                    SearchQuery Query = SearchQuery.All;
                    if (ProviderQuery.From > DateTime.MinValue.AddDays(1))
                    {
                        Query = Query.And(SearchQuery.DeliveredAfter(ProviderQuery.From.Date.AddDays(-1)));
                    }
                    if (ProviderQuery.To < DateTime.MaxValue.AddDays(-2))
                    {
                        Query = Query.And(SearchQuery.DeliveredBefore(ProviderQuery.To.Date.AddDays(2)));
                    }
                    IList<UniqueId> Uids = Folder.Search(Query).OrderBy(U => U.Id).ToList();
                    int Size = ProviderQuery.PageSize > 0 ? ProviderQuery.PageSize : Uids.Count;
                    if (Offset + Size < Uids.Count)
                    {
                        Next = FolderIndex + ":" + (Offset + Size);
                    }
                    else if (FolderIndex + 1 < Folders.Count)
                    {
                        Next = (FolderIndex + 1) + ":0";
                    }
                    List<UniqueId> Page = Uids.Skip(Offset).Take(Size).ToList();
                    if (Page.Count == 0)
                    {
                        return new List<EmailItem>();
                    }
                    return Folder.Fetch(Page, Summaries)
                        .Select(S => ToItem(Folder, S))
                        .Where(I => I.ItemDateTime >= ProviderQuery.From && I.ItemDateTime <= ProviderQuery.To)
                        .ToList();
                });
                NextPageToken = Next;
                return Items;
            });
        }

        /// <summary>
        /// The mailbox's folders, parents before children, in one page: ItemID the full name,
        /// ItemName the leaf name, Path the names joined by '/', ParentItemID the parent's full
        /// name or "ROOT".
        /// </summary>
        public override IPageIterator<FolderItem> ReadFolders(ProviderQuery ProviderQuery)
        {
            return new PageIterator<FolderItem>((string PageToken, out string NextPageToken) =>
            {
                NextPageToken = null;
                return Run("List folders", Imap => ListFolders(Imap).Select(F => new FolderItem(this.UserEmailID, null)
                {
                    ItemID = F.FullName,
                    ItemName = F.Name,
                    Path = F.DirectorySeparator == '\0' ? F.FullName : F.FullName.Replace(F.DirectorySeparator, '/'),
                    ParentItemID = F.ParentFolder == null || string.IsNullOrEmpty(F.ParentFolder.FullName) ? "ROOT" : F.ParentFolder.FullName,
                    FolderType = FolderType.Email,
                    IsMakedForMigration = !F.Attributes.HasFlag(FolderAttributes.NoSelect),
                }).ToList());
            });
        }

        /// <summary>
        /// The personal namespace's folders, ordered by depth and then by name.
        /// </summary>
        private static List<IMailFolder> ListFolders(ImapClient Imap)
        {
            return Imap.GetFolders(Imap.PersonalNamespaces[0])
                .OrderBy(F => F.DirectorySeparator == '\0' ? 0 : F.FullName.Count(C => C == F.DirectorySeparator))
                .ThenBy(F => F.FullName, StringComparer.Ordinal)
                .ToList();
        }

        private EmailItem ToItem(IMailFolder Folder, IMessageSummary Summary)
        {
            return new EmailItem(this.UserEmailID, null)
            {
                ItemID = Folder.FullName + ":" + Summary.UniqueId.Id,
                ParentItemID = Folder.FullName,
                ItemName = Summary.Envelope?.Subject,
                SizeEstimate = Summary.Size ?? 0,
                ItemDateTime = Summary.InternalDate?.LocalDateTime ?? DateTime.MinValue,
                IsPartialData = true
            };
        }

        /// <summary>
        /// Runs the action on the logged-in client under the lock, connecting first when needed;
        /// a failure is thrown as a ProviderException.
        /// </summary>
        private TResult Run<TResult>(string Action, Func<ImapClient, TResult> Function)
        {
            lock (ClientLock)
            {
                try
                {
                    if (this.Client == null || !this.Client.IsConnected || !this.Client.IsAuthenticated)
                    {
                        this.Client?.Dispose();
                        this.Client = new ImapClient();
                        this.Client.Connect(this.Authenticator.Server, this.Authenticator.Port, MailKit.Security.SecureSocketOptions.Auto);
                        this.Client.Authenticate(this.UserEmailID, this.Authenticator.Password);
                    }
                    return Function(this.Client);
                }
                catch (ProviderException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    throw new ProviderException(Action + " failed for " + this.UserEmailID, new Error(ErrorCode.ProviderReadItemFailed, ex));
                }
            }
        }
    }
}
