// Stand-in for the game's web server, the rest of its school and CL part: the custom files sent to the upload
// links (listed, copied, deleted) and the own voices (those files, or speeches voiced), the schools and teachers
// named by what it keeps (the school's data, the teachers, the pupils' schools and teachers), the DLC studies an
// author sends to the editor (their status, the editor's list and update, the moderator's list, a DLC's
// studies and their media's links), and a study opened with its media's links. Kept as one user's, as nobody
// can log in.
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;

namespace GameServer
{
    public sealed partial class GameServerStandIn
    {
        public const string ENTITY_NOT_FOUND = "entityNotFound";

        public const string NO_STATUS = "net.allarex.util.exceptions.NoStatusException";

        /// <summary>
        /// The answer of one of these routes, from what was sent before; null for any other request.
        /// </summary>
        private (int, string)? More(Received item)
        {
            string call = item.Method + " " + item.Path;
            JsonNode request = null;
            JsonNode Request() => request ??= JsonNode.Parse(item.Body);
            string last = Uri.UnescapeDataString(item.Path.Substring(item.Path.LastIndexOf('/') + 1));
            long id = long.TryParse(last, out long number) ? number : -1;

            return Files(call, Request) ?? Names(call, item.Path, Request) ?? Editing(call, id, last, Request);
        }

        /// <summary>
        /// The files sent to the upload links, by their names: listed with their links, copied from a pupil (each
        /// must be kept), deleted; and the own voices, all or a lesson's, and one deleted.
        /// </summary>
        private (int, string)? Files(string call, Func<JsonNode> Request)
        {
            string Name(string key) => Uri.UnescapeDataString(key.Substring(key.LastIndexOf('/') + 1));
            int Removed(Func<string, bool> named) => uploads.Keys.Where(key => named(Name(key))).ToArray().Count(key => uploads.TryRemove(key, out _));

            if (call == "GET /game/lessons/files/my")
            {
                var mine = new JsonObject();
                foreach (var key in uploads.Keys.OrderBy(key => key, StringComparer.Ordinal))
                {
                    mine[Name(key)] = BaseUrl + key;
                }
                return (200, mine.ToJsonString());
            }

            if (call == "PUT /game/lessons/files/copy")
            {
                bool kept = Strings(Request()["images"]).All(image => uploads.Keys.Any(key => Name(key) == image));
                return (200, kept ? Envelope("ok", "") : Envelope("error", ENTITY_NOT_FOUND));
            }

            if (call == "POST /game/lessons/file/del")
            {
                return (200, Removed(name => name == (string)Request()["value"]) > 0 ? Ok(new JsonArray()) : Envelope("error", ENTITY_NOT_FOUND));
            }

            // Own voices asked for by id: those sent to the upload links, else those voiced from a text.
            if (call == "PUT /game/res/custom/audio/my")
            {
                var voices = Strings(Request()["ids"]).Select(voice => (voice, link: uploads.Keys.Where(key => Name(key) == voice).Select(key => BaseUrl + key)
                    .Append(speeches.ContainsKey(Path.GetFileNameWithoutExtension(voice)) ? SpeechUrl(Path.GetFileNameWithoutExtension(voice)) : null).First()));
                return (200, new JsonArray(voices.Where(found => found.link != null)
                    .Select(found => (JsonNode)new JsonObject { ["key"] = found.voice, ["value"] = found.link, ["original"] = "" }).ToArray()).ToJsonString());
            }

            // All own voices (the sounds sent to the upload links, the speeches voiced), and one deleted.
            if (call.StartsWith("GET /game/res/custom/audio/") && call.Split('/').Length == 6)
            {
                var items = uploads.Keys.Where(key => new[] { MP3, ".wav", ".ogg" }.Contains(Path.GetExtension(Name(key)).ToLowerInvariant()))
                    .Select(key => (voice: Name(key), link: BaseUrl + key)).Concat(speeches.Keys.Select(key => (voice: key + MP3, link: SpeechUrl(key))))
                    .Select(found => (JsonNode)new JsonObject { ["key"] = found.voice, ["url"] = found.link, ["mp3"] = found.voice.EndsWith(MP3) });
                return (200, new JsonObject { ["items"] = new JsonArray(items.ToArray()) }.ToJsonString());
            }

            if (call == "POST /game/res/audio/del")
            {
                var voices = Strings(Request()["ids"]).ToArray();
                int removed = Removed(voices.Contains) + voices.Count(voice => speeches.TryRemove(Path.GetFileNameWithoutExtension(voice), out _));
                return (200, removed > 0 ? Ok(new JsonArray()) : Envelope("error", ENTITY_NOT_FOUND));
            }

            return null;
        }

