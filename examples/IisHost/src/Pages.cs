// The example site's pages for the IIS stand-in (Program.cs): one with SQL, an outbound call and a
// method, one that fails.
using System;
using System.Data.SQLite;
using System.IO;
using System.Net;
using System.Threading;
using System.Web.UI;

namespace IisHost
{
    /// <summary>
    /// Default.aspx[?wait=seconds]: a SQL query (SQLite in memory), an outbound HTTP call to
    /// Hello.aspx on this host, then the given wait, so the request counts as slow.
    /// </summary>
    public class SqlPage : Page
    {
        protected override void OnLoad(EventArgs e)
        {
            string version;
            using (SQLiteConnection connection = new SQLiteConnection("Data Source=:memory:"))
            {
                connection.Open();
                using (SQLiteCommand command = new SQLiteCommand("SELECT sqlite_version() WHERE 1 = @one", connection))
                {
                    command.Parameters.AddWithValue("@one", 1);
                    version = Convert.ToString(command.ExecuteScalar());
                }
            }

            string hello;
            HttpWebRequest outbound = (HttpWebRequest)WebRequest.Create(new Uri(Request.Url, "Hello.aspx"));
            using (WebResponse response = outbound.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                hello = reader.ReadToEnd();

            int wait;
            if (int.TryParse(Request.QueryString["wait"], out wait)) Thread.Sleep(wait * 1000);
            Response.Write("SQLite " + version + ", Hello.aspx said: " + hello);
        }
    }

    /// <summary>Fail.aspx: throws, so the request ends with 500.</summary>
    public class FailPage : Page
    {
        protected override void OnLoad(EventArgs e)
        {
            throw new InvalidOperationException("Fail.aspx fails on purpose");
        }
    }

    /// <summary>Hello.aspx: the target of SqlPage's outbound call.</summary>
    public class HelloPage : Page
    {
        protected override void OnLoad(EventArgs e)
        {
            Response.Write("hello");
        }
    }
}
