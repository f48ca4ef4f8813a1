/*
 * Builds file URLs for videos and turns a frame of a video into a preview Sprite.
 * CreateVideoPreview hands the player to ExtractorVideoFrame. That class prepares the player in
 * API-only mode, pauses it once prepared, waits 100 ms, and copies the player's texture into a
 * Texture2D. It reports the sprite through the callback, and a player error reports a null sprite
 * with the error text.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Video;

public static class VideoPlayerUtility
{
    public const string UNSUPPORTED_VIDEO_FORMAT = "Unsupported video format";
    private const string ABSOLUTE_PATH_PREFIX = "file:///";
    private const double HALF = 0.5;

    public static string FormatPath(string path)
    {
        path = path.TrimStart('/', '\\');
        if (path.Contains("file:"))
            return path;

        return ABSOLUTE_PATH_PREFIX + path;
    }

    public static bool IsOnlyPathPrefix(string path)
    {
        // True only for the bare prefix, which is what FormatPath returns for an empty or
        // all-slash path.
        return path == ABSOLUTE_PATH_PREFIX;
    }

    public static bool IsSupportedVideoFormat(string path)
    {        
        return true;        
    }

    public static void CreateVideoPreview(UnityEngine.Video.VideoPlayer videoPlayer, string videoPath, Action<Sprite, string> createdSprite)
    {
        if (IsSupportedVideoFormat(videoPath) == false)
        {
            createdSprite(null, UNSUPPORTED_VIDEO_FORMAT);
            return;
        }
        
        ExtractorVideoFrame.PickAnyFrame(videoPath, videoPlayer, createdSprite);
    }

    private static class ExtractorVideoFrame
    {
        private const int DELAY_EXTRACT_FIRST_FRAME = 100; //100 ms

        public static void PickAnyFrame(string videoPath, UnityEngine.Video.VideoPlayer videoPlayer, Action<Sprite, string> createdSprite)
        {
            // The player is enabled before the activity check, but an inactive GameObject returns
            // here without calling createdSprite.
            videoPlayer.enabled = true;
            videoPlayer.Stop();
            if (videoPlayer.gameObject.activeSelf == false)
                return;

            videoPlayer.renderMode = VideoRenderMode.APIOnly;
            videoPlayer.url = videoPath;
            // The handlers are local functions capturing this call's callback; Unsubscribe removes
            // both after either event fires, so a reused player does not keep callbacks from
            // earlier calls.
            videoPlayer.prepareCompleted += OnPrepared;
            videoPlayer.errorReceived += OnError;
            videoPlayer.sendFrameReadyEvents = true;

            videoPlayer.Prepare();

            void OnPrepared(UnityEngine.Video.VideoPlayer player)
            {
                VideoPlayerPrepared(player, createdSprite);
                Unsubscribe();
            }

            void OnError(UnityEngine.Video.VideoPlayer player, string error)
            {
                Debug.LogError($"Failed extract first frame. VideoPlayer error: {error}");
                createdSprite?.Invoke(null, error);
                Unsubscribe();
            }

            void Unsubscribe()
            {
                videoPlayer.prepareCompleted -= OnPrepared;
                videoPlayer.errorReceived -= OnError;
            }
        }

        private static void VideoPlayerPrepared(UnityEngine.Video.VideoPlayer videoPlayer, Action<Sprite, string> createdSprite)
        {
            videoPlayer.Pause();

            FirstFrameReady(videoPlayer, createdSprite);
        }

        private static async void FirstFrameReady(UnityEngine.Video.VideoPlayer videoPlayer, Action<Sprite, string> createdSprite)
        {
            // The delay gives the paused player time to put a frame into its texture before the
            // copy.
            await Task.Delay(DELAY_EXTRACT_FIRST_FRAME);

            Texture2D texture = ConvertTextureToTexture2D(videoPlayer.texture);
            // The sprite covers the whole texture with its pivot at the centre.
            Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2((float)HALF, (float)HALF));
            createdSprite?.Invoke(sprite, string.Empty);

            // The player is disabled after the copy; PickAnyFrame enables it again on the next
            // call.
            videoPlayer.enabled = false;
        }

        private static Texture2D ConvertTextureToTexture2D(Texture texture)
        {
            // Blit makes renderTexture the active render target, which ReadPixels then reads, and
            // RGB24 drops alpha. Resetting the active target, releasing and destroying the render
            // texture frees the temporary copy, while the returned Texture2D passes to the caller.
            Texture2D texture2D = new(texture.width, texture.height, TextureFormat.RGB24, false);
            RenderTexture renderTexture = new(texture.width, texture.height, 32);
            Graphics.Blit(texture, renderTexture);
            texture2D.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0);
            texture2D.Apply();
            RenderTexture.active = null;
            renderTexture.Release();
            UnityEngine.Object.Destroy(renderTexture);

            return texture2D;
        }
    }
    
}
