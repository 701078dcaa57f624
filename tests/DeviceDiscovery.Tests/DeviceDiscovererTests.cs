using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using ObdaDor.Agent.BO;
using ObdaDor.Agent.Module.Basic;
using ObdaDor.Agent.Module.DeviceDiscovery;
using Xunit;

namespace DeviceDiscovery.Tests
{
    public class DeviceDiscovererTests
    {
        /// <summary>
        /// The only option is the address to probe, and both tests share it.
        /// </summary>
        private static readonly Dictionary<string, string> Options = new Dictionary<string, string> { { "address", "127.0.0.1" } };

        [Fact]
        public void Run_FindsTheSnmpAgentAt127001()
        {
            IData result;
            // snmpd runs only inside the using block and is stopped before the assertions run.
            using (new Snmpd("test device " + Environment.TickCount))
                result = new DeviceDiscoverer().Run(new NetworkDevice(), DateTime.Now, Options, null);

            // The v1 and v2c answers (sysDescr.0) make one device; the v3 answer (an engine
            // discovery report, which names nothing) another.
            List<XElement> devices = result.XmElements.ToList();
            Assert.All(devices, d => Assert.Equal("127.0.0.1", (string)d.Attribute("ip")));
            Assert.Equal(2, devices.Count);
            // The device built from sysDescr.0 is the one with a non-empty oid; the other one must
            // be "NA".
            XElement device = devices.Single(d => (string)d.Attribute("oid") != "");
            Assert.StartsWith("test device ", (string)device.Attribute("name"));
            Assert.Equal("1.3.6.1.2.1.1.1.0", (string)device.Attribute("oid"));
            Assert.Equal("NA", (string)devices.Single(d => d != device).Attribute("name"));
        }

        [Fact]
        public void Run_WithNoAgentAnswering_ReturnsNoDevice()
        {
            IData result = new DeviceDiscoverer().Run(new NetworkDevice(), DateTime.Now, Options, null);

            Assert.True(result.SendData);
            Assert.Empty(result.XmElements);
        }
    }
}
