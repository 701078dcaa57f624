/*
 * Holds query results as named sets of rows, where each row is a list of name/value properties.
 * RebuildXML flattens these sets into an XML string stored in Result. Each row becomes a
 * self-closing element named by its ROWTAG property, and its other properties become attributes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ObdaDor.Agent.Module.Basic.MSSQL
{
    public class Property
    {
        public string Name { get; set; }
        public object Value { get; set; }
        /// <summary>
        /// Case-insensitive substring match, so a name like "RowTag_1" also counts. A null Name
        /// throws.
        /// </summary>
        public bool IsRawTag { get { return this.Name.ToUpper().Contains("ROWTAG"); } }
    } 

    public class QueryCommandResponse
    {
        public string Result { get; set; }
        public bool Ok { get; set; }
        public Dictionary<string, List<List<Property>>> Properties { get; set; }

        public void RebuildXML(string tag)
        {
            bool hasRows = false;
            StringBuilder sb = new StringBuilder();

            sb.Append(tag == null ? string.Empty : "<" + tag + ">");

            // A null Properties throws here. Sets are written in dictionary enumeration order.
            foreach (var item in this.Properties)
            {
                if (item.Value.Count() > 0)
                {
                    hasRows = true;

                    foreach (var cols in item.Value)
                    {
                        // Only the first ROWTAG property names the element, but every ROWTAG
                        // property is left out of the attributes below.
                        var rawIdentTag = cols.FirstOrDefault(e => e.IsRawTag);

                        // A ROWTAG value "item" gives "<item "; a missing or null one gives "<row
                        // ".
                        sb.Append(string.Format("<{0} ", rawIdentTag?.Value ?? "row"));
                        foreach (var field in cols.Where(e=> !e.IsRawTag))
                        {
                            // Only a column named exactly "xml_zip" is deflated and URL-token
                            // encoded; other values are escaped for the attribute. A null value
                            // here throws.
                            if (field.Name == "xml_zip")
                                sb.Append(field.Name + " = \"" + System.Web.HttpServerUtility.UrlTokenEncode(ObdaDor.Utils.ObdaDorZip.ZipDeflate(field.Value.ToString())) + "\" ");
                            else
                                sb.Append(field.Name + " = \"" + System.Security.SecurityElement.Escape(field.Value?.ToString()) + "\" ");

                        }
                        sb.Append("/>");
                    }
                }
            }

            // If every set is empty, the opening tag is discarded too and Result becomes empty.
            if (hasRows)
            {
                sb.Append(tag == null ? string.Empty : "</" + tag + ">");
                this.Result = sb.ToString();
            }
            else
                this.Result = string.Empty;
        }
    }
}
