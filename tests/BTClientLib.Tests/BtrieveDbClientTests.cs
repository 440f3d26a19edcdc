/*
 * Checks BtrieveDbClient's Query and Execute end to end against the in-process gateway, which the
 * static port field starts once on a free loopback port. Each test gets its client from Client,
 * which first deletes that test's .db file, so tables from an earlier run don't carry over. The
 * tests cover affected-row counts, rows returned as string dictionaries with SQL NULL as null, a
 * long non-ASCII value, and the exceptions raised for SQL errors and for a server that is silent
 * or gone.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace BTClientLib
{
    /// <summary>
    /// Runs Query and Execute through BtrieveDbClient against the stand-in gateway, started in-process.
    /// </summary>
    public class BtrieveDbClientTests
    {
        static int port = BtrieveGateway.Start(0);

        // Each test has its own database, made new.
        static BtrieveDbClient Client(string dbName)
        {
            // File.Delete does not throw when the file is absent, so a first run works too.
            File.Delete(dbName + ".db");
            return new BtrieveDbClient("localhost", port, dbName);
        }

        [Fact]
        public void ExecuteReturnsAffectedRows()
        {
            BtrieveDbClient client = Client("execute");
            client.Execute("CREATE TABLE t (id INTEGER, name TEXT)");
            // Two inserted rows give 2, and the UPDATE matches only id 2, so it gives 1.
            Assert.Equal(2, client.Execute("INSERT INTO t VALUES (1, 'a'), (2, 'b')"));
            Assert.Equal(1, client.Execute("UPDATE t SET name = 'c' WHERE id = 2"));
        }

        [Fact]
        public void QueryReturnsRowsAsStrings()
        {
            BtrieveDbClient client = Client("query");
            client.Execute("CREATE TABLE t (id INTEGER, name TEXT)");
            // The doubled quote is SQL escaping, and the double quotes and backslash test JSON
            // escaping in the response.
            client.Execute("INSERT INTO t VALUES (2, NULL), (1, 'it''s \"q\" \\')");
            List<Dictionary<string, string>> rows = client.Query("SELECT id, name FROM t ORDER BY id");
            Assert.Equal(new[]
            {
                new Dictionary<string, string> { ["id"] = "1", ["name"] = "it's \"q\" \\" },
                new Dictionary<string, string> { ["id"] = "2", ["name"] = null }
            }, rows);
        }

        [Fact]
        public void QueryReturnsLongNonAsciiValueUnchanged()
        {
            // 2000 'é' is 4000 UTF-8 bytes, so the request spans several of the gateway's
            // 1024-byte reads.
            string value = new string('é', 2000);
            Assert.Equal(value, Client("utf8").Query("SELECT '" + value + "' AS name")[0]["name"]);
        }

        [Fact]
        public void FailuresThrow()
        {
            BtrieveDbClient client = Client("errors");
            // Assert.Throws needs exactly Exception, not a subclass of it.
            Assert.Throws<Exception>(() => client.Query("SELECT * FROM missing"));
            Assert.Throws<Exception>(() => client.Execute("INSERT INTO missing VALUES (1)"));
            client.Execute("CREATE TABLE t (id INTEGER)");
            // "other" is a fresh, empty database, so table t made in "errors" is missing there.
            Assert.Throws<Exception>(() => Client("other").Query("SELECT * FROM t"));

            // This listener takes connections into its backlog but never reads or answers them, so
            // Query is expected to fail with IOException.
            TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            BtrieveDbClient nobody = new BtrieveDbClient("localhost", ((IPEndPoint)silent.LocalEndpoint).Port, "errors");
            Assert.Throws<IOException>(() => nobody.Query("SELECT 1"));
            silent.Stop();
            // Once the listener has stopped, nothing listens on the port, so connecting fails with
            // SocketException.
            Assert.Throws<SocketException>(() => nobody.Query("SELECT 1"));
        }
    }
}
