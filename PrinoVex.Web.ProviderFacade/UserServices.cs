/*
 * Combines one email, one document, one calendar and one contact provider behind IUserServices,
 * with each derived class choosing the concrete provider types through its type arguments. The
 * constructor creates the four providers, and Initialize records the user identifier and
 * authenticator and passes both to each provider, so reads and writes made before Initialize reach
 * providers that have not yet been given them. Every read, write, folder and chunk member forwards
 * its argument to the matching provider and returns that provider's result unchanged, with no
 * caching, checks or error handling of its own.
 */
using PrinoVex.Web.Common;

namespace PrinoVex.Web.ProviderFacade
{
    /// <summary>
    /// The new() constraints let the constructor build each provider itself, and each interface
    /// constraint fixes the item type its provider handles; for example, the mail provider must be
    /// an IEmailProvider&lt;EmailItem&gt;.
    /// </summary>
    public abstract class UserServices<TMailProvider, TDocumentProvider, TCalendarProvider, TContactProvider> :
        IUserServices
        where TMailProvider : IEmailProvider<EmailItem>, new()
        where TDocumentProvider : IDocumentProvider<DocumentItem>, new()
        where TCalendarProvider : ICalendarProvider<CalendarItem>, new()
        where TContactProvider : IContactProvider<ContactItem>, new()
    {
        /// <summary>
        /// Set only by Initialize, so it stays null until Initialize is called.
        /// </summary>
        public string UserEmailID { get; private set; }
        public IAuthenticator Authenticator { get; private set; }

        /// <summary>
        /// One instance of each provider kind, created in the constructor and kept for the life of
        /// this object; every forwarding member below goes through these.
        /// </summary>
        private TMailProvider EmailProviderInstance { get; set; }
        private TDocumentProvider DocumentProviderInstance { get; set; }
        private TCalendarProvider CalendarProviderInstance { get; set; }
        private TContactProvider ContactProviderInstance { get; set; }

        /// <summary>
        /// The derived classes' empty constructors run this base constructor implicitly, so every
        /// subclass gets all four providers created here, before Initialize.
        /// </summary>
        public UserServices()
        {
            this.EmailProviderInstance = new TMailProvider();
            this.DocumentProviderInstance = new TDocumentProvider();
            this.CalendarProviderInstance = new TCalendarProvider();
            this.ContactProviderInstance = new TContactProvider();
        }

        public string[] EmailIdSelectionFields { get; set; }
        /// <summary>
        /// The fields that will be made available when requested for a list of emails
        /// </summary>
        public string[] EmailSelectionFields { get; set; }
        /// <summary>
        /// The fields that will be made available when requested for a list of documents
        /// </summary>
        public string[] DocumentIdSelectionFields { get; set; }
        /// <summary>
        /// The fields that will be made available when requested for a list of documents
        /// </summary>
        public string[] DocumentSelectionFields { get; set; }
        /// <summary>
        /// ChunkData is passed by ref, so any change or replacement the provider makes to it
        /// reaches the caller; the bool comes back from the provider unaltered.
        /// </summary>
        public bool WriteDocumentChunk(DocumentItem DocumentItem, ref ChunkData ChunkData)
        {
            return this.DocumentProviderInstance.WriteChunk(DocumentItem, ref ChunkData);
        }
        /// <summary>
        /// Uses the same ref pattern as WriteDocumentChunk, so whatever the provider assigns to
        /// ChunkData during the read is what the caller sees afterwards.
        /// </summary>
        public bool ReadDocumentChunk(DocumentItem DocumentItem, ref ChunkData ChunkData)
        {
            return this.DocumentProviderInstance.ReadChunk(DocumentItem, ref ChunkData);
        }

        /// <summary>
        /// Sets the user and the authenticator and hands both to the four providers.
        /// </summary>
        public IUserServices Initialize(string UserEmailID, IAuthenticator Authenticator)
        {
            // The user and authenticator are stored before any provider is initialized, so they
            // are already set even if one of the provider Initialize calls throws.
            this.UserEmailID = UserEmailID;
            this.Authenticator = Authenticator;
            // All four providers receive the same user and authenticator, in the order email,
            // document, calendar, contact; an exception from one leaves the providers after it
            // uninitialized.
            this.EmailProviderInstance.Initialize(UserEmailID, Authenticator);
            this.DocumentProviderInstance.Initialize(UserEmailID, Authenticator);
            this.CalendarProviderInstance.Initialize(UserEmailID, Authenticator);
            this.ContactProviderInstance.Initialize(UserEmailID, Authenticator);
            // Returning this lets creation and setup be chained, for example new
            // GoogleUserService().Initialize(id, auth).
            return this;
        }

        /// <summary>
        /// For each provider kind, a ProviderSelect argument reads a single item, while a
        /// ProviderQuery argument returns a page iterator over matching items.
        /// </summary>
        public EmailItem ReadEmail(ProviderSelect ProviderSelect) => this.EmailProviderInstance.Read(ProviderSelect);
        public IPageIterator<EmailItem> ReadEmails(ProviderQuery ProviderQuery) => this.EmailProviderInstance.Read(ProviderQuery);
        /// <summary>
        /// Write is overloaded by item type here and for documents, calendars and contacts, so the
        /// argument's compile-time type decides which provider receives it.
        /// </summary>
        public EmailItem Write(EmailItem EmailItem) => this.EmailProviderInstance.Write(EmailItem);
        public FolderItem ReadEmailFolder(ProviderSelect ProviderSelect) => this.EmailProviderInstance.ReadFolder(ProviderSelect);
        public IPageIterator<FolderItem> ReadEmailFolders(ProviderQuery ProviderQuery) => this.EmailProviderInstance.ReadFolders(ProviderQuery);
        public FolderItem WriteEmailFolder(FolderItem FolderItem) => this.EmailProviderInstance.WriteFolder(FolderItem);

        public DocumentItem ReadDocument(ProviderSelect ProviderSelect) => this.DocumentProviderInstance.Read(ProviderSelect);
        public IPageIterator<DocumentItem> ReadDocuments(ProviderQuery ProviderQuery) => this.DocumentProviderInstance.Read(ProviderQuery);
        public DocumentItem Write(DocumentItem DocumentItem) => this.DocumentProviderInstance.Write(DocumentItem);
        public FolderItem ReadDocumentFolder(ProviderSelect ProviderSelect) => this.DocumentProviderInstance.ReadFolder(ProviderSelect);
        public IPageIterator<FolderItem> ReadDocumentFolders(ProviderQuery ProviderQuery) => this.DocumentProviderInstance.ReadFolders(ProviderQuery);
        public FolderItem WriteDocumentFolder(FolderItem FolderItem) => this.DocumentProviderInstance.WriteFolder(FolderItem);

        public CalendarItem ReadCalendar(ProviderSelect ProviderSelect) => this.CalendarProviderInstance.Read(ProviderSelect);
        public IPageIterator<CalendarItem> ReadCalendars(ProviderQuery ProviderQuery) => this.CalendarProviderInstance.Read(ProviderQuery);
        public CalendarItem Write(CalendarItem CalendarItem) => this.CalendarProviderInstance.Write(CalendarItem);
        public FolderItem ReadCalendarFolder(ProviderSelect ProviderSelect) => this.CalendarProviderInstance.ReadFolder(ProviderSelect);
        public IPageIterator<FolderItem> ReadCalendarFolders(ProviderQuery ProviderQuery) => this.CalendarProviderInstance.ReadFolders(ProviderQuery);
        public FolderItem WriteCalendarFolder(FolderItem FolderItem) => this.CalendarProviderInstance.WriteFolder(FolderItem);

        public ContactItem ReadContact(ProviderSelect ProviderSelect) => this.ContactProviderInstance.Read(ProviderSelect);
        /// <summary>
        /// This overload of ReadContact returns the paged list; where the other kinds use a plural
        /// name for this, contacts reuse the singular name and are told apart only by the parameter
        /// type.
        /// </summary>
        public IPageIterator<ContactItem> ReadContact(ProviderQuery ProviderQuery) => this.ContactProviderInstance.Read(ProviderQuery);
        public ContactItem Write(ContactItem ContactItem) => this.ContactProviderInstance.Write(ContactItem);
        public FolderItem ReadContactFolder(ProviderSelect ProviderSelect) => this.ContactProviderInstance.ReadFolder(ProviderSelect);
        public IPageIterator<FolderItem> ReadContactFolders(ProviderQuery ProviderQuery) => this.ContactProviderInstance.ReadFolders(ProviderQuery);
        public FolderItem WriteContactFolder(FolderItem FolderItem) => this.ContactProviderInstance.WriteFolder(FolderItem);

        public string[] CalendarIdSelectionFields { get; set; }
        public string[] CalendarSelectionFields { get; set; }

        public string[] ContactIdSelectionFields { get; set; }
        public string[] ContactSelectionFields { get; set; }
    }
}
