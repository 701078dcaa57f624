namespace Renbera.Agent.Module.IIS_Data
{
    /// <summary>
    /// Type of IISRequestData.Watcher and AimModule._watcher. No code creates one or reads any
    /// member of it, so it has none.
    /// </summary>
    public class StreamWatcher
    {
    }
}
