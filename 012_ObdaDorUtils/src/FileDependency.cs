namespace ObdaDor.Utils
{
    /// <summary>
    /// A file or folder whose change invalidates what is cached from it (the modules folder, the
    /// configuration file). Its holders keep it as a field only.
    /// </summary>
    public class FileDependency
    {
    }
}
