// Stand-in for PWI3, the telescope-control program, on its local HTTP interface
// http://127.0.0.1:55555/. "GET /?" answers the status XML with the temperatures of the file named
// on the command line (name=value lines, read again at each request, values passed as written);
// the heater and fan commands are printed, one line each.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;

namespace Pwi3StandIn {
    static class Program {
        static readonly string[] Names = { "primary", "ambient_efa", "secondary", "primary_backplate", "ambient_delta_t" };

        static void Main(string[] args) {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:55555/");
            listener.Start();
            Console.WriteLine("Listening on http://127.0.0.1:55555/, temperatures from " + args[0]);
            while (true) {
                HttpListenerContext context = listener.GetContext();
                string answer = "";
                var query = context.Request.QueryString;
                if (query["device"] == "heater") {
                    string mode = query["mode"] == "on" ? "on " + query["power"] + "%" : query["mode"];
                    Console.WriteLine("heater " + query["index"] + " " + mode);
                } else if (query["device"] == "fans") {
                    Console.WriteLine("fans " + query["mode"]);
                } else {
                    answer = StatusXml(args[0]);
                }
                byte[] body = Encoding.UTF8.GetBytes(answer);
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        static string StatusXml(string file) {
            var values = File.ReadAllLines(file).Select(l => l.Split(new[] { '=' }, 2)).Where(p => p.Length == 2)
                .ToDictionary(p => p[0].Trim(), p => p[1].Trim());
            var xml = new StringBuilder("<system><status><temperature>");
            foreach (string name in Names.Where(values.ContainsKey))
                xml.Append("<" + name + ">" + SecurityElement.Escape(values[name]) + "</" + name + ">");
            return xml.Append("</temperature></status></system>").ToString();
        }
    }
}
