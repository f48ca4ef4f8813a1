/*
 * Drives the boy character: his speech, his talking animations and the measurement reaction
 * animations. A speech request first fetches the cached clip. When the boy is idle, playback is
 * then stored as a one-shot action that runs only when Timeline_SayCurrent fires. When he is
 * already talking, playback starts at once. Completion works the same way: StopAndTrySayNext
 * stores a one-shot action that dequeues the finished request and reports it when
 * Timeline_SayComplete fires. Start picks one IMeasureAnimation from the active sensor type, and
 * the sensor overload of Say plays it before speaking.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

namespace Assets.Scripts.Naurasha
{
    public class Boy : NPC
    {
        [SerializeField] private BoyAnimations boyAnimations;

        /// <summary>
        /// Laboratory animators, sounds and particles that PauseTalking and ContinueTalking freeze
        /// and resume together with the speech.
        /// </summary>
        [SerializeField] private List<Animator> laboratoryAnimators;
        [SerializeField] private List<AudioSource> laboratoryAudioSources;
        [SerializeField] private List<ParticleSystem> laboratoryParticles;

        /// <summary>
        /// Set once a speech is fetched; holds the queueing and playback steps until
        /// Timeline_SayCurrent runs them and clears it.
        /// </summary>
        private Action startSayFromTimeline;
        /// <summary>
        /// Set by StopAndTrySayNext; runs the finished request's afterSay once Timeline_SayComplete
        /// fires, then is cleared.
        /// </summary>
        private Action sayCompleteFromTimeline;

        /// <summary>
        /// Handle kept so an interrupted or stopped speech can cancel the pending end of the talk
        /// animation.
        /// </summary>
        private Coroutine stopSayAnimationCoroutine;

        /// <summary>
        /// Seconds cut from the clip length when scheduling the stop of the talk animation.
        /// </summary>
        private const float BOY_SAY_OUT_ANIM_LENGTH = 1.0f;

        private IMeasureAnimation measureAnimation;

        public static Boy Instance { get; private set; }

        public void PlayWaitingIn()
        {
            boyAnimations.PlayWaitingIn();
        }
        public void PlayWaitingOut()
        {
            boyAnimations.PlayWaitingOut();
        }

        public void PlaySayAnimation()
        {
            animatedObject.Say();
        }

        /// <summary>
        /// Publishes the singleton and registers the boy with the quest controller before any Start
        /// runs, then caches the talking component used for the direct Say and Stop calls.
        /// </summary>
        protected override void Awake()
        {
            Instance = this;
            QuestController.Instance.AddInteractable(this);
            QuestController.Instance.AddNpc(this);

            animatedObject = GetComponent<ITalking>();
        }

        /// <summary>
        /// The measurement animation is chosen once from the sensor type at startup and initialised
        /// here, so its borders are loaded before the first sensor-value Say.
        /// </summary>
        protected override void Start()
        {
            SetTerminator();

            switch (SensorsController.TypedInstance.ActualSensorType)
            {
                case SensorType.Temperature:
                    measureAnimation = new TemperatureMeasureAnimation();
                    break;
                case SensorType.Light:
                    measureAnimation = new LightMeasureAnimation();
                    break;
                case SensorType.Sound:
                    measureAnimation = new SoundMeasureAnimation();
                    break;
                case SensorType.Electricity:
                    measureAnimation = new ElectricityMeasureAnimation();
                    break;
                case SensorType.Magnet:
                    measureAnimation = new MagnetMeasureAnimation();
                    break;
                case SensorType.Ph:
                    measureAnimation = new PhMeasureAnimation();
                    break;
                case SensorType.Pulse:
                    measureAnimation = new PulseMeasureAnimation();
                    break;
                case SensorType.Power:
                    measureAnimation = new PowerMeasureAnimation();
                    break;
            }

            measureAnimation.Init();
        }

        /// <summary>
        /// Starts two timers from the clip length. SayNext fires at the full length, and the talk
        /// animation stops one second earlier. For a 4.5 s clip, the animation stops at 3.5 s and
        /// SayNext runs at 4.5 s.
        /// </summary>
        protected override IEnumerator PlayVoice(SpeechCashe.SpeechCacheObject cacheObject)
        {
            audioSource.clip = cacheObject.clip;
            audioSource.Play();
            SubtitlesBox.subtitlesBox.ShowSubs(cacheObject.say, cacheObject.clip);
            sayNextCoroutine = StartCoroutine(SayNext(cacheObject.clip.length));
            stopSayAnimationCoroutine = StartCoroutine(StopSayAnimation(cacheObject.clip.length - BOY_SAY_OUT_ANIM_LENGTH));
            yield break;
        }

        #region Say Methods
        /// <summary>
        /// Normal path when the boy is silent. Any in-flight clip load is cancelled first, then the
        /// fetched speech triggers GuaranteedSay. Queueing, beforeSay and playback wait inside
        /// startSayFromTimeline until the timeline calls Timeline_SayCurrent.
        /// </summary>
        private void GetSpeechAndStartSay(string speechId, Action<bool> afterSay = null,
            Action<SpeechCashe.SpeechCacheObject> beforeSay = null, Action afterGetSpeech = null)
        {
            StopLoadingSpeeches();

            SpeechCashe.speechCashe.TryGetAndPutWithCustomText(speechId,
            (SpeechCashe.SpeechCacheObject cachedSpeech) =>
            {
                boyAnimations.GuaranteedSay();

                startSayFromTimeline = () =>
                {
                    afterGetSpeech?.Invoke();

                    talkingQueue.Enqueue((id, afterSay, beforeSay));

                    beforeSay?.Invoke(cachedSpeech);

                    playVoiceCoroutine = StartCoroutine(PlayVoice(cachedSpeech));
                };
                
            }, audioSource);
        }

        /// <summary>
        /// Interrupt path: the talk animation is triggered directly and the speech is queued and
        /// played as soon as it is fetched, without waiting for the timeline.
        /// </summary>
        private void GetSpeechAndImmediateSay(string speechId, Action<bool> afterSay = null,
            Action<SpeechCashe.SpeechCacheObject> beforeSay = null, Action afterGetSpeech = null)
        {
            SpeechCashe.speechCashe.TryGetAndPutWithCustomText(speechId,
            (SpeechCashe.SpeechCacheObject cachedSpeech) =>
            {
                animatedObject.Say();

                afterGetSpeech?.Invoke();

                talkingQueue.Enqueue((id, afterSay, beforeSay));

                beforeSay?.Invoke(cachedSpeech);

                playVoiceCoroutine = StartCoroutine(PlayVoice(cachedSpeech));

            }, audioSource);
        }

        /// <summary>
        /// The localized text is looked up only for the log line, falling back to the custom text
        /// table when the normal lookup returns "key not found". While talking, the current audio
        /// and queue are dropped but the talk animation keeps running, and the new speech plays
        /// immediately.
        /// </summary>
        public override void Say(string speechId, Action<bool> afterSay = null,
            Action<SpeechCashe.SpeechCacheObject> beforeSay = null, Action afterGetSpeech = null)
        {

            string speechText = LanguageControl.languagecontrol.GetbyIndex(speechId);
            speechText = speechText.Equals("key not found") ? LanguageControl.languagecontrol.GetCustomByIndex(speechId) : speechText;

            if (IsTalkingNow)
            {
                Debug.Log("Interrupting previous audio and boy immediate say: " + speechText);

                StoppingCurrentAudioButContinueTalkAnimation();
                GetSpeechAndImmediateSay(speechId, afterSay, beforeSay, afterGetSpeech);
                return;
            }

            Debug.Log("Boy say: " + speechText);
            GetSpeechAndStartSay(speechId, afterSay, beforeSay, afterGetSpeech);
        }
         
        /// <summary>
        /// Turns speed-up off and starts the reaction animation picked from sensorValue before the
        /// speech is requested. It then marks the task manager as being in a special animation.
        /// </summary>
        public void Say(string speechId, double sensorValue, Action<bool> afterSay = null,
          Action<SpeechCashe.SpeechCacheObject> beforeSay = null, Action afterGetSpeech = null)
        {
            string speechText = LanguageControl.languagecontrol.GetbyIndex(speechId);
            speechText = speechText.Equals("key not found") ? LanguageControl.languagecontrol.GetCustomByIndex(speechId) : speechText;

            Debug.Log("Boy play and say: " + speechText);

            MissionControl.missionControl.SpeedUpOff();
            measureAnimation.Play(sensorValue, boyAnimations);
            Say(speechId, afterSay, beforeSay);
            TaskManager.taskManager.EnterSpecialAnimation();
        }

        /// <summary>
        /// One-shot hook invoked and reset to a no-op by Timeline_SayCurrent, so subscribers react
        /// only to the next timeline say.
        /// </summary>
        public event Action StartReactionFromTimeLine = () => { };
        #endregion

        private IEnumerator StopSayAnimation(float delayBeforeStop)
        {
            yield return new CustomWaitForSeconds(delayBeforeStop);
            animatedObject.Stop();
        }

        /// <summary>
        /// Stops the intro and reports the head of the queue as not fully listened (false). If the
        /// queue is empty, the default tuple has a null afterSay and nothing is called. When
        /// skipReactCondition holds, the waiting animation is started again after the waiting-out.
        /// </summary>
        public void SkipIntroSpeech()
        {
            StopCurrentSaying();
            boyAnimations.PlayWaitingOut();
            (string id, Action<bool> afterSay, Action<SpeechCashe.SpeechCacheObject> beforeSay) tuple;
            talkingQueue.TryDequeue(out tuple);
            tuple.afterSay?.Invoke(false);
            if (skipReactCondition)
            {
                boyAnimations.PlayWaitingIn();
            }
        }

        /// <summary>
        /// Empties the queue before stopping, so no pending afterSay callback is run during the
        /// mode change.
        /// </summary>
        public void ResetBeforeFreeModeChanging()
        {
            ClearTalkingQueue();
            StopCurrentSaying();
            boyAnimations.PlayWaitingOut();
        }

        public override void StopCurrentSaying()
        {
            if (stopSayAnimationCoroutine != null)
            {
                StopCoroutine(stopSayAnimationCoroutine);
                stopSayAnimationCoroutine = null;
            }
            animatedObject.Stop();
            base.StopCurrentSaying();
        }

        /// <summary>
        /// The dequeue and afterSay call are deferred to Timeline_SayComplete rather than done
        /// here, so callbacks follow the timeline's end of speech.
        /// </summary>
        protected override void StopAndTrySayNext(bool fullListening)
        {
            sayCompleteFromTimeline = () =>
            {
                (string id, Action<bool> afterSay, Action<SpeechCashe.SpeechCacheObject> beforeSay) tuple;
                talkingQueue.TryDequeue(out tuple);
                tuple.afterSay?.Invoke(fullListening);
            };

            audioSource.Stop();
            audioSource.clip = null;
        }

        /// <summary>
        /// Same as StopCurrentSaying except animatedObject.Stop is skipped, so the mouth keeps
        /// moving across an interruption. The queue is cleared first, so the dropped speech's
        /// afterSay is never invoked.
        /// </summary>
        private void StoppingCurrentAudioButContinueTalkAnimation()
        {
            ClearTalkingQueue();
            if (stopSayAnimationCoroutine != null)
            {
                StopCoroutine(stopSayAnimationCoroutine);
                stopSayAnimationCoroutine = null;
            }
            base.StopCurrentSaying();
        }

        /// <summary>
        /// The boy is reset to his waiting animation only when a speech load was actually cut off.
        /// </summary>
        private void StopLoadingSpeeches()
        {
            bool isStoppedALoadingAudio = SoundResourceLoader.Instance.StopLoadingAudio(audioSource);
            if (isStoppedALoadingAudio)
            {
                Debug.LogError("Interrupted Boy loading speech");
                boyAnimations.Stop();
                boyAnimations.PlayWaiting();
            }
        }

        public override void ShutUp()
        {
            StopCurrentSaying();
            StopLoadingSpeeches();
        }

        #region Pausing/continuing talking
        public override void PauseTalking()
        {
            // Animator speed 0 freezes laboratory animations in place. ContinueTalking restores
            // speed 1, not any earlier speed.
            laboratoryAnimators.ForEach((anim) => { anim.speed = 0.0f; });
            laboratoryAudioSources.ForEach((source) => { source.Pause(); });
            laboratoryParticles.ForEach((particle) => { particle.Pause(); });
            base.PauseTalking();
        }

        public override void ContinueTalking()
        {
            laboratoryAnimators.ForEach((anim) => { anim.speed = 1.0f; });
            laboratoryAudioSources.ForEach((source) => { source.UnPause(); });
            laboratoryParticles.ForEach((particle) => { particle.Play(); });
            base.ContinueTalking();
        }
        #endregion
        #region Cool stuff with timelines
        public void ClearStartSayFromTimeline()
        {
            startSayFromTimeline = null;
        }

        /// <summary>
        /// Order matters: the reaction event fires and is reset before the stored say runs, and
        /// both are cleared, so a second timeline signal does nothing.
        /// </summary>
        private void Timeline_SayCurrent()
        {
            StartReactionFromTimeLine();
            ClearStartReactionFromTimeLine();
            startSayFromTimeline?.Invoke();
            startSayFromTimeline = null;
        }

        public void ClearStartReactionFromTimeLine()
        {
            StartReactionFromTimeLine = () => { };
        }

        /// <summary>
        /// Clearing after the call makes each stored completion run at most once.
        /// </summary>
        private void Timeline_SayComplete()
        {
            sayCompleteFromTimeline?.Invoke();
            sayCompleteFromTimeline = null;
        }
        #endregion

        #region Not implemented methods
        public override void Appear(Action callback)
        {
        }

        public override void Hide()
        {
        }

        public override void Ok()
        {
        }
        #endregion

        /// <summary>
        /// Waits idleTalkDelay in real time, then restarts itself by name from the callback,
        /// forming an endless idle loop.
        /// </summary>
        protected override IEnumerator Idle()
        {
            yield return new CustomWaitForSecondsRealtime(idleTalkDelay,
                () => {
                    if (!IsTalkingNow && !SensorsController.TypedInstance.IsCurrentSensorConnected())
                    {
                        UnityEngine.Random.Range(0f, 1f);
                    }

                    StartCoroutine("Idle");
                });
        }
    }
}
