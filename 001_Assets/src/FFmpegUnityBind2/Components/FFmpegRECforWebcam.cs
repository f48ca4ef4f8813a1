/*
 * Records a WebCamTexture to an MP4 file in three stages: a coroutine copies webcam pixels into
 * RGB24 frames at the target rate and queues them, async writer tasks drain the queue into
 * numbered raw files in a per-recording cache folder, and StopREC flushes what is left and starts
 * an FFmpeg command that encodes those files, with optional mic or system audio, into the output
 * file. The frame queue is shared by the main thread and the writers and is guarded by framesLock.
 * State goes from Idle to Capturing in StartREC, to Processing in StopREC, and back to Idle, with
 * the cache deleted, when FFmpeg reports finish or Cancel is called. This component is added to
 * the handlers given to FFmpeg, so its own OnFinish and OnSuccess run for the encoding.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FFmpegUnityBind2.Internal;
using UnityEngine;
using static UnityEngine.Screen;
using static UnityEngine.Time;

namespace FFmpegUnityBind2.Components
{
    [RequireComponent(typeof(RecMicAudio), typeof(RecSystemAudio))]
    internal class FFmpegRECforWebcam : FFmpegCallbacksHandlerBase
    {
        #region editor 
        /// <summary>
        /// Overwritten on every start with the webcam texture's size, so the inspector value only
        /// matters until recording begins.
        /// </summary>
        [SerializeField, Header("Set 0 for max resolution. Can affect performance: the higher -> the slower.")]
        private Vector2Int resolution = new Vector2Int(854, 480);

        [SerializeField, Header("Change before initialization.")]
        private RecAudioSource audioSource = RecAudioSource.System;

        [SerializeField, Header("Targeted FPS. Can affect performance: the higher -> the slower.")]
        private int targetFPS = 30;

        [SerializeField, Header("Constant Rate Factor (CRF). 0 is lossless, 23 is the " + "default, and 51 is worst."), Range(51, 1)]
        private int quality = 23;

        /// <summary>
        /// Sets how many writer tasks RunWritingThreads starts; each removes at most one frame per
        /// interval, so more tasks drain the queue faster.
        /// </summary>
        [SerializeField, Header("Needed to free RAM from frames. The more RAM you expect -> the less working threads you can have."), Range(1, 8)]
        private int writingThreadsCount = 8;

        [SerializeField, Header("Clear Flags used during Recording.")]
        private CameraClearFlags clearFlags = CameraClearFlags.SolidColor;
        #endregion

        #region const
        private const string CACHE_DIRECTORY_NAME = "RecordingCache";
        /// <summary>
        /// Files are named with the index padded by NUMBER_FORMAT, and FFmpeg reads them back with
        /// the matching %04d pattern, so frame 7 is frame_0007.rgb on both sides.
        /// </summary>
        private const string FILE_FORMAT = "frame_{0}.rgb";
        private const string NUMBER_FORMAT = "0000";
        private const string FFMPEG_NUMBER_FORMAT = "%04d";
        private const string AUDIO_EXTENSION = ".wav";
        #endregion
        private string cacheDir;
        private string imgeFilePathFormat;
        private string audioPath;
        private string outputVideoPath;

        /// <summary>
        /// Screen size taken in Init; StopREC restores it when either dimension is positive.
        /// </summary>
        private Vector2Int initialResultion;
        private float startTime, frameInterval, frameTimer, totalTime, fps;
        private int currentFrameIndex;

        /// <summary>
        /// Checked by every writer loop and passed to Task.WaitAll; once cancelled, the loops break
        /// and WaitAll throws.
        /// </summary>
        private readonly CancellationTokenSource cancellation = new CancellationTokenSource();
        private readonly Queue<Frame> frames = new Queue<Frame>();
        private readonly object framesLock = new object();

        private IRecAudio soundRecorder;
        /// <summary>
        /// Starts as a no-op so OnFinish can call it even when the recorder was started without a
        /// callback.
        /// </summary>
        private Action onFinish = () => { };

        public RecAudioSource AudioSource { get { return audioSource; } }
        public bool OverrideResolution { get { return initialResultion.x > 0 || initialResultion.y > 0; } }
        public FFmpegRECState State { get; private set; }
        public float WritingProgress { get; private set; }
        public float WritingPercent { get { return WritingProgress * 100f; } }

        /// <summary>
        /// Both getters throw outside Processing; code that runs before that state uses the private
        /// fields directly.
        /// </summary>
        internal RGBToVideo Command { get { if (State != FFmpegRECState.Processing) throw new Exception("Command is available only during Processing State."); return command; } }
        public FFmpegProcess FFmpegProcess { get { if (State != FFmpegRECState.Processing) throw new Exception("FFmpegProcess is available only during Processing State."); return ffmpegProcess; } }
        public bool IsActive
        {
            get
            {
                return gameObject.activeSelf;
            }

            set
            {
                gameObject.SetActive(value);
            }
        }
        Texture2D frameBuffer;
        WebCamTexture webCamTexture;
        public void StartREC(RecAudioSource audioSource, WebCamTexture webCamTexture,Action onFinish,  params IFFmpegCallbacksHandler[] handlers)
        {
            // The audio source has to be stored before the next overload runs Init, because Init
            // picks the sound recorder from it.
            this.onFinish = onFinish;
            this.audioSource = audioSource;
            StartREC(webCamTexture, handlers);
        }
        private const string SUBFOLDER_NAME_VIDEO = "webcam_videos";
        private const string VIDEO_SAVED_LABEL = "newcl_label_1413";
        /// <summary>
        /// The date and time are local and culture-formatted. Spaces, dots, colons and slashes become dashes
        /// so the text can be used both as a file name and, without its extension, as the cache
        /// subfolder name.
        /// </summary>
        private void StartREC(WebCamTexture webCamTexture, params IFFmpegCallbacksHandler[] handlers)
        {
            //generate automatic name and save
            string fileName = DateTimeOffset.Now.LocalDateTime.ToString().Replace(' ', '-').Replace('.', '-').Replace(':', '-').Replace('/', '-') + ".mp4";
            // The folder is created when it is missing, so the directory check in
            // ValidateOutputPath passes for the generated path.
            string path = Application.persistentDataPath + "/image/" + SUBFOLDER_NAME_VIDEO;
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            string FinalPath = Path.Combine(path, fileName);
            StartREC(FinalPath, webCamTexture, handlers);
        }

        private void StartREC(string outputVideoPath, WebCamTexture webCamTexture, params IFFmpegCallbacksHandler[] handlers)
        {
            // Only an Idle recorder can start; in any other state it logs a warning and changes
            // nothing.
            if (State != FFmpegRECState.Idle)
            {
                Debug.LogWarning($"{nameof(FFmpegRECforWebcam)} State is {State}.");
                return;
            }
            this.webCamTexture = webCamTexture;
            this.outputVideoPath = outputVideoPath;
            // Throws before Init, so a bad path leaves the previous cache and state as they were.
            ValidateOutputPath();
            Init();

            resolution = new Vector2Int(webCamTexture.width, webCamTexture.height);
            startTime = Time.time;
            // At 30 fps the interval is about 0.0333 s; frameTimer starts at that value, so the
            // first end-of-frame check with any positive deltaTime captures at once.
            frameInterval = 1f / targetFPS;
            frameTimer = frameInterval;
            currentFrameIndex = 0;
            WritingProgress = 0f;
            if (audioSource != RecAudioSource.None)
            {
                soundRecorder.StartRecording();
            }
            // A copy of the caller's handlers with this component appended; a null array leaves
            // this component as the only handler.
            var handlersAll = handlers == null ? new List<IFFmpegCallbacksHandler>() : new List<IFFmpegCallbacksHandler>(handlers);
            handlersAll.Add(this); 
            this.handlers = handlersAll.ToArray();
            State = FFmpegRECState.Capturing;
            StartCoroutine(GettingFrames());
            // RunWritingThreads waits in Task.WaitAll until every writer loop has returned.
            SafeTaskRunner.Run(RunWritingThreads);
        }

        public void StopREC()
        {
            if (State == FFmpegRECState.Capturing)
            {
                if (OverrideResolution)
                {
                    SetResolution(initialResultion.x, initialResultion.y, fullScreen);
                }

                totalTime = Time.time - startTime;
                // The measured rate goes to the encoder so the video lasts as long as the capture
                // did: 300 frames over 12 s gives 25 fps.
                fps = currentFrameIndex / totalTime;

                if (audioSource != RecAudioSource.None)
                {
                    soundRecorder.StopRecording(audioPath);
                }
                // Writers write under the lock, so holding it means no write is in flight; any
                // frames still queued are written here before the encoder starts.
                lock (framesLock)
                {
                    while (frames.Count > 0)
                    {
                        var frame = frames.Dequeue();
                        File.WriteAllBytes(GetImgeFilePath(frame.Index), frame.RawData);
                    }
                }
                // CreateVideo uses the private fields, so it can run before the state change; once
                // State reaches Processing, the writers find the queue empty and exit.
                this.CreateVideo();

                State = FFmpegRECState.Processing;
            }
        }

        public void Cancel()
        {
            // Audio is stopped only while capturing, and the FFmpeg execution is cancelled only
            // while processing; Finish resets the recorder in every case.
            if (State == FFmpegRECState.Capturing && audioSource != RecAudioSource.None)
            {
                soundRecorder.StopRecording(audioPath);
            }

            if (State == FFmpegRECState.Processing)
            {
                FFmpeg.Cancel(FFmpegProcess.Id);
            }

            Finish();
        }

        #region callbacks
        public override void OnFinish(long executionId)
        {
            base.OnFinish(executionId);
            // Finish runs before the user callback, so the recorder is already Idle when the
            // callback runs and the pool can hand it out again.
            Finish();
            onFinish();
        }
        #endregion
        #region init
        private void ValidateOutputPath()
        {
            // Null, empty or whitespace paths and paths whose directory does not exist throw here.
            if (string.IsNullOrWhiteSpace(outputVideoPath))
            {
                throw new ArgumentException("Empty Output Path.");
            }

            var directory = Path.GetDirectoryName(outputVideoPath);

            if (!Directory.Exists(directory))
            {
                throw new DirectoryNotFoundException("Invalid Output Path. Directory not found: " + directory);
            }
        }

        private void Init()
        {
            // Clear empties the queue and deletes the cache folder of the previous recording,
            // whose path is still held in cacheDir.
            Clear();

            // The cache lives under temporaryCachePath/RecordingCache/ in a folder named after the
            // output file without its extension; the audio track goes there too, as a .wav with
            // the same name.
            cacheDir = Path.Combine(Application.temporaryCachePath, CACHE_DIRECTORY_NAME, Path.GetFileNameWithoutExtension(outputVideoPath));
            Directory.CreateDirectory(cacheDir);
            Debug.Log("Cache directory created: " + cacheDir);

            imgeFilePathFormat = Path.Combine(this.cacheDir, FILE_FORMAT);
            audioPath = Path.Combine(this.cacheDir, Path.GetFileNameWithoutExtension(outputVideoPath) + AUDIO_EXTENSION);

            initialResultion = new Vector2Int(Screen.width, Screen.height);

            // RequireComponent keeps both recorder components on this object, so GetComponent
            // finds the one matching the audio source.
            if (audioSource == RecAudioSource.Mic)
            {
                soundRecorder = GetComponent<RecMicAudio>();
            }
            else if (audioSource == RecAudioSource.System)
            {
                soundRecorder = GetComponent<RecSystemAudio>();
            }
            else if (audioSource == RecAudioSource.None)
            {
                soundRecorder = null;
            }
        }
        #endregion
        #region main
        private System.Collections.IEnumerator GettingFrames()
        {
            // Capture runs after rendering each frame and stops at the first check where State is
            // no longer Capturing.
            yield return new WaitForEndOfFrame();
            while (TryGetFrame())
            {
                yield return new WaitForEndOfFrame();
            }
        }
        private bool TryGetFrame()
        {
            if (State != FFmpegRECState.Capturing)
            {
                return false;
            }
            // deltaTime adds up until it passes the interval, and subtracting the interval keeps
            // the remainder. At 60 render fps with a 30 fps target, about every second frame is
            // captured. If rendering is slower than the target, one frame is captured per rendered
            // frame.
            if ((frameTimer += Time.deltaTime) > frameInterval)
            {
                frameTimer -= frameInterval;
                // A new RGB24 linear texture is made for each capture, so its raw data is three
                // bytes per pixel: 640x480 gives 921600 bytes.
                frameBuffer = new Texture2D(webCamTexture.width, webCamTexture.height, TextureFormat.RGB24, false, true);
                frameBuffer.SetPixels(webCamTexture.GetPixels());
                frameBuffer.Apply();
                lock (framesLock)
                {
                    // The post-increment numbers frames 0, 1, 2 and so on, in capture order, and
                    // these numbers become the file names.
                    frames.Enqueue(new Frame() { Index = currentFrameIndex++, RawData = frameBuffer.GetRawTextureData() });
                }
            }
            return true;
        }

        private void RunWritingThreads()
        {
            Debug.Log($"Start {writingThreadsCount} Tasks.");

            try
            {
                var tasks = new Task[writingThreadsCount];
                // The writers poll at the frame interval, for example about 33 ms at 30 fps.
                var intervalMS = Mathf.RoundToInt(frameInterval * 1000f);

                for (int threadIndex = 0; threadIndex < tasks.Length; threadIndex++)
                {
                    tasks[threadIndex] = WriteFramesTask(threadIndex, intervalMS);
                }

                // Errors from any writer are logged and rethrown.
                Task.WaitAll(tasks, cancellation.Token);
            }
            catch (Exception e)
            {
                Debug.LogError($"RunWritingThreads Error: {e}");
                throw;
            }

            Debug.Log("Exit all REC Tasks.");
        }

        /// <summary>
        /// Each pass removes at most one frame under the lock, writes it, then waits the interval,
        /// so N writers can write up to N frames per interval.
        /// </summary>
        private async Task WriteFramesTask(int taskIndex, int intervalMS)
        {
            Debug.Log($"Started REC Task {taskIndex}.");

            try
            {
                // Writers keep running while the state is below Processing, and after that until the
                // queue is empty.
                while (State < FFmpegRECState.Processing || frames.Count > 0)
                {
                    if (cancellation.IsCancellationRequested)
                    {
                        Debug.Log($"Canceled REC Task {taskIndex}.");
                        break;
                    }

                    lock (framesLock)
                    {
                        if (frames.Count > 0)
                        {
                            var frame = frames.Dequeue();
                            File.WriteAllBytes(GetImgeFilePath(frame.Index), frame.RawData);
                        }
                    }

                    await Task.Delay(intervalMS);
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"REC Thread Error: {e}");
                throw;
            }

            Debug.Log($"Exit REC Task {taskIndex}.");
        }

        /// <summary>
        /// Index 12 becomes frame_0012.rgb in the cache folder.
        /// </summary>
        private string GetImgeFilePath(int index)
        {
            return string.Format(imgeFilePathFormat, index.ToString(NUMBER_FORMAT));
        }

        private void CreateVideo()
        {
            // The %04d pattern lets FFmpeg read the numbered frame files in order.
            var ffmpegImageFilePath = string.Format(imgeFilePathFormat, FFMPEG_NUMBER_FORMAT);
            command = new RGBToVideo(ffmpegImageFilePath, audioPath, outputVideoPath, resolution, fps, totalTime, audioSource, quality);
            ffmpegProcess = FFmpeg.Execute(command.ToString(), handlers);
        }
        #endregion
        #region callbakcs
        private IFFmpegCallbacksHandler[] handlers;
        private RGBToVideo command;
        private FFmpegProcess ffmpegProcess;
        #endregion
        #region cleanup
        private void Clear()
        {
            // On the first call cacheDir is still null, and Directory.Exists returns false for
            // null, so nothing is deleted.
            frames.Clear();

            if (Directory.Exists(cacheDir))
            {
                Directory.Delete(cacheDir, true);
            }
        }

        private void Finish()
        {
            // The state is set to Idle before the cache is deleted, so capture stops at its next
            // check and StartREC accepts a new start.
            State = FFmpegRECState.Idle;
            Clear();
        }
        public override void OnSuccess(long executionId)
        {
            // The saved-video message is shown with VIDEO_SAVED_LABEL and 3f through
            // LoadingProgress before the base success handling runs.
            LoadingProgress.instance.GreenProgramMessageShow(VIDEO_SAVED_LABEL,3f,true);
            base.OnSuccess(executionId);
        }
        #endregion
    }
}
