/*
 * Runs an HttpListener on the URL prefix given as the first argument, or on localhost port 8080,
 * and turns each UTF-8 request body into a printer job whose result XML is written back.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace FiscalPrinterSelfHosted.FiscalPrinter
{
    /// <summary>
    /// The start: answers each POSTed XML document, one request at a time, with the result XML.
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(args.Length > 0 ? args[0] : "http://localhost:8080/");
            listener.Start();
            Console.WriteLine("Listening on " + string.Join(" ", listener.Prefixes));
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                byte[] answer = Encoding.UTF8.GetBytes(new FiscalPrinterExecute(body).Execute().toXml());
                context.Response.ContentType = "application/xml; charset=utf-8";
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                // Closing the response sends it; only then does the loop block in GetContext for
                // the next request.
                context.Response.Close();
            }
        }
    }
}
