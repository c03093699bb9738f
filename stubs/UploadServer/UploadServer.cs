// Stand-in for the TORBELOR team's upload server, where PLANE001001sub003_Wpf.ThreadUpModelData sends a
// report (the model's files). It stores the body of each PUT /<report>/<path> under <folder>/<report>/<path>
// and answers OK. Usage: mono UploadServer.exe <folder> [prefix, default http://localhost:8090/]
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

class UploadServer
{
    static void Main(string[] args)
    {
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add(args.Length > 1 ? args[1] : "http://localhost:8090/");
        listener.Start();
        Console.WriteLine("Listening on " + listener.Prefixes.First() + ", storing in " + Path.GetFullPath(args[0]));
        while (true)
        {
            HttpListenerContext c = listener.GetContext();
            try
            {
                string answer = "OK";
                try
                {
                    string[] parts = Uri.UnescapeDataString(c.Request.RawUrl.Split('?')[0]).Split('/').Where(s => s != "" && s != "." && s != "..").ToArray();
                    if (c.Request.HttpMethod != "PUT" || parts.Length < 2)
                        throw new InvalidOperationException("expected PUT /<report>/<file>");
                    string file = Path.Combine(new[] { args[0] }.Concat(parts).ToArray());
                    Directory.CreateDirectory(Path.GetDirectoryName(file));
                    using (FileStream fs = File.Create(file))
                        c.Request.InputStream.CopyTo(fs);
                    Console.WriteLine(file + " (" + new FileInfo(file).Length + " bytes)");
                }
                catch (Exception ex)
                {
                    c.Response.StatusCode = 400;
                    answer = ex.Message;
                }
                byte[] body = Encoding.UTF8.GetBytes(answer);
                c.Response.OutputStream.Write(body, 0, body.Length);
                c.Response.Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
    }
}
