// Stand-in for the Raygun service: listens on localhost (address as the first argument,
// default http://localhost:5380/entries), prints each entry it receives with its API key, and answers 202.
using System;
using System.IO;
using System.Net;

string address = args.Length > 0 ? args[0] : "http://localhost:5380/entries";
var listener = new HttpListener();
listener.Prefixes.Add(address.TrimEnd('/') + "/");
listener.Start();
Console.WriteLine("Raygun stand-in listening on " + address);

while (true)
{
    HttpListenerContext context = listener.GetContext();
    string body = new StreamReader(context.Request.InputStream).ReadToEnd();
    Console.WriteLine("Entry with API key " + context.Request.Headers["X-ApiKey"] + ":");
    Console.WriteLine(body);
    context.Response.StatusCode = 202;
    context.Response.Close();
}
