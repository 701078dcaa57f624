/*
 * Answers any run with an XMLData document. The ECHO root holds one SERVER element whose
 * attributes are the server's display name, the cycle value and one attribute per option. Stop
 * always reports success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using ObdaDor.Agent.BO;
using ObdaDor.Agent.Module.Basic;

namespace ObdaDor.Tests
{
    /// <summary>Returns the server it ran for and the options it was given.</summary>
    public class EchoModule : IBasicModule
    {
        public IData Run(IServer server, DateTime currentRunTime, Dictionary<string, string> options, int? cycleRunInMiliSec)
        {
            return new XMLData(new XDocument(new XElement("ECHO",
                new XElement("SERVER", new XAttribute("name", server.DisplayName), new XAttribute("cycle", cycleRunInMiliSec),
                    options.Select(o => new XAttribute(o.Key, o.Value))))));
        }

        public bool Stop(IServer server)
        {
            return true;
        }
    }
}
