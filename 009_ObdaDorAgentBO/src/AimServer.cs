/*
 * Plain settings holder for one server entry: its kind (Host or SQL), a display name and a name,
 * how it authenticates, and an optional username and password. The only logic is in
 * AuthenticationTypeName, which turns the authentication mode into a label for display and picks
 * the label for the Windows mode from the server kind.
 */
using System;
namespace ObdaDor.Agent.BO
{
    public class AimServer
    {
        #region Enum & Const's
        /// <summary>
        /// Values start at 1, so a new AimServer whose ServerType is never set holds 0, which
        /// matches neither Host nor SQL.
        /// </summary>
        public enum Type { Host = 1, SQL = 2 };
        public enum Authentication { Service=0, Windows=1, Custom = 2 };//if the type is Host it's windows account but if the type is SQL it's "Host account"
        #endregion Enum & Const's
        #region Members
        Type serverType;
        string displayName;
        string name;
        /// <summary>
        /// Defaults to Service (0) until it is set.
        /// </summary>
        Authentication authenticationType;
        string username;
        string password;
        #endregion Members

        public AimServer() { }

        #region Properties
        public Type ServerType
        {
            get { return serverType; }
            set { serverType = value; }
        }
        public string DisplayName
        {
            get { return displayName; }
            set { displayName = value; }
        }
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        public Authentication AuthenticationType
        {
            get { return authenticationType; }
            set { authenticationType = value; }
        }

        public string AuthenticationTypeName
        {
            get {
                // This default is the result for any value outside the three cases below.
                string name = "Serveice account";
                switch(authenticationType)
                {
                    case Authentication.Custom:
                        name = "Custom";
                        break;
                    case Authentication.Windows:
                        // Only a Host server gets "Windows account"; SQL, or an unset type of 0,
                        // gets "Host account".
                        name =( serverType == Type.Host)?"Windows account":"Host account";
                        break;
                    case Authentication.Service:
                        name = "Serveice account";
                        break;
                }
                return name;
                
            }
        }

        public string Username
        {
            get { return username; }
            set { username = value; }
        }

        public string Password
        {
            get { return password; }
            set { password = value; }
        }
        #endregion Properties
    }
}
