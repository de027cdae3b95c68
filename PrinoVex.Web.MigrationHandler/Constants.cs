namespace PrinoVex.Web.MigrationHandler
{
    /// <summary>
    /// Constants of the handler; the handler imports it statically and needs none yet.
    /// </summary>
    public static class Constants
    {
    }
}
