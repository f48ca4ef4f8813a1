/*
 * Collects localized audio clips for lists of speech ids and returns them as Task.Info lists.
 * GetInfoList queues a job in a static list and requests each clip from SoundResourceLoader in the
 * current language. Every reply reaches GotClipResponce, which offers it to all pending jobs and
 * drops the jobs that finish.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class InfoLoader : MonoBehaviour {
    public static InfoLoader infoLoader { get; private set; }
    private static readonly List<TaskResourceResponces> jobs = new List<TaskResourceResponces>();

    public void GetInfoList (List<string> ids, Task.InfoDelegate useTasks) {
        jobs.Add(new TaskResourceResponces(ids, useTasks));
        foreach (string id in ids) {
            SoundResourceLoader.Instance.GetAudioAsync(id, LanguageControl.languagecontrol.Language, GotClipResponce);
        }
    }

    public static void GotClipResponce (string id, Language language, AudioClip clip) {
        // Iterates backwards so that RemoveAt does not skip the next job; a single reply can
        // complete several jobs that wait on the same id.
        for (int i = jobs.Count - 1; i >= 0; i--) {
            if (jobs[i].ReceiveResponse(id, clip))
                jobs.RemoveAt(i);
        }
    }

    void Awake () {
        if (infoLoader == null) {
            infoLoader = this;
        }
        else {
            if (PreloaderContent.outOfAccount == false)
                Destroy(gameObject);
            else
                infoLoader = this;
        }
    }

    private class TaskResourceResponces {
        private readonly Task.InfoDelegate use;
        private readonly List<Task.Info> _responses;

        public TaskResourceResponces (List<string> ids, Task.InfoDelegate useTasks) {
            _responses = new List<Task.Info>();
            use = useTasks;
            foreach (string id in ids) {
                _responses.Add(new Task.Info(id, LanguageControl.languagecontrol.GetbyIndex(id)));
            }
        }

        /// <summary>
        /// The answered entry counts as ready, so the job finishes once every other entry already
        /// was. With ids a and b, a reply for a returns false, and a later reply for b returns true
        /// and calls use.
        /// </summary>
        public bool ReceiveResponse (string id, AudioClip clip) {
            bool isFinish = true;
            foreach (Task.Info deta in _responses) {
                if (deta.id == id) {
                    deta.clip = clip;
                    deta.isReady = true;
                }
                else if (deta.isReady == false)
                    isFinish = false;
            }
            if (isFinish) {
                // Exceptions thrown by use, such as Task.SetInfos rejecting too few resources, are
                // logged, and the job is still removed.
                try {
                    use(_responses);
                }
                catch (AudioClipMissedException ace) {
                    Debug.LogError("Receive audio from hdd. Clip not found in hdd\n" + ace);
                }
                catch (Exception ex) {
                    Debug.LogError("Receive audio from hdd. Unexpected error\n" + ex);
                }
            }
            return isFinish;
        }
    }
}
