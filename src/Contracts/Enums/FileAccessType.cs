/*
 * Access rule stored per file; Public is the default value.
 */
namespace EVSANO.FileStorage.Contracts.Enums
{
    public enum FileAccessType
    {
        Public,
        Private,
        ForAuth,
        ForRoles
    }
}
