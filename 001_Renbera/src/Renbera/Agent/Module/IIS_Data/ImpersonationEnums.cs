/*
 * Declares the impersonation levels and the logon provider choices, each numbered 0 to 3 in the
 * order declared.
 */
namespace Renbera.Agent.Module.IIS_Data
{
    public enum ImpersonationLevelI
    {
        SecurityAnonymous = 0,
        SecurityIdentification = 1,
        SecurityImpersonation = 2,
        SecurityDelegation = 3
    }

    public enum LogonProvider
    {
        LOGON32_PROVIDER_DEFAULT = 0,
        LOGON32_PROVIDER_WINNT35 = 1,
        LOGON32_PROVIDER_WINNT40 = 2,
        LOGON32_PROVIDER_WINNT50 = 3
    }
}