        /// <summary>
        /// The schools (the school's own, with its city, and the pupils') and teachers (the school's and the
        /// pupils') whose names hold the text asked for.
        /// </summary>
        private (int, string)? Names(string call, string path, Func<JsonNode> Request)
        {
            if (call.StartsWith("GET /game/school/name/"))
            {
                var asked = path.Substring("/game/school/name/".Length).Split('/').Select(Uri.UnescapeDataString).ToArray();
                string city = asked.Length > 1 ? asked[1] : "";
                var known = students.Values.SelectMany(pupil => Strings(pupil["info"]["schools"])).Select(name => (name, city: ""))
                    .Prepend((name: (string)school?["name"] ?? "", city: (string)school?["city"] ?? ""));
                return (200, Found(known.Where(found => found.city.Contains(city, StringComparison.OrdinalIgnoreCase)).Select(found => found.name), asked[0]));
            }

            if (call == "PUT /game/teacher/name")
            {
                var known = teachers.Values.Concat(students.Values.SelectMany(pupil => Strings(pupil["info"]["teachers"])));
                return (200, Found(known, (string)Request()["value"] ?? ""));
            }

            return null;
        }

        private static string Found(System.Collections.Generic.IEnumerable<string> names, string text) =>
            new JsonArray(names.Where(name => !string.IsNullOrEmpty(name) && name.Contains(text, StringComparison.OrdinalIgnoreCase))
                .Distinct().OrderBy(name => name, StringComparer.Ordinal).Select(name => (JsonNode)name).ToArray()).ToJsonString();

