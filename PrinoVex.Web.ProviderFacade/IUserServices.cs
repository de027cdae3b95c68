/*
 * Sets out one user's email, documents, calendars and contacts on one service. Each of the four
 * categories has the same six calls: read one item by ProviderSelect, page through items by
 * ProviderQuery, write an item, and the same three for folders. Documents also move their content
 * in chunks. Initialize must come first because it supplies the user and authenticator that the
 * other calls depend on. It returns the instance, so ProviderFacade.GetUserService can create and
 * initialize a service in one expression.
 */
using PrinoVex.Web.Common;

namespace PrinoVex.Web.ProviderFacade
{
    /// <summary>
    /// One user's items and folders on one service.
    /// </summary>
    public interface IUserServices
    {
        string UserEmailID { get; }
        IAuthenticator Authenticator { get; }
        /// <summary>
        /// Sets the user and the authenticator and hands both to the providers.
        /// </summary>
        IUserServices Initialize(string UserEmailID, IAuthenticator Authenticator);

        EmailItem ReadEmail(ProviderSelect ProviderSelect);
        IPageIterator<EmailItem> ReadEmails(ProviderQuery ProviderQuery);
        EmailItem Write(EmailItem EmailItem);
        FolderItem ReadEmailFolder(ProviderSelect ProviderSelect);
        IPageIterator<FolderItem> ReadEmailFolders(ProviderQuery ProviderQuery);
        FolderItem WriteEmailFolder(FolderItem FolderItem);

        DocumentItem ReadDocument(ProviderSelect ProviderSelect);
        IPageIterator<DocumentItem> ReadDocuments(ProviderQuery ProviderQuery);
        DocumentItem Write(DocumentItem DocumentItem);
        FolderItem ReadDocumentFolder(ProviderSelect ProviderSelect);
        IPageIterator<FolderItem> ReadDocumentFolders(ProviderQuery ProviderQuery);
        FolderItem WriteDocumentFolder(FolderItem FolderItem);
        /// <summary>
        /// ChunkData is passed by ref, so an implementation may replace the caller's value rather
        /// than only change it.
        /// </summary>
        bool ReadDocumentChunk(DocumentItem DocumentItem, ref ChunkData ChunkData);
        bool WriteDocumentChunk(DocumentItem DocumentItem, ref ChunkData ChunkData);

        CalendarItem ReadCalendar(ProviderSelect ProviderSelect);
        IPageIterator<CalendarItem> ReadCalendars(ProviderQuery ProviderQuery);
        CalendarItem Write(CalendarItem CalendarItem);
        FolderItem ReadCalendarFolder(ProviderSelect ProviderSelect);
        IPageIterator<FolderItem> ReadCalendarFolders(ProviderQuery ProviderQuery);
        FolderItem WriteCalendarFolder(FolderItem FolderItem);

        ContactItem ReadContact(ProviderSelect ProviderSelect);
        /// <summary>
        /// The paged contact read is an overload of ReadContact that takes a ProviderQuery, not a
        /// separately named method. GetUserMetaData calls it this way.
        /// </summary>
        IPageIterator<ContactItem> ReadContact(ProviderQuery ProviderQuery);
        ContactItem Write(ContactItem ContactItem);
        FolderItem ReadContactFolder(ProviderSelect ProviderSelect);
        IPageIterator<FolderItem> ReadContactFolders(ProviderQuery ProviderQuery);
        FolderItem WriteContactFolder(FolderItem FolderItem);
    }
}
