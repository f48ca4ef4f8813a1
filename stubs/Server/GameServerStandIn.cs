// Stand-in for the game's web server: answers the start, account, settings, content, feedback and
// statistics requests and the school edition's lessons, lesson search and classes (the rest of the school
// part in SchoolRoutes.cs) over HTTP on 127.0.0.1, keeps what it is sent (in memory, and as files when a
// data folder is given), and always refuses a licence, a product key, a registration, a token refresh,
// a trial or a purchase. Nobody can log in, so nothing that needs a user (/game/my) is answered. A route
// it does not know answers 404, and is logged.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace GameServer
{
    public sealed partial class GameServerStandIn
    {
        public const string UPDATES_BUCKET = "/updates/";

        public const string IMAGES_BUCKET = "/images/";

        public const string STATS_BUCKET = "/stats/";

        public const string UNAUTHORIZED = "class net.example.util.exceptions.statuses.UnauthorizedException";

        /// <summary>
        /// One request as the server got it.
        /// </summary>
        public sealed class Received
        {
            public string Method;
            public string Path;
            public string Query;
            public string Body;
            public string Authorization;
        }

        private sealed class StoredSettings
        {
            public string Settings;
            public string Save;
            public long ServerTime;
        }

        private static readonly string[] RefusedPaths =
        {
            "/pub/persons/login", "/pub/refresh", "/pub/create/token", "/game/subscriptions/token", "/game/apply/", "/game/purchase/", "/game/dlc/gift"
        };

        private static readonly HashSet<string> AcknowledgedPaths = new HashSet<string>
        {
            "/game/messages", "/game/sensors", "/pub/school/my/restore"
        };

        private readonly string dataFolder;
        private readonly ConcurrentQueue<Received> received = new ConcurrentQueue<Received>();
        private readonly ConcurrentDictionary<string, string> content = new ConcurrentDictionary<string, string>();
        private readonly ConcurrentDictionary<long, JsonObject> lessons = new ConcurrentDictionary<long, JsonObject>();
        private readonly ConcurrentDictionary<long, JsonObject> classes = new ConcurrentDictionary<long, JsonObject>();
        private readonly ConcurrentDictionary<long, HashSet<long>> pupils = new ConcurrentDictionary<long, HashSet<long>>();
        private long lastId;
        private StoredSettings storedSettings;
        private readonly ConcurrentDictionary<string, (DateTime, IDictionary<string, string>)> builds =
            new ConcurrentDictionary<string, (DateTime, IDictionary<string, string>)>();
        private readonly ConcurrentDictionary<string, (DateTime, IDictionary<string, string>)> images =
            new ConcurrentDictionary<string, (DateTime, IDictionary<string, string>)>();
        private readonly ConcurrentDictionary<string, byte[]> pictures = new ConcurrentDictionary<string, byte[]>();
        private HttpListener listener;
        private Task loop;
        private int fileNumber;

        /// <summary>
        /// The content version the server reports (/game/quests/version...).
        /// </summary>
        public int ContentVersion { get; set; } = 1;

        public int DictionaryVersion { get; set; } = 1;

        public int Port { get; private set; }

        public string BaseUrl => "http://127.0.0.1:" + Port;

        public IReadOnlyList<Received> Requests => received.ToArray();

        public GameServerStandIn(string dataFolder = null)
        {
            this.dataFolder = dataFolder;
        }

        /// <summary>
        /// What a GET of this path (without the query) answers, e.g. a content file.
        /// </summary>
        public void SetContent(string path, string json) => content[path] = json;

        /// <summary>
        /// A build in the updates bucket (/updates/), with its S3 tags (product, appVersion, os...).
        /// </summary>
        public void AddBuild(string key, DateTime lastModified, IDictionary<string, string> tags) => builds[key] = (lastModified, tags);

        /// <summary>
        /// A picture in the images bucket (/images/), served at its key, with its S3 tags (imageThemes, name_label...).
        /// </summary>
        public void AddImage(string key, byte[] picture, IDictionary<string, string> tags)
        {
            images[key] = (DateTime.UtcNow, tags);
            pictures[IMAGES_BUCKET + key] = picture;
        }

        public void Start(int port)
        {
            Port = port;
            listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            loop = Task.Run(Listen);
            StartSntp(port);
        }

        public void Stop()
        {
            StopSntp();
            listener?.Stop();
            listener?.Close();
            try
            {
                loop?.Wait(2000);
            }
            catch (AggregateException)
            {
            }
            listener = null;
        }

        private async Task Listen()
        {
            while (listener != null && listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }

                _ = Task.Run(() => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var sent = new MemoryStream();
            request.InputStream.CopyTo(sent);
            string body = Encoding.UTF8.GetString(sent.ToArray());

            var item = new Received
            {
                Method = request.HttpMethod,
                Path = request.Url.AbsolutePath,
                Query = request.Url.Query,
                Body = body,
                Authorization = request.Headers["Authorization"]
            };
            received.Enqueue(item);
            Keep(item);
            if (Speech(context, item))
            {
                return;
            }

            int status;
            string answer;
            if (Upload(item.Method, item.Path, sent.ToArray(), out var file) || item.Query.Length == 0 && pictures.TryGetValue(item.Path, out file))
            {
                // No Content-Type is set for a picture here, where S3 sends the one stored with
                // the object.
                context.Response.ContentLength64 = file.Length;
                context.Response.OutputStream.Write(file, 0, file.Length);
                context.Response.OutputStream.Close();
                return;
            }

            try
            {
                (status, answer) = Answer(item);
            }
            catch (Exception e)
            {
                (status, answer) = (400, Envelope("error", e.Message));
            }

            var bytes = Encoding.UTF8.GetBytes(answer);
            context.Response.StatusCode = status;
            context.Response.ContentType = answer.StartsWith("<") ? "application/xml" : "application/json";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.OutputStream.Close();
        }

        private (int, string) Answer(Received item)
        {
            string path = item.Path;

            if (RefusedPaths.Any(path.StartsWith) || path.Contains("login") || path.Contains("register"))
            {
                return (401, Envelope("error", UNAUTHORIZED));
            }

            if (path == "/game/my")
            {
                return (401, Envelope("error", UNAUTHORIZED));
            }

            if (!content.ContainsKey(path) && (Cards(item) ?? School(item) ?? More(item)) is { } cards)
            {
                return cards;
            }

            if (item.Method == "GET")
            {
                // The connection check of a build pointed at this machine.
                if (path == "/")
                {
                    return (200, Envelope("ok", ""));
                }

                if (path.StartsWith(UPDATES_BUCKET))
                {
                    return Bucket("updates", builds, path.Substring(UPDATES_BUCKET.Length), item.Query);
                }

                if (path.StartsWith(IMAGES_BUCKET))
                {
                    return Bucket("images", images, path.Substring(IMAGES_BUCKET.Length), item.Query);
                }

                if (content.TryGetValue(path, out var stored))
                {
                    return (200, stored);
                }

                if (path.StartsWith("/game/quests/version"))
                {
                    return (200, Version("content version", ContentVersion));
                }

                if (path == "/game/course/dictionary/version")
                {
                    return (200, Version("dictionary version", DictionaryVersion));
                }

                if (path == "/game/course/dictionary/all")
                {
                    return (200, "{\"version\":" + DictionaryVersion + ",\"expressions\":[]}");
                }

                if (path.StartsWith("/game/settings/"))
                {
                    return (200, GetSettings(path));
                }

                // The tags of the content: those set with SetContent, else none.
                if (path == "/game/course/tags")
                {
                    return (200, "{\"_id\":\"tags\",\"version\":" + ContentVersion + ",\"items\":[]}");
                }

                return NotFound(item);
            }

            if (item.Method == "POST" && path == "/game/settings")
            {
                return (200, SaveSettings(item));
            }

            // Feedback, sensors, key restore: kept, and acknowledged.
            if (AcknowledgedPaths.Contains(path))
            {
                return (200, Envelope("ok", ""));
            }

            // A session of events put in the statistics bucket: kept, and answered as S3 does.
            if (item.Method == "PUT" && path.StartsWith(STATS_BUCKET))
            {
                // S3 answers a PutObject with an ETag header; none is set here, and the body is
                // not kept as an object that a later GET or listing would return.
                return (200, "");
            }

            return NotFound(item);
        }

        private static (int, string) NotFound(Received item)
        {
            Console.Error.WriteLine("Game server stand-in: no route " + item.Method + " " + item.Path);
            return (404, Envelope("error", "not found: " + item.Path));
        }

        /// <summary>
        /// /game/settings/[product/]serverTime: the settings last uploaded (one user, as nobody can
        /// log in), new when uploaded at or after the device's serverTime (its last sync plus one).
        /// </summary>
        private string GetSettings(string path)
        {
            var parts = path.Substring("/game/settings/".Length).Split('/', StringSplitOptions.RemoveEmptyEntries);
            long deviceTime = parts.Length > 0 && long.TryParse(parts[parts.Length - 1], out long t) ? t : 0;

            var answer = new JsonObject();
            var stored = storedSettings;
            if (stored != null)
            {
                answer["settings"] = stored.Settings;
                answer["save"] = stored.Save;
                answer["serverTime"] = stored.ServerTime;
                answer["isNew"] = stored.ServerTime >= deviceTime;
            }
            else
            {
                answer["settings"] = "";
                answer["save"] = "";
                answer["serverTime"] = Now();
                answer["isNew"] = false;
            }

            return answer.ToJsonString();
        }

        private string SaveSettings(Received item)
        {
            var request = JsonNode.Parse(item.Body);
            storedSettings = new StoredSettings
            {
                Settings = (string)request?["settings"],
                Save = (string)request?["save"],
                ServerTime = Now()
            };
            return Envelope("ok", "");
        }

        /// <summary>
        /// The school edition's lessons and classes, kept as one user's (nobody can log in): a lesson or
        /// class sent is stored under a new id and answered back; the search answers the stored public
        /// lessons whose title holds the label and that have the author and every theme, tag and option
        /// asked for; a class, and the school, list the pupils added by id (named when they are the teacher's pupils).
        /// Null for any other request.
        /// </summary>
        private (int, string)? Cards(Received item)
        {
            string call = item.Method + " " + item.Path;
            JsonNode request = null;
            JsonNode Request() => request ??= JsonNode.Parse(item.Body);
            long id = long.TryParse(item.Path.Substring(item.Path.LastIndexOf('/') + 1), out long last) ? last : -1;

            if (call == "POST /game/lesson" || call == "PUT /game/lesson/" + id && lessons.ContainsKey(id))
            {
                var lessonContent = Request()["content"].DeepClone();
                id = item.Method == "POST" ? Interlocked.Increment(ref lastId) : id;
                lessonContent["id"] = id;
                lessons[id] = new JsonObject
                {
                    ["id"] = id, ["author"] = "", ["school"] = "", ["updated"] = DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture),
                    ["personal"] = (bool?)Request()["personal"] ?? false, ["origin"] = "", ["forks"] = 0, ["views"] = 0, ["content"] = lessonContent,
                    ["reviewed"] = item.Method == "PUT" ? lessons[id]["reviewed"]?.DeepClone() : null
                };
                return (200, Ok(lessons[id].DeepClone()));
            }

            if (call == "GET /game/lessons/" + id && lessons.TryGetValue(id, out var lesson))
            {
                return (200, Ok(lesson.DeepClone()));
            }

            if (call == "PUT /game/lessons/search")
            {
                string label = (string)Request()["label"] ?? "";
                string author = (string)Request()["author"] ?? "";
                int limit = (int?)Request()["limit"] ?? 0;
                var found = lessons.Values.OrderBy(stored => (long)stored["id"]).Where(stored =>
                        !(bool)stored["personal"]
                        && ((string)stored["content"]["label"] ?? "").Contains(label, StringComparison.OrdinalIgnoreCase)
                        && (author.Length == 0 || (string)stored["author"] == author)
                        && new[] { "themes", "tags", "options" }.All(filter =>
                            Strings(Request()[filter]).All(wanted => Strings(stored["content"][filter]).Contains(wanted, StringComparer.OrdinalIgnoreCase))))
                    .Skip((int)((long?)Request()["offset"] ?? 0)).Take(limit > 0 ? limit : int.MaxValue);
                return (200, new JsonArray(found.Select(stored => stored.DeepClone()).ToArray()).ToJsonString());
            }

            if (call == "GET /game/classes")
            {
                return (200, Ok(new JsonArray(classes.Values.OrderBy(stored => (long)stored["id"]).Select(stored => stored.DeepClone()).ToArray())));
            }

            if (call == "POST /game/classes")
            {
                id = Interlocked.Increment(ref lastId);
                classes[id] = new JsonObject { ["id"] = id, ["name"] = (string)Request()["name"], ["properties"] = new JsonObject(), ["school"] = "", ["teacher"] = "" };
                pupils[id] = new HashSet<long>();
                return (200, Ok(classes[id].DeepClone()));
            }

            if (call == "PUT /game/classes" && classes.TryGetValue((long)Request()["id"], out var renamed))
            {
                renamed["name"] = (string)Request()["name"];
                return (200, Envelope("ok", ""));
            }

            if (call == "PUT /game/classes/students" && pupils.TryGetValue((long)Request()["classId"], out var added))
            {
                lock (added)
                {
                    added.UnionWith(Strings(Request()["students"]).Select(long.Parse));
                }
                return (200, Envelope("ok", ""));
            }

            if (call == "GET /game/classes/students/" + id && pupils.TryGetValue(id, out var listed))
            {
                lock (listed)
                {
                    return (200, Pupils(listed.ToArray()));
                }
            }

            // The school's pupils: those added to its classes.
            if (call == "GET /game/school/students")
            {
                return (200, Pupils(pupils.Values.SelectMany(members => { lock (members) { return members.ToArray(); } }).Distinct()));
            }

            if (call == "GET /game/classes/del/" + id && classes.TryRemove(id, out _))
            {
                pupils.TryRemove(id, out _);
                return (200, Envelope("ok", ""));
            }

            var parts = item.Path.Split('/');
            if (item.Path.StartsWith("/game/classes/students/del/") && parts.Length == 7 && pupils.TryGetValue(id, out var left))
            {
                lock (left)
                {
                    left.Remove(long.Parse(parts[5]));
                }
                return (200, Envelope("ok", ""));
            }

            return null;
        }

        private string Pupils(IEnumerable<long> ids) =>
            new JsonArray(ids.OrderBy(pupil => pupil).Select(pupil => students.TryGetValue(pupil, out var stored) ? stored.DeepClone() : new JsonObject
            {
                ["id"] = pupil, ["name"] = "", ["username"] = "", ["info"] = new JsonObject { ["schools"] = new JsonArray(), ["teachers"] = new JsonArray() }
            }).ToArray()).ToJsonString();

        private static IEnumerable<string> Strings(JsonNode array) => array?.AsArray().Select(node => node?.ToString()) ?? Enumerable.Empty<string>();

        /// <summary>
        /// The S3 answers the update check and the picture library read: a bucket's object listing, and an object's tags.
        /// </summary>
        private (int, string) Bucket(string name, IDictionary<string, (DateTime, IDictionary<string, string>)> objects, string key, string query)
        {
            XNamespace s3 = "http://s3.amazonaws.com/doc/2006-03-01/";
            if (key.Length == 0)
            {
                // Every object is listed in one answer and the query (prefix, max-keys,
                // continuation) is ignored, while S3 filters by prefix and gives at most 1000 keys
                // an answer.
                var listing = new XElement(s3 + "ListBucketResult", new XElement(s3 + "Name", name),
                    objects.Select(build => new XElement(s3 + "Contents",
                        new XElement(s3 + "Key", build.Key),
                        new XElement(s3 + "LastModified", build.Value.Item1.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture)),
                        new XElement(s3 + "ETag", "\"" + build.Key.GetHashCode().ToString("x8") + "\""),
                        new XElement(s3 + "Size", 0),
                        new XElement(s3 + "StorageClass", "STANDARD"))));
                return (200, listing.ToString());
            }

            // Only ?tagging is answered for a key; a plain GET of a build, or of a picture with
            // any query, falls to the 404 below, while S3 returns the object itself.
            if (query == "?tagging" && objects.TryGetValue(key, out var found))
            {
                var tagging = new XElement(s3 + "Tagging", new XElement(s3 + "TagSet",
                    found.Item2.Select(tag => new XElement(s3 + "Tag", new XElement(s3 + "Key", tag.Key), new XElement(s3 + "Value", tag.Value)))));
                return (200, tagging.ToString());
            }

            // S3's NoSuchKey body also carries an XML declaration, a Message, the Key and a
            // RequestId; here only the code is sent.
            return (404, "<Error><Code>NoSuchKey</Code></Error>");
        }

        private void Keep(Received item)
        {
            if (string.IsNullOrEmpty(dataFolder))
            {
                return;
            }

            Directory.CreateDirectory(dataFolder);
            int number = Interlocked.Increment(ref fileNumber);
            string name = $"{number:D5}-{item.Method}{item.Path.Replace('/', '_')}.txt";
            File.WriteAllText(Path.Combine(dataFolder, name), item.Method + " " + item.Path + item.Query + "\n\n" + item.Body);
        }

        private static long Now() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

        private static string Version(string id, int version) =>
            "{\"_id\":\"" + id + "\",\"version\":" + version.ToString(CultureInfo.InvariantCulture) + "}";

        private static string Ok(JsonNode data) =>
            new JsonObject { ["value"] = "ok", ["details"] = "", ["delay"] = 0, ["data"] = data }.ToJsonString();

        private static string Envelope(string value, string details) =>
            new JsonObject { ["value"] = value, ["details"] = details, ["delay"] = 0 }.ToJsonString();
    }
}
