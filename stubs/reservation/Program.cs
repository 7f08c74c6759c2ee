// Reservation system stand-in for CSP (stubs/reservation): the reservation system can't be had here, so this
// serves the bookings kept in a JSON file (an array of objects with PNR_INFO's property names) over HTTP on
// 127.0.0.1:8081. GET /pnr/{PNR} answers the booking with that Pnr as JSON, 404 when it holds none.
// The file is read on each request, so edits to it show at once.
// Usage: mono reservation.exe bookings.json
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace Reservation
{
    static class Program
    {
        static void Main(string[] args)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:8081/");
            listener.Start();
            Console.WriteLine("Reservation stand-in on http://127.0.0.1:8081/pnr/ with " + args[0]);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string path = context.Request.Url.AbsolutePath;
                JToken booking = null;
                if (context.Request.HttpMethod == "GET" && path.StartsWith("/pnr/"))
                {
                    string pnr = Uri.UnescapeDataString(path.Substring(5));
                    booking = JArray.Parse(File.ReadAllText(args[0])).FirstOrDefault(b => (string)b["Pnr"] == pnr);
                }
                Console.WriteLine($"{context.Request.HttpMethod} {path} -> {(booking == null ? 404 : 200)}");
                context.Response.StatusCode = booking == null ? 404 : 200;
                context.Response.ContentType = "application/json";
                byte[] body = Encoding.UTF8.GetBytes(booking == null ? "{}" : booking.ToString());
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }
    }
}
