/*
 * These are the shapes the JSON replies are deserialized into, matched by property name; a
 * non-empty error means failure, data holds query rows, and affected_rows holds the execute count.
 */
using System.Collections.Generic;
using System.Net.Sockets;

namespace BTClientLib.lib
{
    public class JsonResponseExecute
    {
        public string cmd { get; set; }
        public string status { get; set; }
        public string error { get; set; }
        public int affected_rows { get; set; }
    }

    public class JsonResponseQuery
    {
        public string cmd { get; set; }
        public string status { get; set; }
        public string error { get; set; }
        public List<Dictionary<string, string>> data { get; set; }
    }

}
