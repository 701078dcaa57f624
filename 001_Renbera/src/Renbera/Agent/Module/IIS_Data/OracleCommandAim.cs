using System.Data.Common;

namespace Renbera.Agent.Module.IIS_Data
{
    public class OracleCommandAim 
    {


        /// <summary>
        /// Always returns null.
        /// </summary>
        public DbDataReader NewExecuterReader()
        {
            return null;
        }





    }
}
