/*
 * Fetches the request data stored under "Current" in HttpContext.Items, or null when there is no
 * context or the item is missing.
 */
using System.Web;

namespace Renbera.Agent.Module.IIS_Data
{
    internal static class DiagnosticObserverHelper
    {
        internal static IISRequestData GetCurrentRequest() =>
            HttpContext.Current?.Items["Current"] as IISRequestData;
    }
}
