// Stand-in for the school's web server (https://schule.example/Vertretungsplan/): serves the files of
// one local folder under that address inside this process, so that WebClient runs unchanged.
using System;
using System.IO;
using System.Net;

public class SchoolServer : IWebRequestCreate
{
    static string folder;

    /// <summary>Serves folder from now on; a file that isn't there fails the download.</summary>
    public static void Serve(string servedFolder)
    {
        folder = Path.GetFullPath(servedFolder);
        WebRequest.RegisterPrefix("https://schule.example/Vertretungsplan/", new SchoolServer());
    }

    public WebRequest Create(Uri uri) => WebRequest.Create(new Uri("file://" + Path.Combine(folder, Path.GetFileName(uri.AbsolutePath))));
}
