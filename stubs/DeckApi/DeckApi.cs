// Stand-in for the public decklist web API that ImportDeckDialog calls. It answers
// GET <prefix>api/2.0/public/decklist/<guid> with {"data":[<decklist>]}, where <decklist> is the
// file <folder>/<guid>.json ({"uuid", "name", "cards": {code: copies}}), or {"data":[]} when there
// is no such file. Nothing else is served.
//
// Usage: dotnet run --project stubs/DeckApi -- [prefix] [folder]
//   prefix  the address to listen on, default http://127.0.0.1:5380/ (must end in '/'); the game
//           reaches it through ImportDeckDialog's decklist URL setting
//   folder  the decklist files, default the decklists folder beside this project
using System;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;

public static class DeckApi
{
    const string DecklistPath = "/api/2.0/public/decklist/";

    public static void Main(string[] args)
    {
        string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:5380/";
        string folder = args.Length > 1 ? args[1] : Path.Combine(ProjectFolder(), "decklists");

        var listener = new HttpListener();
        listener.Prefixes.Add(prefix);
        listener.Start();
        Console.WriteLine("Decklist stand-in serving " + folder + " at " + prefix);

        while (true)
        {
            var context = listener.GetContext();
            try
            {
                Answer(context, folder);
            }
            catch (Exception e)
            {
                Console.WriteLine("Request failed: " + e.Message);
            }
        }
    }

    static void Answer(HttpListenerContext context, string folder)
    {
        string path = context.Request.Url.AbsolutePath;
        Console.WriteLine(context.Request.HttpMethod + " " + path);

        Guid guid;
        int status = 200;
        string body;
        if (context.Request.HttpMethod != "GET" || !path.StartsWith(DecklistPath)
            || !Guid.TryParse(path.Substring(DecklistPath.Length).TrimEnd('/'), out guid))
        {
            status = 404;
            body = "{\"data\":[]}";
        }
        else
        {
            string file = Path.Combine(folder, guid.ToString("D") + ".json");
            body = File.Exists(file) ? "{\"data\":[" + File.ReadAllText(file) + "]}" : "{\"data\":[]}";
        }

        var bytes = Encoding.UTF8.GetBytes(body);
        context.Response.StatusCode = status;
        context.Response.ContentType = "application/json";
        context.Response.ContentLength64 = bytes.Length;
        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        context.Response.Close();
    }

    static string ProjectFolder([CallerFilePath] string sourceFile = "")
    {
        return Path.GetDirectoryName(sourceFile);
    }
}
