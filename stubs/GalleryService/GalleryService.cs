// Stand-in for the gallery web service, in memory: members (login2, signup2) and their galleries
// (uploader, gallery page). The app's fixed URLs reach it through http_proxy.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

public class GalleryService
{
    // user name -> (password, email); user name -> (file name -> bytes)
    public readonly Dictionary<string, (string Password, string Email)> Users = new();
    public readonly Dictionary<string, Dictionary<string, byte[]>> Galleries = new();

    public WebApplication Create(string[] args)
    {
        WebApplication app = WebApplication.Create(args);
        const string root = "/social-galleries/index.php/";
        app.MapGet(root + "login2", (string username, string password) =>
        {
            lock (Users)
                return Users.TryGetValue(username, out var user) && user.Password == password ? "success" : "error";
        });
        app.MapGet(root + "signup2", (string username, string password, string email) =>
        {
            lock (Users)
            {
                if (Users.ContainsKey(username))
                    return "usererror";
                if (Users.Values.Any(u => u.Email == email))
                    return "emailerror";
                Users[username] = (password, email);
                Galleries[username] = new Dictionary<string, byte[]>();
                return "success";
            }
        });
        app.MapPost(root + "uploader/{user}", async (string user, string filename, HttpRequest request) =>
        {
            MemoryStream body = new MemoryStream();
            await request.Body.CopyToAsync(body);
            lock (Users)
            {
                if (!Galleries.TryGetValue(user, out var gallery))
                    return Results.StatusCode(403);
                gallery[filename] = body.ToArray();
                return Results.Ok();
            }
        });
        app.MapGet(root + "{user}", (string user) =>
        {
            lock (Users)
                return Galleries.TryGetValue(user, out var gallery)
                    ? Results.Text(string.Concat(gallery.Select(f => $"{f.Key} {f.Value.Length}\n")))
                    : Results.NotFound();
        });
        return app;
    }

    public static void Main(string[] args) => new GalleryService().Create(args).Run();
}
