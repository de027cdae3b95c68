using Microsoft.Exchange.WebServices.Data;
using PrinoVex.Web.Common;
using Tenant;

namespace PrinoVex.Web.MicrosoftExchange
{
    /// <summary>
    /// EWS EmailMessages (collection "Messages", dated by their received time) in mail folders
    /// (collection "MailFolders").
    /// </summary>
    public class EmailProvider : ExchangeProvider<EmailItem>, IEmailProvider<EmailItem>
    {
        /// <summary>
        /// Reads the collections named above.
        /// </summary>
        public EmailProvider() : base("Messages", "MailFolders", FolderType.Mail)
        {
        }

        protected override EmailItem ToItem(TenantItem Stored)
        {
            EmailMessage Message = Stored.Get<EmailMessage>();
            return new EmailItem(this.UserEmailID, Message)
            {
                ItemName = Message.Subject,
                ThreadID = Message.ConversationId?.UniqueId,
                IsRead = Message.IsRead,
                SizeEstimate = Message.MimeContent?.Content?.Length ?? 0
            };
        }
    }
}
