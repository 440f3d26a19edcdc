// Stand-in for the gateway server: runs each request's SQL on the SQLite file "<Database>.db".
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using BTClientLib.lib;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json;

namespace BTClientLib
{
    /// <summary>
    /// Listens on 127.0.0.1 and answers one QUERY or EXECUTE request per connection.
    /// </summary>
    public class BtrieveGateway
    {
        public static void Main(string[] args)
        {
            Console.WriteLine("Listening on port " + Start(int.Parse(args[0])));
            Thread.Sleep(Timeout.Infinite);
        }

        // Port 0 takes a free port; returns the port listened on.
        public static int Start(int port)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => Answer(client)).Start();
                }
            }) { IsBackground = true }.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        static void Answer(TcpClient client)
        {
            using (client)
            {
                NetworkStream ns = client.GetStream();
                MemoryStream received = new MemoryStream();
                byte[] barr = new byte[1024];
                int bytesReceived;
                // The client keeps its side open, so the request ends where its JSON is complete.
                while ((bytesReceived = ns.Read(barr, 0, barr.Length)) > 0)
                {
                    received.Write(barr, 0, bytesReceived);
                    try
                    {
                        Dictionary<string, string> request = JsonConvert.DeserializeObject<Dictionary<string, string>>(Encoding.UTF8.GetString(received.ToArray()));
                        ns.Write(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(Run(request))));
                        return;
                    }
                    catch (JsonException)
                    {
                    }
                }
            }
        }

        static object Run(Dictionary<string, string> request)
        {
            string cmd = request["cmd"];
            // Host and Port name the gateway's own database server; only Database is used.
            DbConnectionStringBuilder connStr = new DbConnectionStringBuilder { ConnectionString = request["conn_str"] };
            using (SqliteConnection db = new SqliteConnection("Data Source=" + connStr["Database"] + ".db;Pooling=False"))
            {
                db.Open();
                SqliteCommand command = new SqliteCommand(request["sql"], db);
                try
                {
                    if (cmd != "QUERY")
                    {
                        return new JsonResponseExecute { cmd = cmd, status = "OK", affected_rows = command.ExecuteNonQuery() };
                    }
                    List<Dictionary<string, string>> data = new List<Dictionary<string, string>>();
                    SqliteDataReader reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        data.Add(Enumerable.Range(0, reader.FieldCount).ToDictionary(reader.GetName, i => reader.IsDBNull(i) ? null : reader.GetString(i)));
                    }
                    return new JsonResponseQuery { cmd = cmd, status = "OK", data = data };
                }
                catch (SqliteException e)
                {
                    return new { cmd = cmd, status = "ERROR", error = e.Message };
                }
            }
        }
    }
}
