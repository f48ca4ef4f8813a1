// Stand-in for the game's web server, its school part: lesson copies, deletions, moderation, courses,
// class schedules and pupils' results, the teacher's pupils, the school's teachers and data, CL studies
// and reports, and the upload links of custom files (the files then sent to them are kept and served).
// All of it is kept as one user's, as nobody can log in.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;

namespace GameServer
{
    public sealed partial class GameServerStandIn
    {
        public const string UPLOADS = "/uploads/";

        public const string DUPLICATE_NAME = "org.springframework.dao.DuplicateKeyException";

        private const string NO_TIME = "0001-01-01T00:00:00Z";

        private readonly ConcurrentDictionary<long, JsonObject> courses = new ConcurrentDictionary<long, JsonObject>();
        private readonly ConcurrentDictionary<long, JsonObject> schedules = new ConcurrentDictionary<long, JsonObject>();
        private readonly ConcurrentQueue<JsonObject> results = new ConcurrentQueue<JsonObject>();
        private readonly ConcurrentDictionary<long, JsonObject> students = new ConcurrentDictionary<long, JsonObject>();
        private readonly ConcurrentDictionary<string, string> teachers = new ConcurrentDictionary<string, string>();
        private readonly ConcurrentDictionary<long, JsonObject> studies = new ConcurrentDictionary<long, JsonObject>();
        private readonly ConcurrentQueue<JsonObject> studyReports = new ConcurrentQueue<JsonObject>();
        private readonly ConcurrentDictionary<string, byte[]> uploads = new ConcurrentDictionary<string, byte[]>();
        private JsonObject school;

        /// <summary>
        /// The answer of a school route, from what was sent before; null for any other request.
        /// </summary>
        private (int, string)? School(Received item)
        {
            string call = item.Method + " " + item.Path;
            JsonNode request = null;
            JsonNode Request() => request ??= JsonNode.Parse(item.Body);
            string last = item.Path.Substring(item.Path.LastIndexOf('/') + 1);
            long id = long.TryParse(last, out long number) ? number : -1;

            return Lessons(call, id, Request) ?? Schedules(call, item.Path, id, Request) ?? Students(call, id, Request)
                ?? Staff(call, Uri.UnescapeDataString(last), Request) ?? Studies(call, id, Request);
        }

        /// <summary>
        /// A lesson copied (its origin the lesson copied, counted in that lesson's forks), viewed, played, deleted,
        /// listed as the author's or the school's, published or rejected; the moderator's list by status
        /// (initial: never reviewed; reviewed; updated: saved again after its review; all).
        /// </summary>
        private (int, string)? Lessons(string call, long id, Func<JsonNode> Request)
        {
            if (call == "POST /game/lesson/fork/" + id && lessons.TryGetValue(id, out var forked))
            {
                forked["forks"] = (int)forked["forks"] + 1;
                long copy = Interlocked.Increment(ref lastId);
                var lessonContent = Request()["content"].DeepClone();
                lessonContent["id"] = copy;
                lessons[copy] = new JsonObject
                {
                    ["id"] = copy, ["author"] = "", ["school"] = "", ["updated"] = DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture),
                    ["personal"] = (bool?)Request()["personal"] ?? false, ["origin"] = id.ToString(CultureInfo.InvariantCulture), ["forks"] = 0, ["views"] = 0,
                    ["content"] = lessonContent
                };
                return (200, Ok(lessons[copy].DeepClone()));
            }

            if (call == "GET /game/lessons/fork/" + id && lessons.TryGetValue(id, out var viewed))
            {
                viewed["views"] = (int)viewed["views"] + 1;
                return (200, Ok(viewed.DeepClone()));
            }

