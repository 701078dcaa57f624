using System.Collections.Generic;

using System.Xml.Linq;


namespace ObdaDor.Agent.Module.Basic
{
    public interface IData
    {

        /// <summary>
        /// get all the elemnts on the xml
        /// </summary>
        IEnumerable<XElement> XmElements { get; }

        /// <summary>
        /// Whether this payload should be queued for sending; no caller sets it here.
        /// </summary>
        bool SendData { get; }
    }
}
