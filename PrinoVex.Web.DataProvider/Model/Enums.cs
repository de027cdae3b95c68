namespace PrinoVex.Web.DataProvider.Model
{
    /// <summary>
    /// The categories of a migration. The code spells some two or three ways; the aliases are
    /// the same value, and the primary name comes first so ToString gives "Email" and "Document".
    /// </summary>
    public enum CategoryType
    {
        Email,
        Mail = Email,
        MailBox = Email,
        Document,
        DriveFile = Document,
        Contact,
        Calendar,
    }

    /// <summary>
    /// Status of a job, item or folder. The order matters: the code compares with &lt; and &gt;=
    /// Completed, so every finished status (with or without errors) is at or past Completed.
    /// The aliases are the names other parts of the code use for the same state.
    /// </summary>
    public enum MigrationStatus
    {
        Queued,
        Processing,
        InProgress = Processing,
        Completed,
        MigrationComplete = Completed,
        Success = Completed,
        CompletedWithError,
        PartialComplete = CompletedWithError,
        Failed,
        MigrationFailed = Failed,
        ToRetry,
    }

    /// <summary>
    /// Whether a user job is the user's first or a later one.
    /// </summary>
    public enum MigrationType
    {
        Initial,
        Subsequent,
    }

    /// <summary>
    /// Licence activation of a user; a new user starts NotActivated.
    /// </summary>
    public enum ActivationStatus
    {
        NotActivated,
        Activated,
        ActivationFailed,
    }
}
