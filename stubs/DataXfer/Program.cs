// Stand-in for the remote upload web service that ZalreLor.dataXfer.Service1 calls: a SOAP 1.1
// server on HttpListener that keeps each table it receives as one XML file in a folder.
// Start: mono DataXfer.exe <folder> [address, default http://localhost:8080/]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace DataXfer
{
    public static class Program
    {
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace Ns = "http://tempuri.org/";

        // The table of each operation, kept in the folder as <table>.xml.
        private static readonly Dictionary<string, string> Tables = new Dictionary<string, string>
        {
            { "DeleteCustomers", "Customers" },
            { "SaveCustomers", "Customers" },
            { "SavePrepaids", "Prepaids" },
            { "SaveCollects", "Collects" },
            { "SaveEmailList", "EmailList" },
            { "SaveTrailerList", "TrailerList" },
            { "SaveStores", "Stores" },
            { "SaveMessage", "Messages" }
        };

        public static void Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("usage: DataXfer <folder> [http://localhost:8080/]");
                return;
            }
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(args.Length > 1 ? args[1] : "http://localhost:8080/");
            listener.Start();
            Console.WriteLine("Listening on " + listener.Prefixes.First() + ", keeping the tables in " + Path.GetFullPath(args[0]));
            Serve(listener, args[0]);
        }

        /// <summary>
        /// Answers each call with its empty response element, and anything else with a SOAP fault.
        /// </summary>
        public static void Serve(HttpListener listener, string folder)
        {
            Directory.CreateDirectory(folder);
            while (listener.IsListening)
            {
                HttpListenerContext ctx = listener.GetContext();
                XElement answer;
                try
                {
                    answer = Call(XDocument.Load(ctx.Request.InputStream).Root.Element(Soap + "Body").Elements().First(), folder);
                }
                catch (Exception e)
                {
                    ctx.Response.StatusCode = 500;
                    answer = new XElement(Soap + "Fault", new XElement("faultcode", "soap:Client"), new XElement("faultstring", e.Message));
                }
                XElement envelope = new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap), new XElement(Soap + "Body", answer));
                byte[] body = Encoding.UTF8.GetBytes(envelope.ToString());
                ctx.Response.ContentType = "text/xml; charset=utf-8";
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            }
        }

        /// <summary>
        /// DeleteCustomers empties the customer table; each Save adds the records it carries to its
        /// table, and the table's file is written anew.
        /// </summary>
        private static XElement Call(XElement operation, string folder)
        {
            string name = operation.Name.LocalName;
            string table;
            if (operation.Name.Namespace != Ns || !Tables.TryGetValue(name, out table))
                throw new InvalidOperationException("Unknown operation: " + operation.Name);
            string path = Path.Combine(folder, table + ".xml");
            XElement kept = name == "DeleteCustomers" || !File.Exists(path) ? new XElement(table) : XElement.Load(path);
            // SaveMessage carries one record; the other Saves carry an array of them.
            XElement[] records = (name == "SaveMessage" ? operation.Elements() : operation.Elements().Elements()).ToArray();
            kept.Add(records);
            kept.Save(path);
            Console.WriteLine(name + " " + records.Length);
            return new XElement(Ns + (name + "Response"));
        }
    }
}