            // A lesson to play, with the links of its own pictures sent to the upload links.
            var segments = call.Split('/');
            if (call.StartsWith("GET /game/lessons/content/") && segments.Length == 6 && long.TryParse(segments[4], out long played)
                && lessons.TryGetValue(played, out var withMedia))
            {
                var answer = withMedia.DeepClone();
                var pictures = withMedia["content"]["objectsInLesson"]?.AsArray().SelectMany(element => Strings(element["customImages"])).Distinct()
                    .Select(picture => (picture, uploads.Keys.FirstOrDefault(key => key.EndsWith("/" + Uri.EscapeDataString(picture))))).Where(found => found.Item2 != null);
                answer["content"]["media"] = new JsonObject
                {
                    ["speeches"] = new JsonArray(), ["sounds"] = new JsonArray(),
                    ["images"] = new JsonArray((pictures ?? Enumerable.Empty<(string, string)>()).Select(found => (JsonNode)new JsonObject { ["key"] = found.Item1, ["value"] = BaseUrl + found.Item2 }).ToArray())
                };
                return (200, Ok(answer));
            }

            if (call == "GET /game/lessons/del/" + id && lessons.TryRemove(id, out _))
            {
                return (200, Envelope("ok", ""));
            }

            if (call == "GET /game/lessons/author/my" || call == "GET /game/lessons/school/my")
            {
                return (200, new JsonArray(lessons.Values.OrderBy(stored => (long)stored["id"]).Select(stored => stored.DeepClone()).ToArray()).ToJsonString());
            }

            if (call == "PUT /game/lessons/publish" && lessons.TryGetValue((long)Request()["id"], out var published))
            {
                published["personal"] = (bool)Request()["personal"];
                published["content"]["review"] = Request()["review"].DeepClone();
                published["content"]["products"] = Request()["products"]?.DeepClone() ?? published["content"]["products"]?.DeepClone();
                published["reviewed"] = DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture);
                return (200, Envelope("ok", ""));
            }

            if (call == "PUT /game/lessons/new")
            {
                string status = (string)Request()["status"];
                int limit = (int?)Request()["limit"] ?? 0;
                var found = lessons.Values.OrderBy(stored => (long)stored["id"]).Where(stored =>
                    (bool)stored["personal"] == ((bool?)Request()["personal"] ?? false) && InStatus(stored, status)).Skip((int)((long?)Request()["offset"] ?? 0)).Take(limit > 0 ? limit : int.MaxValue);
                return (200, new JsonArray(found.Select(stored => stored.DeepClone()).ToArray()).ToJsonString());
            }

            if (call == "POST /game/course")
            {
                long course = Interlocked.Increment(ref lastId);
                courses[course] = Request().DeepClone().AsObject();
                courses[course]["id"] = course;
                return (200, Ok(new JsonObject { ["value"] = course }));
            }

