/*
 * Plain data record for one installed service, with freely settable properties and no checks on
 * any value.
 */
namespace ObdaDor.Configuration.App
{
    public class ServiceInstalltion
    {
        public string ServerAddress { get; set; }
        public string DisplayName { get; set; }
        public string PathName { get; set; }

        /// <summary>
        /// State is free text and Started is a separate flag, and nothing here keeps the two
        /// consistent.
        /// </summary>
        public string State { get; set; }
        public bool Started { get; set; }

        public string StartName { get; set; }
        public string Name { get; set; }
    }
}
