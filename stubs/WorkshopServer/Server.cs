// Stand-in for the workshop web server that the game's CustomQueryHandler (list, version, download) and
// CustomMapPublisher (create, upload) call. It is not that service: a plain server on 127.0.0.1 that answers
// only what those two send and read. What is published is kept in the data folder, one folder an item:
// item.json (title, description, meta, tags, version), payload (the GZip content as uploaded) and preview.png.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace WorkshopServer
{
    /// <summary>A published item, as kept in its item.json.</summary>
    public sealed class Item
    {
        public string Identifier { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }

        /// <summary>The game's PublishedMetadata as JSON text, handed back as it came.</summary>
        public string Meta { get; set; }

        public List<string> Tags { get; set; } = new List<string>();

        /// <summary>0 until the first upload; each upload adds one.</summary>
        public int Version { get; set; }
    }

    /// <summary>
    /// The routes: POST /auth (a token for any user name and password), then, with "Authorization: JWT token",
    /// GET /api/v1/list/?page=&amp;tags= (uploaded items having every tag asked for, a page at a time),
    /// /api/v1/version/{id}, /api/v1/has/{id}/{version}, /api/v1/get/{id} (the payload), POST /api/v1/create
    /// (a new identifier) and /api/v1/update (multipart: identifier, title, description, meta, tags, payload,
    /// preview); and GET /previews/{id}.png with no token.
    /// </summary>
    public static class Server
    {
        private const int PageSize = 50;
        private const int FirstIdentifier = 10001;
        private const string ItemFile = "item.json";
        private const string PayloadFile = "payload";
        private const string PreviewFile = "preview.png";

        // The game's JsonUtility reads the fields by their exact names.
        private static readonly JsonSerializerOptions Json = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        /// <summary>Serves http://127.0.0.1:port/ from the data folder (made when missing) until the app is stopped.</summary>
        public static WebApplication Start(int port, string dataPath)
        {
            var root = Path.GetFullPath(dataPath);
            Directory.CreateDirectory(root);
            var items = Load(root);
            var tokens = new ConcurrentDictionary<string, bool>();
            var gate = new object();

            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            var app = builder.Build();
            app.Urls.Add("http://127.0.0.1:" + port);

            bool Authorized(HttpContext context)
            {
                var header = context.Request.Headers.Authorization.ToString();
                return header.StartsWith("JWT ", StringComparison.Ordinal) && tokens.ContainsKey(header.Substring(4));
            }

            Item Find(string identifier)
            {
                lock (gate)
                {
                    return identifier != null && items.TryGetValue(identifier, out var item) ? item : null;
                }
            }

            app.MapPost("/auth", async context =>
            {
                string username = null, password = null;
                try
                {
                    using var body = await JsonDocument.ParseAsync(context.Request.Body);
                    if (body.RootElement.ValueKind == JsonValueKind.Object)
                    {
                        username = body.RootElement.TryGetProperty("username", out var u) && u.ValueKind == JsonValueKind.String ? u.GetString() : null;
                        password = body.RootElement.TryGetProperty("password", out var p) && p.ValueKind == JsonValueKind.String ? p.GetString() : null;
                    }
                }
                catch (JsonException)
                {
                }

                if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
                {
                    context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                    return;
                }

                var token = Guid.NewGuid().ToString("N");
                tokens[token] = true;
                await context.Response.WriteAsJsonAsync(new { access_token = token }, Json);
            });

            app.MapGet("/api/v1/list", (HttpContext context) =>
            {
                if (!Authorized(context)) return Results.Unauthorized();
                var page = int.TryParse(context.Request.Query["page"], out var asked) && asked > 1 ? asked : 1;
                var tags = Split(context.Request.Query["tags"]);
                List<Item> found;
                lock (gate)
                {
                    found = items.Values.Where(i => i.Version > 0 && tags.All(i.Tags.Contains))
                        .OrderBy(i => int.Parse(i.Identifier)).Skip((page - 1) * PageSize).Take(PageSize).ToList();
                }

                return Results.Json(new
                {
                    items = found.Select(i => new
                    {
                        i.Identifier, i.Title, i.Description, i.Meta, PreviewUrl = "/previews/" + i.Identifier + ".png", i.Version
                    })
                }, Json);
            });

            app.MapGet("/api/v1/version/{identifier}", (HttpContext context, string identifier) =>
            {
                if (!Authorized(context)) return Results.Unauthorized();
                var item = Find(identifier);
                return item == null ? Results.NotFound() : Results.Text(item.Version.ToString());
            });

            app.MapGet("/api/v1/has/{identifier}/{version}", (HttpContext context, string identifier, int version) =>
            {
                if (!Authorized(context)) return Results.Unauthorized();
                var item = Find(identifier);
                return item != null && item.Version == version
                    ? Results.Json(new { result = "ok", message = string.Empty, identifier = item.Identifier }, Json)
                    : Results.Json(new { result = "error", message = "No such version", identifier = string.Empty }, Json);
            });

            app.MapGet("/api/v1/get/{identifier}", (HttpContext context, string identifier) =>
            {
                if (!Authorized(context)) return Results.Unauthorized();
                var item = Find(identifier);
                var payload = item == null ? null : Path.Combine(root, item.Identifier, PayloadFile);
                return payload != null && File.Exists(payload)
                    ? Results.Bytes(File.ReadAllBytes(payload), "application/octet-stream")
                    : Results.NotFound();
            });

            app.MapPost("/api/v1/create", async context =>
            {
                if (!Authorized(context))
                {
                    context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                    return;
                }

                var form = await context.Request.ReadFormAsync();
                Item item;
                lock (gate)
                {
                    var identifier = (items.Keys.Select(int.Parse).DefaultIfEmpty(FirstIdentifier - 1).Max() + 1).ToString();
                    item = new Item { Identifier = identifier };
                    Describe(item, form);
                    items[identifier] = item;
                    Save(root, item);
                }

                await context.Response.WriteAsJsonAsync(new { result = "ok", message = string.Empty, identifier = item.Identifier }, Json);
            });

            app.MapPost("/api/v1/update", async context =>
            {
                if (!Authorized(context))
                {
                    context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                    return;
                }

                var form = await context.Request.ReadFormAsync();
                var item = Find(form["identifier"]);
                var payload = form.Files["payload"];
                if (item == null || payload == null)
                {
                    context.Response.StatusCode = item == null ? StatusCodes.Status404NotFound : StatusCodes.Status400BadRequest;
                    return;
                }

                var preview = form.Files["preview"];
                var folder = Path.Combine(root, item.Identifier);
                lock (gate)
                {
                    Copy(payload, Path.Combine(folder, PayloadFile));
                    if (preview != null)
                    {
                        Copy(preview, Path.Combine(folder, PreviewFile));
                    }

                    Describe(item, form);
                    item.Version++;
                    Save(root, item);
                }

                await context.Response.WriteAsJsonAsync(new { result = "ok", message = string.Empty, identifier = item.Identifier }, Json);
            });

            app.MapGet("/previews/{identifier}.png", (string identifier) =>
            {
                var item = Find(identifier);
                var preview = item == null ? null : Path.Combine(root, item.Identifier, PreviewFile);
                return preview != null && File.Exists(preview) ? Results.Bytes(File.ReadAllBytes(preview), "image/png") : Results.NotFound();
            });

            app.StartAsync().GetAwaiter().GetResult();
            return app;
        }

        private static Dictionary<string, Item> Load(string root)
        {
            var items = new Dictionary<string, Item>();
            foreach (var folder in Directory.GetDirectories(root))
            {
                var file = Path.Combine(folder, ItemFile);
                var item = File.Exists(file) ? JsonSerializer.Deserialize<Item>(File.ReadAllText(file), Json) : null;
                if (item != null && int.TryParse(item.Identifier, out _))
                {
                    items[item.Identifier] = item;
                }
            }

            return items;
        }

        private static void Save(string root, Item item)
        {
            var folder = Path.Combine(root, item.Identifier);
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, ItemFile), JsonSerializer.Serialize(item, Json));
        }

        /// <summary>Takes the title, description, meta and tags the form sends.</summary>
        private static void Describe(Item item, IFormCollection form)
        {
            item.Title = form["title"].ToString();
            item.Description = form["description"].ToString();
            item.Meta = form["meta"].ToString();
            item.Tags = Split(form["tags"]);
        }

        private static List<string> Split(string tags) =>
            (tags ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();

        private static void Copy(IFormFile file, string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using var target = File.Create(path);
            file.CopyTo(target);
        }
    }
}
