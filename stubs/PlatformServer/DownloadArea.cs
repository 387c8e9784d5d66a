// Downloads: the files the SDK's editor tools fetch from outside servers (welcome-screen guide documents, style sheet
// and images, the Windows SDK zip, Unity packages), served as plain files under /downloads/ from the folder
// "downloads" next to the data file.
using System;
using System.IO;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace PlatformServer
{
    public static class DownloadArea
    {
        public static void Map(WebApplication app, string dataFile)
        {
            var folder = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(dataFile)), "downloads");
            app.MapGet("/downloads/{**path}", (HttpContext context) => Serve(context, folder, (string)context.Request.RouteValues["path"]));
        }

        private static System.Threading.Tasks.Task Serve(HttpContext context, string folder, string path)
        {
            var root = Path.GetFullPath(folder) + Path.DirectorySeparatorChar;
            var file = Path.GetFullPath(Path.Combine(root, path ?? string.Empty));
            if (!file.StartsWith(root, StringComparison.Ordinal) || !File.Exists(file))
            {
                context.Response.StatusCode = 404;
                return context.Response.WriteAsync($"no such file: {path}");
            }
            context.Response.ContentType = "application/octet-stream";
            context.Response.ContentLength = new FileInfo(file).Length;
            return context.Response.SendFileAsync(file);
        }
    }
}
