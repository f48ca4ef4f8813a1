using System;
using GameServer;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Player
{
    /// <summary>
    /// Runs the program's start: the game server stand-in on 127.0.0.1 (in this process, unless
    /// --external-server says one is already running), the Preloader scene's start, and the
    /// engine's frames until the licence window opens (the expected end without a licence), the
    /// next scene loads, the program quits, or the frames run out. The log goes to the console.
    /// Usage: Player [--port N] [--frames N] [--external-server]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 18080;
            int frames = 3000;
            bool externalServer = false;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--port":
                        port = int.Parse(args[++i]);
                        break;
                    case "--frames":
                        frames = int.Parse(args[++i]);
                        break;
                    case "--external-server":
                        externalServer = true;
                        break;
                    default:
                        Console.Error.WriteLine("usage: Player [--port N] [--frames N] [--external-server]");
                        return 2;
                }
            }

            GameServerStandIn server = null;
            if (!externalServer)
            {
                server = new GameServerStandIn();
                server.Start(port);
            }

            // The time server: the stand-in's SNTP, on the same port number over UDP; and its images bucket.
            NtpTimeService.NtpServerInteraction.Host = "127.0.0.1";
            NtpTimeService.NtpServerInteraction.Port = server?.SntpPort ?? port;
            S3ImagesBucketReader.BucketUrl = $"http://127.0.0.1:{port}" + GameServerStandIn.IMAGES_BUCKET;
            Console.WriteLine($"[player] server http://127.0.0.1:{port}/, data {Application.persistentDataPath}");
            var scene = PreloaderScene.Build(port);

            bool ended = EngineLoop.RunUntil(() => scene.LicenseWindow.activeSelf || Application.QuitRequested
                                                   || SceneManager.GetActiveScene().name != "Preloader", frames);

            string end = scene.LicenseWindow.activeSelf ? "the licence window (product key) is open"
                : Application.QuitRequested ? "the program quit"
                : ended ? "scene " + SceneManager.GetActiveScene().name + " loaded"
                : frames + " frames passed";
            Console.WriteLine($"[player] after {Time.frameCount} frames: {end}");

            // What Statistics does as the program quits: the time checks end.
            TimeChecker.Stop();
            server?.Stop();
            return scene.LicenseWindow.activeSelf ? 0 : 1;
        }
    }
}
