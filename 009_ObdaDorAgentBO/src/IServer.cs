/*
 * Declares the server contract: XML node creation, display name, identifiers, server type and a
 * settable platform.
 */
using System.Xml.Linq;

namespace ObdaDor.Agent.BO
{
    public interface IServer
    {
        XElement CreateXMLNode();
        string DisplayName { get; }
        int ServerId { get; }
        ServerType ServerType_Value { get; }
        int ServerTypeId { get; }
        Platform PlatformType {get; set;}
    }
}
