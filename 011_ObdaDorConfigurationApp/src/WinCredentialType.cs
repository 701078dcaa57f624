/*
 * Plain pair of numeric ID and name for one credential type, with neither value validated.
 */
namespace ObdaDor.Configuration.App
{
    public class WinCredentialType
    {
        public int ID { get; set; }
        public string Name { get; set; }
    }
}
