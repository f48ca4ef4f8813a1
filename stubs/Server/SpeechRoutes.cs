// Stand-in for the game's web server, its speech part: POST /game/speech (and /game/speech/student with a text)
// voices the text sent into an MP3 file, kept in memory and served at /speech/{key}.mp3, and answers its key and
// URL as the program's JobsPair; POST /game/speech/student with a pupil's speech ids answers the links of those
// voiced for that pupil. The voice is Debian's espeak-ng, encoded by lame or ffmpeg, where they are installed;
// otherwise the file is MP3 silence as long as the text would take to say.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;

namespace GameServer
{
    public sealed partial class GameServerStandIn
    {
        private const string SPEECH_FILES = "/speech/";
        private const string MP3 = ".mp3";

        // The seconds a character of text takes to say, for the silence voiced without espeak-ng.
        private const double SECONDS_A_CHARACTER = 0.07;

        private readonly ConcurrentDictionary<string, byte[]> speeches = new ConcurrentDictionary<string, byte[]>();
        private readonly ConcurrentDictionary<string, long> speechStudents = new ConcurrentDictionary<string, long>();

        /// <summary>
        /// Answers the speech routes and the speech files; false for any other request.
        /// </summary>
        private bool Speech(HttpListenerContext context, Received item)
        {
            if (item.Method == "GET" && item.Path.StartsWith(SPEECH_FILES))
            {
                string key = Path.GetFileNameWithoutExtension(item.Path);
                if (!speeches.TryGetValue(key, out var audio))
                {
                    Write(context, 404, "application/json", Encoding.UTF8.GetBytes(Envelope("error", "not found: " + item.Path)));
                    return true;
                }

                Write(context, 200, "audio/mpeg", audio);
                return true;
            }

            if (item.Method != "POST" || item.Path != "/game/speech" && item.Path != "/game/speech/student")
            {
                return false;
            }

            JsonNode request;
            try
            {
                request = JsonNode.Parse(item.Body);
            }
            catch (System.Text.Json.JsonException e)
            {
                Write(context, 400, "application/json", Encoding.UTF8.GetBytes(Envelope("error", e.Message)));
                return true;
            }

            string answer;
            if (request?["text"] != null)
            {
                string key = Guid.NewGuid().ToString("N");
                speeches[key] = Voice((string)request["text"] ?? "", (string)request["language"] ?? "", (bool?)request["female"] ?? false);
                if (item.Path.EndsWith("/student"))
                {
                    speechStudents[key] = (long?)request["student"] ?? 0;
                }
                answer = new JsonObject { ["key"] = key, ["value"] = SpeechUrl(key), ["jobs"] = 0, ["original"] = "" }.ToJsonString();
            }
            else
            {
                // The pupil's speeches asked for by id ("key" or "key.mp3"), those voiced for that pupil.
                long student = (long?)request?["student"] ?? 0;
                var pairs = Strings(request?["speeches"])
                    .Where(id => speechStudents.TryGetValue(Path.GetFileNameWithoutExtension(id), out long owner) && owner == student)
                    .Select(id => (JsonNode)new JsonObject { ["key"] = id, ["value"] = SpeechUrl(Path.GetFileNameWithoutExtension(id)), ["original"] = "" });
                answer = Ok(new JsonArray(pairs.ToArray()));
            }

            Write(context, 200, "application/json", Encoding.UTF8.GetBytes(answer));
            return true;
        }

        private string SpeechUrl(string key) => BaseUrl + SPEECH_FILES + key + MP3;

        private static void Write(HttpListenerContext context, int status, string type, byte[] bytes)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = type;
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.OutputStream.Close();
        }

        /// <summary>
        /// The text said by espeak-ng in the language's voice (a woman's when asked) and encoded as MP3, or MP3 silence of its length.
        /// </summary>
        private static byte[] Voice(string text, string language, bool female)
        {
            string folder = Path.Combine(Path.GetTempPath(), "speech-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                string wav = Path.Combine(folder, "speech.wav");
                string mp3 = Path.Combine(folder, "speech" + MP3);
                if (Run("espeak-ng", "-v", EspeakVoice(language) + (female ? "+f3" : ""), "-w", wav, text)
                    && (Run("lame", "--quiet", wav, mp3) || Run("ffmpeg", "-loglevel", "error", "-y", "-i", wav, mp3))
                    && File.Exists(mp3) && new FileInfo(mp3).Length > 0)
                {
                    return File.ReadAllBytes(mp3);
                }
            }
            finally
            {
                Directory.Delete(folder, true);
            }

            return Silence(0.5 + text.Length * SECONDS_A_CHARACTER);
        }

        private static string EspeakVoice(string language)
        {
            switch (language)
            {
                case "english": return "en";
                case "french": return "fr";
                case "japanese":
                case "hirogana": return "ja";
                case "german": return "de";
                case "korean": return "ko";
                case "porto": return "pt";
                case "armenian": return "hy";
                case "kazakh": return "kk";
                case "hongkong": return "yue";
                default: return "ru";
            }
        }

        /// <summary>
        /// Runs a program of this machine; false when it is not installed or fails.
        /// </summary>
        private static bool Run(string program, params string[] arguments)
        {
            var start = new ProcessStartInfo(program) { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
            foreach (var argument in arguments)
            {
                start.ArgumentList.Add(argument);
            }

            try
            {
                using (var process = Process.Start(start))
                {
                    var output = process.StandardOutput.ReadToEndAsync();
                    var error = process.StandardError.ReadToEndAsync();
                    if (!process.WaitForExit(30000))
                    {
                        process.Kill();
                        return false;
                    }
                    output.Wait();
                    error.Wait();
                    return process.ExitCode == 0;
                }
            }
            catch (System.ComponentModel.Win32Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// MPEG-1 Layer III frames (mono, 44.1 kHz, 32 kbit/s) that hold no sound: side information and main
        /// data all zero, so each decodes to 1152 samples of silence.
        /// </summary>
        private static byte[] Silence(double seconds)
        {
            const int samplesAFrame = 1152;
            const int rate = 44100;
            const int frameLength = 144 * 32000 / rate;
            int frames = Math.Max(1, (int)Math.Ceiling(seconds * rate / samplesAFrame));
            var mp3 = new byte[frames * frameLength];
            for (int frame = 0; frame < frames; frame++)
            {
                int at = frame * frameLength;
                // Sync, MPEG-1, Layer III, no CRC; 32 kbit/s, 44.1 kHz, no padding; mono.
                mp3[at] = 0xFF;
                mp3[at + 1] = 0xFB;
                mp3[at + 2] = 0x10;
                mp3[at + 3] = 0xC0;
            }
            return mp3;
        }
    }
}
