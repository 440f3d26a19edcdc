/*
 * Sends a SQL statement to a remote service as a JSON command, with each call using its own TCP
 * connection, and reads the JSON reply. Query returns rows as string-to-string dictionaries and
 * Execute returns the affected-row count; a non-empty error field in either reply is thrown as an
 * exception.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using BTClientLib.lib;
using Newtonsoft.Json;

namespace BTClientLib
{
    public class BtrieveDbClient
    {
        /// <summary>
        /// This is only the socket endpoint: the connection string inside each request is fixed to
        /// localhost and port 1583, and only dbName varies.
        /// </summary>
        public string host;
        public int port;
        public string dbName;

        public BtrieveDbClient(string host, int port, string dbName)
        {
            this.host = host;
            this.port = port;
            this.dbName = dbName;
        }

        public List<Dictionary<string, string>> Query(string sql)
        {

            // JsonConvert.ToString quotes and escapes each value, so SQL containing quotes or
            // backslashes still yields valid JSON.
            string jdat = "{ \"cmd\":\"QUERY\", \"conn_str\":" + JsonConvert.ToString("Host=localhost;Port=1583;Database=" + dbName + ";") + ", \"sql\":" + JsonConvert.ToString(sql) + "}";

            SocketClient conn = new SocketClient(host, port, jdat);

            JsonResponseQuery cres = JsonConvert.DeserializeObject<JsonResponseQuery>(conn.response);
            if (!string.IsNullOrEmpty(cres.error))
            {
                throw new Exception(cres.error);
            }
            return cres.data;

        }
        public int Execute(string sql)
        {

            string jdat = "{ \"cmd\":\"EXECUTE\", \"conn_str\":" + JsonConvert.ToString("Host=localhost;Port=1583;Database=" + dbName + ";") + ", \"sql\":" + JsonConvert.ToString(sql) + "}";

            SocketClient conn = new SocketClient(host, port, jdat);

            JsonResponseExecute cres = JsonConvert.DeserializeObject<JsonResponseExecute>(conn.response);
            if (!string.IsNullOrEmpty(cres.error))
            {
                throw new Exception(cres.error);
            }
            return cres.affected_rows;

        }
    }
}