            return null;
        }

        /// <summary>
        /// A class's lessons (added, timed, reordered, removed), the pupils' due lessons with the results
        /// they sent, and those results read back by pupil and class or by lesson.
        /// </summary>
        private (int, string)? Schedules(string call, string path, long id, Func<JsonNode> Request)
        {
            if (call == "GET /game/classes/lessons/" + id && classes.ContainsKey(id))
            {
                return (200, Ok(ClassLessons(id)));
            }

            if (call == "POST /game/classes/lessons" && classes.ContainsKey((long)Request()["id"]))
            {
                long classId = (long)Request()["id"];
                long scheduled = Interlocked.Increment(ref lastId);
                schedules[scheduled] = new JsonObject
                {
                    ["id"] = scheduled, ["classId"] = classId, ["lesson"] = (long)Request()["lesson"], ["time"] = NO_TIME,
                    ["position"] = schedules.Values.Where(stored => (long)stored["classId"] == classId).Select(stored => (int)stored["position"] + 1).DefaultIfEmpty(0).Max(),
                    ["updated"] = DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture), ["forks"] = 0
                };
                return (200, Ok(ClassLessons(classId)));
            }

            if (call == "PUT /game/classes/lessons/schedule" && schedules.TryGetValue((long)Request()["id"], out var timed))
            {
                timed["time"] = (string)Request()["time"] ?? NO_TIME;
                timed["options"] = Request()["options"]?.DeepClone();
                return (200, Envelope("ok", ""));
            }

            if (call == "PUT /game/classes/lessons")
            {
                var order = Request()["lessons"].AsArray().Select(node => (long)node).ToList();
                foreach (var moved in order.Where(schedules.ContainsKey))
                {
                    schedules[moved]["position"] = order.IndexOf(moved);
                }
                return (200, Envelope("ok", ""));
            }

            if (call == "GET /game/classes/lessons/del/" + id && schedules.TryRemove(id, out _))
            {
                return (200, Envelope("ok", ""));
            }

            if (call == "GET /game/students/schedule")
            {
                var due = schedules.Values.OrderBy(stored => (long)stored["id"]).SelectMany(stored => Members((long)stored["classId"]).Select(student =>
                {
                    var done = Results(student, (long)stored["lesson"]).ToArray();
                    return (JsonNode)new JsonObject
                    {
                        ["student"] = student, ["classId"] = stored["classId"].DeepClone(), ["lesson"] = stored["lesson"].DeepClone(),
                        ["name"] = PupilName(student), ["label"] = LessonLabel((long)stored["lesson"]),
                        ["class_name"] = classes.TryGetValue((long)stored["classId"], out var inClass) ? inClass["name"].DeepClone() : "",
                        ["time"] = stored["time"].DeepClone(), ["settings"] = stored["options"]?.DeepClone(),
                        ["completed"] = done.Any(result => !(bool)result["partial"]), ["completions"] = new JsonArray(done.Select(Completion).ToArray())
                    };
                }));
                return (200, Ok(new JsonArray(due.ToArray())));
            }

            if (call == "PUT /game/lessons/students" || call == "PUT /game/lessons/students/save")
            {
                var sent = new JsonObject
                {
                    ["student"] = (long)Request()["student"], ["lesson"] = (long)Request()["lesson"], ["time"] = DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture),
                    ["partial"] = (bool)Request()["results"]["partial"], ["elementResults"] = Request()["results"]["elementResults"]?.DeepClone(),
                    ["content"] = Request()["content"]?.DeepClone()
                };
                results.Enqueue(sent);
                return (200, Envelope("ok", ""));
            }

            var parts = path.Split('/');
            if (path.StartsWith("/game/classes/students/lessons/") && parts.Length == 7 && classes.ContainsKey(id))
            {
                long student = long.Parse(parts[5]);
                var lessonsInClass = schedules.Values.Where(stored => (long)stored["classId"] == id).Select(stored => (long)stored["lesson"]).Distinct();
                return (200, Ok(new JsonArray(lessonsInClass.Select(lesson => ResultsOf(student, lesson, LessonLabel(lesson))).ToArray())));
            }

            if (call == "GET /game/lessons/reports/" + id)
            {
                var reporting = results.Where(sent => (long)sent["lesson"] == id).Select(sent => (long)sent["student"]).Distinct();
                return (200, Ok(new JsonArray(reporting.Select(student => ResultsOf(student, id, PupilName(student))).ToArray())));
            }

            return null;
        }

        /// <summary>
        /// The teacher's pupils: added (a name taken already is refused), renamed, listed, deleted (and so
        /// gone from their classes).
        /// </summary>
        private (int, string)? Students(string call, long id, Func<JsonNode> Request)
        {
            if (call == "POST /game/students")
            {
                string name = (string)Request()["name"];
                if (students.Values.Any(pupil => (string)pupil["name"] == name))
                {
                    return (200, Envelope("error", DUPLICATE_NAME));
                }

                long student = Interlocked.Increment(ref lastId);
                students[student] = new JsonObject
                {
                    ["id"] = student, ["name"] = name, ["username"] = "",
                    ["info"] = new JsonObject { ["schools"] = Listed((string)Request()["school"]), ["teachers"] = Listed((string)Request()["teacher"]) }
                };
                return (200, Ok(students[student].DeepClone()));
            }

            if (call == "PUT /game/students" && students.TryGetValue((long)Request()["id"], out var renamed))
            {
                renamed["name"] = (string)Request()["name"];
                renamed["info"] = new JsonObject { ["schools"] = Request()["schools"]?.DeepClone() ?? new JsonArray(), ["teachers"] = Request()["teachers"]?.DeepClone() ?? new JsonArray() };
                return (200, Envelope("ok", ""));
            }

            if (call == "GET /game/students/me")
            {
                return (200, Ok(JsonNode.Parse(Pupils(students.Keys))));
            }

            if (call == "GET /game/students/me/del/" + id && students.TryRemove(id, out _))
            {
                foreach (var members in pupils.Values)
                {
                    lock (members)
                    {
                        members.Remove(id);
                    }
                }
                return (200, Envelope("ok", ""));
            }

            return null;
        }

        /// <summary>
        /// The school's teachers (added, renamed, listed by their e-mail and name, removed) and its data.
        /// </summary>
        private (int, string)? Staff(string call, string last, Func<JsonNode> Request)
        {
            if (call == "GET /game/teacher")
            {
                return (200, new JsonArray(teachers.OrderBy(teacher => teacher.Key, StringComparer.Ordinal)
                    .Select(teacher => (JsonNode)new JsonObject { ["teacher"] = teacher.Key, ["name"] = teacher.Value }).ToArray()).ToJsonString());
            }

            if (call == "POST /game/teacher")
            {
                teachers[(string)Request()["username"]] = (string)Request()["name"];
                return (200, Envelope("ok", ""));
            }

            if (call == "PUT /game/teacher" && teachers.ContainsKey((string)Request()["teacher"]))
            {
                teachers[(string)Request()["teacher"]] = (string)Request()["name"];
                return (200, Envelope("ok", ""));
            }

            if (call == "GET /game/teacher/del/" + last && teachers.TryRemove(last, out _))
            {
                return (200, Envelope("ok", ""));
            }

            if (call == "GET /game/school/my")
            {
                return (200, Ok(school?.DeepClone() ?? new JsonObject()));
            }

            if (call == "PUT /game/school/my")
            {
                school = Request().DeepClone().AsObject();
                return (200, Envelope("ok", ""));
            }

            return null;
        }

        /// <summary>
        /// CL studies, free or of a DLC (saved under a new id, updated, published or rejected, listed, deleted), the pupils'
        /// study reports, and the upload links of custom pictures, sounds (a pupil's too) and measurements.
        /// </summary>
        private (int, string)? Studies(string call, long id, Func<JsonNode> Request)
        {
            if (call == "POST /game/study" || call == "POST /game/study/paid"
                || (call == "PUT /game/study/" + id || call == "PUT /game/study/paid/" + id) && studies.ContainsKey(id))
            {
                id = call.StartsWith("POST") ? Interlocked.Increment(ref lastId) : id;
                var studyContent = Request()["content"].DeepClone();
                studyContent["id"] = id;
                studies[id] = new JsonObject
                {
                    ["id"] = id, ["author"] = "", ["school"] = "", ["updated"] = DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture),
                    ["personal"] = (bool?)Request()["personal"] ?? true, ["origin"] = "", ["forks"] = 0, ["views"] = 0,
                    ["draft"] = studyContent.DeepClone(), ["content"] = studyContent, ["dlc"] = (string)Request()["dlc"] ?? ""
                };
                return (200, Ok(studies[id].DeepClone()));
            }

            if (call == "PUT /game/study/publish" && studies.TryGetValue((long)Request()["id"], out var published))
            {
                published["personal"] = (bool)Request()["personal"];
                published["content"] = (bool?)Request()["draftToContent"] == true ? published["draft"].DeepClone() : published["content"].DeepClone();
                published["content"]["review"] = Request()["review"]?.DeepClone();
                published["reviewed"] = DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture);
                return (200, Envelope("ok", ""));
            }

            if (call == "GET /game/studies/author/my" || call == "GET /game/studies/school/my")
            {
                return (200, new JsonArray(studies.Values.OrderBy(stored => (long)stored["id"]).Select(stored => stored.DeepClone()).ToArray()).ToJsonString());
            }

            if (call == "GET /game/studies/" + id && studies.TryGetValue(id, out var study))
            {
                return (200, Ok(study.DeepClone()));
            }

            if (call == "DELETE /game/studies/del/" + id && studies.TryRemove(id, out _))
            {
                return (200, Envelope("ok", ""));
            }

            if (call == "PUT /game/studies/students/report")
            {
                var report = Request().DeepClone().AsObject();
                report["name"] = PupilName((long)report["student"]);
                report["time"] = DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture);
                studyReports.Enqueue(report);
                return (200, Envelope("ok", ""));
            }

            // The reports of a study, or of a pupil (0: any), sent in the last days asked for.
            if (call == "PUT /game/studies/students/reports")
            {
                long research = (long?)Request()["research"] ?? 0, student = (long?)Request()["student"] ?? 0;
                var since = DateTime.UtcNow.AddDays(-((int?)Request()["daysDuration"] ?? 0));
                int limit = (int?)Request()["limit"] ?? 0;
                var found = studyReports.Where(report => (research == 0 || (long)report["research"] == research) && (student == 0 || (long)report["student"] == student)
                        && DateTime.Parse((string)report["time"], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind) >= since)
                    .Skip((int)((long?)Request()["offset"] ?? 0)).Take(limit > 0 ? limit : int.MaxValue);
                return (200, Ok(new JsonArray(found.Select(report => report.DeepClone()).ToArray())));
            }

            if (call == "PUT /game/lessons/files" || call == "PUT /game/lessons/sounds" || call == "PUT /game/sound/student" || call == "PUT /game/studies/measurement")
            {
                string original = (string)Request()["value"] ?? (string)Request()["filename"];
                string key = Interlocked.Increment(ref lastId).ToString(CultureInfo.InvariantCulture) + "/" + Uri.EscapeDataString(original);
                return (200, new JsonObject { ["url"] = BaseUrl + UPLOADS + key, ["original"] = original, ["uploadUrl"] = BaseUrl + UPLOADS + key, ["key"] = key }.ToJsonString());
            }

            return null;
        }

        /// <summary>
        /// A file sent to an upload link is kept, and served at it.
        /// </summary>
        private bool Upload(string method, string path, byte[] body, out byte[] answer)
        {
            answer = Array.Empty<byte>();
            if (!path.StartsWith(UPLOADS))
            {
                return false;
            }

            if (method == "PUT")
            {
                uploads[path] = body;
                return true;
            }

            return uploads.TryGetValue(path, out answer);
        }

        private JsonArray ClassLessons(long classId) =>
            new JsonArray(schedules.Values.Where(stored => (long)stored["classId"] == classId).OrderBy(stored => (int)stored["position"]).Select(stored =>
            {
                var listed = stored.DeepClone();
                listed["content"] = lessons.TryGetValue((long)stored["lesson"], out var lesson) ? lesson["content"].DeepClone() : null;
                return listed;
            }).ToArray());

        private long[] Members(long classId)
        {
            if (!pupils.TryGetValue(classId, out var members))
            {
                return Array.Empty<long>();
            }

            lock (members)
            {
                return members.OrderBy(member => member).ToArray();
            }
        }

        private IEnumerable<JsonObject> Results(long student, long lesson) =>
            results.Where(sent => (long)sent["student"] == student && (long)sent["lesson"] == lesson);

        private static JsonNode Completion(JsonObject sent) =>
            new JsonObject { ["time"] = sent["time"].DeepClone(), ["partial"] = sent["partial"].DeepClone(), ["elementResults"] = sent["elementResults"]?.DeepClone() };

        private JsonNode ResultsOf(long student, long lesson, string name)
        {
            var sent = Results(student, lesson).ToArray();
            return new JsonObject
            {
                ["student"] = student, ["lesson"] = lesson, ["name"] = name, ["time"] = sent.Length > 0 ? sent[^1]["time"].DeepClone() : NO_TIME,
                ["results"] = new JsonArray(sent.Select(Completion).ToArray())
            };
        }

        private string PupilName(long student) => students.TryGetValue(student, out var pupil) ? (string)pupil["name"] : "";

        private string LessonLabel(long lesson) => lessons.TryGetValue(lesson, out var stored) ? (string)stored["content"]["label"] ?? "" : "";

        private static JsonArray Listed(string value) => string.IsNullOrEmpty(value) ? new JsonArray() : new JsonArray(value);
    }
}
