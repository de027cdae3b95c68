using PrinoVex.Web.Common;

namespace PrinoVex.Web.ProviderFacade
{
    /// <summary>
    /// Each subclass picks one source by its provider type arguments; the new() constraints let the
    /// base build every provider itself.
    /// </summary>
    public abstract class UserServices<TMailProvider, TDocumentProvider, TCalendarProvider, TContactProvider> :
        IUserServices
        where TMailProvider : IEmailProvider<EmailItem>, new()
        where TDocumentProvider : IDocumentProvider<DocumentItem>, new()
        where TCalendarProvider : ICalendarProvider<CalendarItem>, new()
        where TContactProvider : IContactProvider<ContactItem>, new()
    {
        public string UserEmailID { get; private set; }
        public IAuthenticator Authenticator { get; private set; }

        private TMailProvider EmailProviderInstance { get; set; }
        private TDocumentProvider DocumentProviderInstance { get; set; }
        private TCalendarProvider CalendarProviderInstance { get; set; }
        private TContactProvider ContactProviderInstance { get; set; }

        /// <summary>
        /// Providers are created eagerly, one per kind, and live as long as this service.
        /// </summary>
        public UserServices()
        {
            this.EmailProviderInstance = new TMailProvider();
            this.DocumentProviderInstance = new TDocumentProvider();
            this.CalendarProviderInstance = new TCalendarProvider();
            this.ContactProviderInstance = new TContactProvider();
        }

        /// <summary>
        /// The fields that will be made available when requested for a list of email ids.
        /// </summary>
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
        /// Passes straight to the document provider; ChunkData is by reference so the provider can
        /// update it for the caller.
        /// </summary>
        public bool WriteDocumentChunk(DocumentItem DocumentItem, ref ChunkData ChunkData)
        {
            return this.DocumentProviderInstance.WriteChunk(DocumentItem, ref ChunkData);
        }
        /// <summary>
        /// Same pattern as writing; the provider fills or adjusts ChunkData in place.
        /// </summary>
        public bool ReadDocumentChunk(DocumentItem DocumentItem, ref ChunkData ChunkData)
        {
            return this.DocumentProviderInstance.ReadChunk(DocumentItem, ref ChunkData);
        }

        /// <summary>
        /// Selection arrays start null until a caller assigns them.
        /// </summary>
        public string[] CalendarIdSelectionFields { get; set; }
        public string[] CalendarSelectionFields { get; set; }

        public string[] ContactIdSelectionFields { get; set; }
        public string[] ContactSelectionFields { get; set; }
    }
}
