using System.Collections.Generic;

using System.Xml.Linq;

namespace ObdaDor.Agent.Module.Basic
{
    public class XMLData : IData
    {
        private XDocument data;

        /// <summary>
        /// Gets or sets the data.
        /// </summary>
        /// <value>The data.</value>
        public XDocument Data
        {
            get { return data; }
            set { data = value; }
        }

        /// <summary>
        /// Defaults to true, so data is sent unless a caller clears the flag.
        /// </summary>
        private bool senddata = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="XMLData"/> class.
        /// </summary>
        public XMLData()
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="XMLData"/> class.
        /// </summary>
        /// <param name="data">The data.</param>
        public XMLData(XDocument data)
        {
            this.data = data;
        }

        /// <summary>
        /// get all the elemnts on the xml
        /// </summary>
        public IEnumerable<XElement> XmElements
        {
            // Returns null, not an empty sequence, when no document is set; a document without a
            // root element would throw.
            get 
            {
                if (data != null && data.Document != null)
                    return data.Document.Root.Elements();
                else
                    return null;    
            }
        }

        public bool SendData
        {
            get { return senddata; }
            set { senddata = value; }
        }
    }
}