        /// <summary>
        /// A DLC study sent to the editor (new, or again) is written; the editor's list holds the written ones, and
        /// the editor's update makes it ready to publish once finished; a study published is published. The
        /// moderator lists the DLC studies by status, and a DLC's published studies are listed.
        /// </summary>
        private (int, string)? Editing(string call, long id, string last, Func<JsonNode> Request)
        {
            if (call == "POST /game/study/end/create" && ((long)Request()["id"] == -1 || studies.ContainsKey((long)Request()["id"])))
            {
                id = (long)Request()["id"] == -1 ? Interlocked.Increment(ref lastId) : (long)Request()["id"];
                var studyContent = Request()["content"].DeepClone();
                studyContent["id"] = id;
                studies[id] = new JsonObject
                {
                    ["id"] = id, ["author"] = "", ["school"] = "", ["updated"] = DateTime.UtcNow.ToString("o", System.Globalization.CultureInfo.InvariantCulture),
                    ["personal"] = true, ["origin"] = "", ["forks"] = 0, ["views"] = 0,
                    ["draft"] = studyContent.DeepClone(), ["content"] = studyContent, ["dlc"] = (string)Request()["dlc"] ?? "", ["status"] = "written"
                };
                return (200, Ok(studies[id].DeepClone()));
            }

            if (call == "GET /game/study/status/" + id && studies.TryGetValue(id, out var asked))
            {
                string status = (bool)asked["personal"] ? (string)asked["status"] : "published";
                return (200, status == null ? Envelope("error", NO_STATUS) : new JsonObject { ["value"] = "ok", ["details"] = "", ["delay"] = 0, ["data"] = status }.ToJsonString());
            }

            if (call == "GET /game/studies/written")
            {
                return (200, Ok(StudiesWhere(study => (string)study["status"] == "written")));
            }

            var research = call == "POST /game/update/study/editor/" + id ? Request()["research"] : null;
            if (research != null && studies.TryGetValue(id, out var edited))
            {
                var studyContent = research["content"].DeepClone();
                studyContent["id"] = id;
                edited["draft"] = studyContent.DeepClone();
                edited["content"] = studyContent;
                edited["updated"] = DateTime.UtcNow.ToString("o", System.Globalization.CultureInfo.InvariantCulture);
                edited["status"] = (bool?)Request()["isEditingFinished"] == true ? "forPublish" : "written";
                return (200, Envelope("ok", ""));
            }

            if (call == "PUT /game/studies/paid/new")
            {
                int limit = (int?)Request()["limit"] ?? 0;
                var found = StudiesWhere(study => (string)study["dlc"] != "" && (bool)study["personal"] == ((bool?)Request()["personal"] ?? false)
                    && InStatus(study, (string)Request()["status"]));
                return (200, new JsonArray(found.Skip((int)((long?)Request()["offset"] ?? 0)).Take(limit > 0 ? limit : int.MaxValue).Select(study => study.DeepClone()).ToArray()).ToJsonString());
            }

            // A study to open, its draft and content with the links of their pictures, videos and sounds sent to the upload links.
            var segments = call.Split('/');
            if (call.StartsWith("GET /game/studies/content/") && segments.Length == 6 && long.TryParse(segments[4], out long opened)
                && studies.TryGetValue(opened, out var withMedia))
            {
                var answer = withMedia.DeepClone();
                foreach (var version in new[] { "draft", "content" }.Where(version => answer[version] != null))
                {
                    JsonArray Linked(params string[] types) => new JsonArray(Media(answer[version], types)
                        .Select(found => (JsonNode)new JsonObject { ["key"] = found.file, ["value"] = found.link }).ToArray());
                    answer[version]["media"] = new JsonObject { ["speeches"] = new JsonArray(), ["images"] = Linked("image", "video"), ["sounds"] = Linked("audio") };
                }
                return (200, Ok(answer));
            }

            // The media of the DLCs' published studies, by DLC: each file as "study/file" with its link.
            if (call.StartsWith("GET /game/studies/paid/content/") && segments.Length == 6)
            {
                var byDlc = new JsonObject();
                foreach (var study in StudiesWhere(study => (string)study["dlc"] != "" && !(bool)study["personal"]))
                {
                    var pairs = (byDlc[(string)study["dlc"]] ??= new JsonArray()).AsArray();
                    foreach (var found in Media(study["content"], "image", "video", "audio"))
                    {
                        pairs.Add(new JsonObject { ["key"] = study["id"] + "/" + found.file, ["value"] = found.link });
                    }
                }
                return (200, byDlc.ToJsonString());
            }

            if (call == "GET /game/studies/paid/" + last && last.Length > 0)
            {
                return (200, StudiesWhere(study => (string)study["dlc"] == last && !(bool)study["personal"]).ToJsonString());
            }

            return null;
        }

        /// <summary>
        /// The files of a study's blocks of these types that were sent to the upload links, with their links.
        /// </summary>
        private System.Collections.Generic.IEnumerable<(string file, string link)> Media(JsonNode study, params string[] types) =>
            (study["blocksData"]?.AsArray() ?? new JsonArray()).Where(block => types.Contains((string)block["type"])).Select(block => (string)block["data"]?[0])
                .Where(file => file != null).Distinct().Select(file => (file, key: uploads.Keys.FirstOrDefault(key => key.EndsWith("/" + Uri.EscapeDataString(file)))))
                .Where(found => found.key != null).Select(found => (found.file, BaseUrl + found.key));

        private JsonArray StudiesWhere(Func<JsonObject, bool> wanted) =>
            new JsonArray(studies.Values.OrderBy(stored => (long)stored["id"]).Where(wanted).Select(stored => stored.DeepClone()).ToArray());

        /// <summary>
        /// A lesson's or study's review status: initial (never reviewed), reviewed, updated (saved again after its
        /// review), or any.
        /// </summary>
        private static bool InStatus(JsonNode stored, string status) => status switch
        {
            "initial" => stored["reviewed"] == null,
            "reviewed" => stored["reviewed"] != null,
            "updated" => stored["reviewed"] != null && string.CompareOrdinal((string)stored["updated"], (string)stored["reviewed"]) > 0,
            _ => true
        };
    }
}
