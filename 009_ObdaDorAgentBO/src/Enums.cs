/*
 * Defines the platform, schedule and server-type enumerations shared by the agent's business
 * objects.
 */
namespace ObdaDor.Agent.BO
{
    public enum Platform
    { 
        Basic = 0,
        Windows=1, 
        /// <summary>
        /// Members after Windows count up implicitly, so MSSQL is 2 and Queue is 7.
        /// </summary>
        MSSQL, 
        IIS, 
        Oracle, 
        AWS,
        Linux,
        Queue
    }

    public enum SchduleType
    {
        Daily=1,
        Weekly
    }

    public enum ServerType
    {
        Host = 1,
        DBServer,
        Device,
        Connection,
        Query
    }
}
