using System;
using System.Collections.Generic;

namespace BTClientLib
{
    /// <summary>
    /// Creates a table through the gateway given by host, port and database name, fills and reads it.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            BtrieveDbClient client = new BtrieveDbClient(args[0], int.Parse(args[1]), args[2]);

            Console.WriteLine("CREATE TABLE: " + client.Execute("CREATE TABLE person (id INTEGER, name TEXT)"));
            Console.WriteLine("INSERT: " + client.Execute("INSERT INTO person VALUES (1, 'Ann'), (2, 'Bob')"));

            foreach (Dictionary<string, string> row in client.Query("SELECT id, name FROM person"))
            {
                foreach (KeyValuePair<string, string> field in row)
                {
                    Console.Write(field.Key + "=" + field.Value + " ");
                }
                Console.WriteLine();
            }
        }
    }
}
