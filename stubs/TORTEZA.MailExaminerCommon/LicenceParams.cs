// Stand-in for the licence service's data types (TORTEZA.MailExaminerCommon): only the types the
// licence client contract names; no member of them is used.

namespace TORTEZA.MailExaminerCommon
{
    /// <summary>
    /// A licence client record exchanged with the licence service.
    /// </summary>
    public class CloudLicenceParam
    {
    }

    /// <summary>
    /// A registered user record returned by the licence service.
    /// </summary>
    public class Registereduserparam
    {
    }
}
