/*
 * Drives a single hot-air balloon as a singleton MonoBehaviour whose FixedUpdate hands each
 * physics step to the current IAirBaloonState; states such as MoveState call Move to advance it.
 * Move reads the sensor-driven vertical speed and ramps the horizontal speed. It also folds in
 * cloud pushes, enemy pushes and wind limits, then moves the Rigidbody. The collision handlers set
 * the flags and targets that Move consumes on later steps. Health is kept in 0..1, and reaching
 * zero switches to DeadState. Flight time runs on a Stopwatch, and the best time and attempt count
 * go into the level's progress save.
 */
using Assets.Scripts.Quests;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using static HintController;

namespace Assets.Scripts.Baloon
{
    public class AirBaloonController : MonoBehaviour
    {
        [SerializeField]
        private Rigidbody baloonRigidbody = null;
        [SerializeField]
        private HelthIndikator helthIndicator = null;
        [SerializeField]
        private ParticleSystem fire = null;
        [SerializeField]
        private Animator bodyAnimator = null;
        [SerializeField]
        private Animator handAnimator = null;
        [SerializeField]
        private Animator artifactAnimator = null;
        [SerializeField]
        private Animator wholeAnimator = null;
        [SerializeField]
        private SpriteRenderer[] artifactSprites = null;
        [SerializeField]
        private GameObject baloonShield = null;
        [SerializeField]
        private List<ParticlesController> healingEffects = null;

        /// <summary>
        /// Overwritten on every Move with the sensor reading scaled to speedVerticalMax, minus any
        /// running cloud push.
        /// </summary>
        public float currentSpeedVertical = 2;

        /// <summary>
        /// Set by an enemy hit; while true the balloon follows the push interpolation instead of
        /// its own speed, and horizontal acceleration pauses.
        /// </summary>
        private bool isPushedEnemy = false;
        /// <summary>
        /// Set by a cloud hit; while true a sine-shaped downward term is subtracted from the
        /// vertical speed for pushedTime seconds.
        /// </summary>
        private bool isPushedDown = false;
        /// <summary>
        /// Against-wind caps horizontal speed at currentSpeedInWind, downwind puts a floor at it;
        /// both are cleared by StartInvokeAfterWind, landing and ResetStateBaloon.
        /// </summary>
        private bool againstWind = false;
        private bool downWind = false;

        /// <summary>
        /// Duration in seconds of the current cloud push, replaced by every cloud hit.
        /// </summary>
        private float pushedTime = 1f;
        /// <summary>
        /// Scale passed to the sensor connector for vertical speed, and the horizontal speed that
        /// acceleration ramps up to.
        /// </summary>
        private const float speedVerticalMax = 20;
        private const float speedHorizontalMax = 16.3f;

        private Vector3 targetPositionAfterPush = Vector3.zero;
        private Vector3 startEnemyPushPosition = Vector3.zero;
        private Vector3 targetEnemyPosition = Vector3.zero;

        /// <summary>
        /// Local start position applied by BaloonOnStartPlace during Restart.
        /// </summary>
        private readonly Vector3 initialPosition = new Vector3(-0.15f, 1.25f, 1);
        /// <summary>
        /// Lowers the recorded previousPosition by 0.2, so while landed the floor taken from it
        /// sits just under the last position.
        /// </summary>
        private const float defaultCorrectionPreviousY = -0.2f;
        /// <summary>
        /// True while resting on ground: horizontal speed stays frozen, y may only rise, and
        /// Rigidbody velocity is zeroed every step.
        /// </summary>
        private bool inLand = false;
        /// <summary>
        /// Position at the end of the last Move, with y lowered by defaultCorrectionPreviousY and z
        /// at 4; used as a floor while landed and as the hold point for a push that happens while
        /// landed.
        /// </summary>
        private Vector3 previousPosition = Vector3.zero;
        private Vector3 movePosition = Vector3.zero;

        /// <summary>
        /// Set while the balloon is outside the level; it gates the restart that follows the NPC
        /// speech.
        /// </summary>
        public bool abroadLevel = false;

        /// <summary>
        /// Health as a 0..1 fraction; change it through Helth so that the animation, the indicator
        /// and death handling run.
        /// </summary>
        private float helth = 1f;

        /// <summary>
        /// Start size of the fire particles; it grows while climbing and drops back to 1 otherwise.
        /// </summary>
        float sizeFire = .5f;

        public float currentSpeedHorizontal = 0;
        /// <summary>
        /// Horizontal limit set by the last wind hit, in the same units as currentSpeedHorizontal;
        /// it can be negative.
        /// </summary>
        private float currentSpeedInWind = 0;

        /// <summary>
        /// Set at a checkpoint; it suppresses ground-hit damage in BaloonOnLand.
        /// </summary>
        public bool onSafePlace = false;
        /// <summary>
        /// Set at the finish; MoveState checks it every step to switch to FinishState, and
        /// InitState clears it.
        /// </summary>
        public bool onFinish = false;

        /// <summary>
        /// A value of 10 removes 0.1 of the 0..1 health on each qualifying ground hit.
        /// </summary>
        [Range(0, 100)]
        [Tooltip("Урон здоровью при ударе об землю. %")]
        [SerializeField]
        private float damageOnGroundCollision = 10;

        public const string IRA = "IRA";
        /// <summary>
        /// Index 0 is spoken when the balloon leaves the level, index 1 after the restart that
        /// follows.
        /// </summary>
        private readonly List<string> abroadSpeechesIds = new List<string>() { "arcade_speech_104", "arcade_speech_107" };
        public readonly List<string> BODY_TAGS = new List<string>() { "Baloon", "Baloon horizontal body" };
        public readonly string BALOON_TAG = "Baloon";

        /// <summary>
        /// Target y computed by ChangePositionY for this step and zeroed after each Move; a NaN
        /// value skips the normal move.
        /// </summary>
        private float onUpdateBaloonPositionY = 0;

        /// <summary>
        /// Enemy push progress as a 0..1 lerp factor, cloud push time in seconds, enemy push
        /// duration in seconds, and cloud push strength as a fraction of speedVerticalMax.
        /// </summary>
        private float currentPushEnemyTime = 0;
        private float currentPushCloudTime = 0;
        private float pushEnemyTime;
        private float currentPushDistanceCloud = 0;

        /// <summary>
        /// Accumulates only between StartRecordingFlightTime and StopRecordingFlightTime; it is
        /// null before the first flight and after a restart request.
        /// </summary>
        private Stopwatch flightTime;

        public IAirBaloonState currentState;
        public IAirBaloonState previousState;

        /// <summary>
        /// Healing queued by TakeMedKit until ParticlesPlay runs it; cleared after one run.
        /// </summary>
        private Action particlesActivate;

        /// <summary>
        /// Set by the first Awake; any later controller destroys its own GameObject.
        /// </summary>
        public static AirBaloonController instance { get; private set; }
        /// <summary>
        /// Setting health does nothing when the level is immortal, apart from logging an
        /// ImmortalWorks occasion. Otherwise a drop fires the Damage trigger, the value is capped
        /// at 1 and pushed to the indicator, and anything at or below 0 is stored as 0 and switches
        /// to DeadState. Example: 0.15 minus a 0.25 enemy hit gives -0.1, which is stored as 0.
        /// </summary>
        public float Helth
        {
            get
            {
                return helth;
            }
            set
            {
                if (LevelController.Instance.isImmortal)
                {
                    EventDetails.AddOccasion(getOccasion(BaloonOcassion.Ocassions.ImmortalWorks));
                    return;
                }

                if (value < helth)
                {
                    bodyAnimator.SetTrigger("Damage");
                }
                helth = Mathf.Min(1, value);
                helthIndicator.UpdateState(helth);
                if (helth > 0)
                {
                    return;
                }

                if (helth <= 0)
                {
                    helth = 0;
                }
                ChangeState(new DeadState());
            }
        }

        /// <summary>
        /// Horizontal speed as a fraction of the maximum: 8.15 gives 0.5, and the value is negative
        /// while the balloon is blown backward.
        /// </summary>
        public float Speed => currentSpeedHorizontal / speedHorizontalMax;

        public double SensorCurrentValue => SensorsController.TypedInstance.CurrentSensor.CurrentValue;

        public BaloonEventDetails EventDetails { get; set; }

        /// <summary>
        /// Snapshots the current health and position into an occasion for EventDetails.
        /// </summary>
        public BaloonOcassion getOccasion(BaloonOcassion.Ocassions type)
        {
            return new BaloonOcassion(type, helth, this.transform.position.x, this.transform.position.y);
        }

        private void Awake()
        {
            if (instance == null)
            {
                instance = this;
            }
            else
            {
                Destroy(this.gameObject);
            }
        }

        private void Start()
        {
            // Entering InitState chains straight on to ReadyState.
            this.ChangeState(new InitState());
        }

        public void BaloonGuiState(bool state)
        {
            SensorIndicator.Instance.SetConnected(state);
            // Play is enabled only with a connected sensor and a live balloon.
            BaloonGUIControl.Instance.SetButtonPlay(state && Helth > 0);
        }

        /// <summary>
        /// Order matters: the old state exits, then previousState is recorded, then the new state
        /// enters. A state may call ChangeState from its own Enter, as InitState does, which nests
        /// a second transition.
        /// </summary>
        public void ChangeState(IAirBaloonState newState)
        {
            currentState?.Exit();
            previousState = currentState;
            currentState = newState;
            currentState.Enter();
        }

        private void FixedUpdate()
        {
            // Per-step behaviour comes from the current state; MoveState, for example, calls Move
            // here.
            currentState.OnUpdateAirBaloonController();
        }

        /// <summary>
        /// Creates the stopwatch on first use and otherwise resumes it, so paused time between
        /// flights is not counted.
        /// </summary>
        public void StartRecordingFlightTime()
        {
            if (flightTime == null)
            {
                flightTime = Stopwatch.StartNew();
            }
            else
            {
                flightTime.Start();
            }
        }

        /// <summary>
        /// With restart the stopwatch is discarded, so the next start begins at zero; otherwise it
        /// is only paused.
        /// </summary>
        public void StopRecordingFlightTime(bool restart = false)
        {
            if (restart)
            {
                flightTime = null;
            }
            else
            {
                flightTime?.Stop();
            }
        }

        public void AddRecordFlightTimeToSave()
        {
            // Hours, minutes, seconds and hundredths, e.g. 0:1:05.42; this string is the stored
            // record format and is read back with TimeSpan.Parse.
            string flightTimeValue = flightTime.Elapsed.ToString(@"h\:m\:ss\.ff");

            // The level's best time is kept in the progress record's type field; an empty value
            // means no record yet.
            var levelRecord = SaveController.Instance.LevelProgress(LevelController.Instance.Level._id).type;
            // Shows the better of the stored record and this flight as best, plus this flight's
            // time. Example: with a record of 0:1:10.00 and a flight of 0:1:05.42, 0:1:05.42 is
            // shown as best.
            BaloonGUIControl.Instance.ShowTimeFlight(true, levelRecord == "" ? flightTimeValue : flightTime.Elapsed > TimeSpan.Parse(levelRecord) ? levelRecord : flightTimeValue, flightTimeValue);

            SerializableItemCollectData record = SaveController.Instance.LevelProgress(LevelController.Instance.Level._id);

            // Replaces the stored time only when none exists or this flight is faster.
            if (String.IsNullOrEmpty(record.type) || TimeSpan.Parse(record.type) > TimeSpan.Parse(flightTimeValue))
            {
                record.type = flightTimeValue;
            }

            SaveController.Instance.SaveObject();
            SettingsController.Instance.SaveObject();
        }

        /// <summary>
        /// The attempt count is kept in the progress record's version field.
        /// </summary>
        public void IncreaseTryFlightValue()
        {
            SaveController.Instance.LevelProgress(LevelController.Instance.Level._id).version += 1;
        }

        /// <summary>
        /// Order matters: horizontal speed first, then fire size, which reads the vertical speed
        /// left over from the previous step. Next come the fresh sensor vertical speed and the
        /// target y built from it, then the Rigidbody move, and last the per-step reset.
        /// </summary>
        public void Move()
        {
            ChangeHorizontalSpeed();
            ChangePowerOfFire();
            ChangeVerticalSpeed();
            ChangePositionY();
            MoveBaloonRigidBody();
            ResetVariablesEveryFrame();
        }

        public void ChangeStateRigidbody(bool state)
        {
            this.baloonRigidbody.detectCollisions = state;
        }

        private void ChangeHorizontalSpeed()
        {
            if (inLand)
            {
                return;
            }

            if (!isPushedEnemy)
            {
                // Accelerates by 10 per second up to the maximum unless an enemy push is running;
                // at a 0.02 s step that is 0.2 per step, about 1.63 s from rest to 16.3.
                currentSpeedHorizontal = Mathf.Min(speedHorizontalMax, currentSpeedHorizontal + 10 * Time.fixedDeltaTime);
            }
            if (againstWind)
            {
                // Against the wind the speed is capped at the wind value; downwind it is raised to
                // at least that value.
                currentSpeedHorizontal = Mathf.Min(currentSpeedInWind, currentSpeedHorizontal);
            }
            if (downWind)
            {
                currentSpeedHorizontal = Mathf.Max(currentSpeedInWind, currentSpeedHorizontal);
            }
        }

        private void ChangeVerticalSpeed()
        {
            // Replaces last step's value, so a cloud push has to be subtracted again on every step
            // it lasts.
            currentSpeedVertical = ArcadeSensorConnector.Instance.CurrentSpeed(speedVerticalMax);

            if (isPushedDown)
            {
                // Advances the cloud push; once it passes pushedTime it ends and its strength is
                // zeroed, so the subtraction below adds nothing on that step.
                currentPushCloudTime += Time.deltaTime;

                if (currentPushCloudTime > pushedTime)
                {
                    currentPushCloudTime = 0;
                    this.isPushedDown = false;
                    currentPushDistanceCloud = 0;
                }

                // Half a sine wave over pushedTime: zero at start and end, strongest halfway.
                // Example: strength 0.5 and pushedTime 1 give sin≈1 at 0.5 s, so 0.5 × 20 = 10 is
                // subtracted.
                currentSpeedVertical -= currentPushDistanceCloud * Mathf.Sin(3.14f * currentPushCloudTime / pushedTime) * speedVerticalMax;
            }

            // The acceleration volume follows vertical speed: 10 gives 0.5.
            if (currentSpeedVertical > 0 || currentSpeedHorizontal > 0)
            {
                AudioManager.instance.Play("Flying sound");
                AudioManager.instance.PlayWithVolume("Acceleration", currentSpeedVertical / speedVerticalMax);
            }
            else
            {
                AudioManager.instance.Stop("Flying sound");
                AudioManager.instance.Stop("Acceleration");
            }
        }

        private void ChangePowerOfFire()
        {
            ParticleSystem.MainModule fireMain = fire.main;
            // Grows by 2 per second while climbing until it passes 4; when not climbing it returns
            // to 1.
            if (currentSpeedVertical > 0 && sizeFire <= 4)
            {
                sizeFire += Time.fixedDeltaTime * 2;
            }

            if (currentSpeedVertical <= 0 && sizeFire >= 0.5f)
            {
                sizeFire = 1;
            }

            fireMain.startSizeMultiplier = sizeFire;
        }

        private void ChangePositionAfterPushEnemy()
        {
            // Progress is divided by the push duration: a 0.5 s push at 0.02 s steps advances 0.04
            // per step and ends after 25 steps. The flag then clears and acceleration resumes.
            currentPushEnemyTime += Time.fixedDeltaTime / pushEnemyTime;
            if (currentPushEnemyTime > 1)
            {
                currentPushEnemyTime = 1;
                isPushedEnemy = false;
            }
            // Moves along the straight line from where the hit happened to that point plus
            // pushVector.
            targetPositionAfterPush = Vector3.Lerp(startEnemyPushPosition, targetEnemyPosition, currentPushEnemyTime);
        }

        private void ChangePositionY()
        {
            // While landed the new y is the largest of the current y, the previous y, and both
            // moved by the vertical speed, so a downward speed cannot lower the balloon but
            // climbing lifts it off.
            if (inLand)
            {
                onUpdateBaloonPositionY = Mathf.Max(this.transform.position.y, this.transform.position.y + currentSpeedVertical * Time.fixedDeltaTime);
                onUpdateBaloonPositionY = Mathf.Max(onUpdateBaloonPositionY, previousPosition.y);
                onUpdateBaloonPositionY = Mathf.Max(onUpdateBaloonPositionY, previousPosition.y + currentSpeedVertical * Time.fixedDeltaTime);
            }
            else
            {
                onUpdateBaloonPositionY = this.transform.position.y + currentSpeedVertical * Time.fixedDeltaTime;
            }
        }

        private void MoveBaloonRigidBody()
        {
            // An enemy push overrides normal motion; when landed, a second move request back to
            // previousPosition follows the push target.
            if (isPushedEnemy)
            {
                ChangePositionAfterPushEnemy();
                baloonRigidbody.MovePosition(targetPositionAfterPush);
                if (inLand)
                {
                    baloonRigidbody.MovePosition(previousPosition);
                }
            }
            else if (!float.IsNaN(onUpdateBaloonPositionY))
            {
                // Moves forward by horizontal speed times the step, to the computed y, with z
                // fixed at 4.
                movePosition = new Vector3(this.transform.position.x + currentSpeedHorizontal * Time.fixedDeltaTime, onUpdateBaloonPositionY, 4);
                baloonRigidbody.MovePosition(movePosition);
            }
            // Recorded on every step from the current transform, lowered by
            // defaultCorrectionPreviousY.
            previousPosition = new Vector3(this.transform.position.x, this.transform.position.y + defaultCorrectionPreviousY, 4);
        }

        private void ResetVariablesEveryFrame()
        {
            // Clears the per-step targets so stale values do not carry into the next Move; while
            // landed the physics velocity is zeroed as well.
            targetPositionAfterPush = Vector3.zero;
            onUpdateBaloonPositionY = 0;
            if (inLand)
            {
                ResetVelocity();
            }
        }

        public void FreezeMovement(bool isFrozen)
        {
            // Kinematic bodies ignore forces; FinishState freezes the balloon on entry and
            // unfreezes it on exit.
            baloonRigidbody.isKinematic = isFrozen;
        }

        public void StartAnimationTakes(GameObject pickedObject, int spriteId, string soundName)
        {
            // Parents the picked object to the balloon and sends it to the artifact anchor's local
            // position.
            pickedObject.transform.parent = this.transform;
            pickedObject.GetComponent<Artifact>().EndPosition = artifactAnimator.transform.localPosition;
            pickedObject.GetComponent<Artifact>().StartMove();
            pickedObject.GetComponent<ParticleHint>().Hide();
            handAnimator.ResetTrigger("Stop");
            artifactAnimator.ResetTrigger("Stop");
            handAnimator.SetTrigger("Play");

            AudioManager.instance.Play("Hand");


            // The artifact animation and the pickup sound start at 1.1 s and deferred effects such
            // as healing run at 3.5 s; Restart's CancelInvoke drops pending calls.
            Invoke("TakeArtifact", 1.1f);
            Invoke("ParticlesPlay", 3.5f);
            StartCoroutine(AudioManager.instance.Play(soundName, 1.1f));
            // Shows only the sprite at spriteId, which must be a valid index into artifactSprites;
            // medkits use 1 and energy uses 2.
            foreach (var item in artifactSprites)
            {
                item.gameObject.SetActive(false);
            }
            artifactSprites[spriteId].gameObject.SetActive(true);
        }

        public void RotateBaloon()
        {
            wholeAnimator.Play("tornado_rotate");
        }

        public void Dead()
        {
            // Cuts the current NPC line, marks the flight failed, plays the death animation, shows
            // the GUI and hides the fire.
            QuestController.Instance.SkipCurrentSay();
            this.EventDetails.Fail();
            bodyAnimator.SetBool("IsDead", true);
            BaloonGUIControl.Instance.Show(true, false, true);
            ParticleSystem.MainModule fireMain = fire.main;
            fireMain.startSizeMultiplier = 0;
        }

        /// <summary>
        /// Clears motion and trigger flags only; health, position and onFinish are set by Restart
        /// and InitState.
        /// </summary>
        public void ResetStateBaloon()
        {
            currentSpeedHorizontal = 0;
            currentSpeedVertical = 0;
            currentPushDistanceCloud = 0;
            currentPushCloudTime = 0;
            currentPushEnemyTime = 0;
            isPushedDown = false;
            isPushedEnemy = false;
            inLand = false;
            downWind = false;
            againstWind = false;
            onSafePlace = false;
            abroadLevel = false;
        }

        public void ChangesAfterCollisionWithCloud(float pushDistance, float pushTime)
        {
            // A cloud push cancels any enemy push. The stronger of overlapping cloud pushes is
            // kept, the duration is replaced, and the running push timer keeps going.
            isPushedEnemy = false;
            isPushedDown = true;
            currentPushDistanceCloud = Mathf.Max(currentPushDistanceCloud, pushDistance);
            pushedTime = pushTime;
            EventDetails.AddOccasion(getOccasion(BaloonOcassion.Ocassions.WhiteCloud));
        }

        public void ChangesAfterCollisionWithEnemy(float pushTime, float damage, Vector3 pushVector)
        {
            // Starts a fresh push from the current position toward position plus pushVector over
            // pushTime seconds, stops forward speed and cancels any cloud push.
            pushEnemyTime = pushTime;
            isPushedEnemy = true;
            currentPushEnemyTime = 0;
            Vector3 pos = transform.position;
            startEnemyPushPosition = pos;
            isPushedDown = false;
            targetEnemyPosition = pos + pushVector;
            currentSpeedHorizontal = 0;
            // Damage is a percentage of full health: 25 removes 0.25 through Helth.
            Helth -= damage * 0.01f;
            this.EventDetails.AddOccasion(getOccasion(BaloonOcassion.Ocassions.Enemy));
        }

        //Меняется только горизонтальная составляющая скорости
        public void ChangesAfterCollisionWithWind(float speedInWind)
        {
            // speedInWind is a percentage. Below 100 the balloon drops to 10% of max (1.63) and
            // may only accelerate up to the wind cap, so 50 gives a cap of 8.15. From 100 upward
            // it sets a floor instead: 150 gives 48.899998 × 1.5 ≈ 73.35.
            if (speedInWind < 100)
            {
                currentSpeedHorizontal = speedHorizontalMax;
                currentSpeedInWind = speedHorizontalMax * speedInWind * 0.01f;
                currentSpeedHorizontal *= 0.1f;
                againstWind = true;
                this.EventDetails.AddOccasion(getOccasion(BaloonOcassion.Ocassions.WindBackWard));
            }
            else
            {
                currentSpeedInWind = 48.899998f * speedInWind * 0.01f;
                downWind = true;
                this.EventDetails.AddOccasion(getOccasion(BaloonOcassion.Ocassions.WindForward));
            }

            // A negative wind value makes the reduced speed negative too, and the negative cap
            // keeps it there, so the balloon moves backward.
            if (currentSpeedInWind < 0)
            {
                currentSpeedHorizontal *= -1;
            }
        }

        /// <summary>
        /// Clears the wind limits; SlowDownBaloon then restores full horizontal speed after 0.35 s.
        /// </summary>
        public void StartInvokeAfterWind()
        {
            againstWind = false;
            downWind = false;
            // Started by name so that BaloonOnLand can stop it with StopCoroutine.
            StartCoroutine("SlowDownBaloon");
        }

        IEnumerator SlowDownBaloon()
        {
            // Waits in real time, so Time.timeScale does not affect it.
            yield return new WaitForSecondsRealtime(0.35f);
            currentSpeedHorizontal = speedHorizontalMax;
        }

        public void TakePartOfArtefact(GameObject card)
        {
            EventDetails.AddOccasion(getOccasion(BaloonOcassion.Ocassions.Artifact));
            // Lowers the level's remaining Artifact count and saves before handing the card to the
            // quest controller.
            SaveController.Instance.DecreaseItemCountOnLevel("Artifact");
            SaveController.Instance.SaveObject();
            QuestController.Instance.AddArtifact(QuestController.ArtifactType.Four ,card);
        }

        public void RunTest(GameObject energy)
        {
            // Switches to TestState before the test runs; the callback reports the sensor
            // connection through whatever state is current, then starts MoveState.
            ChangeState(new TestState());
            EventDetails.AddOccasion(getOccasion(BaloonOcassion.Ocassions.Energy));
            TestController.Instance.TestByAvailableTestsByStage(passed =>
            {
                // A passed test restores full health; a failed one leaves health unchanged.
                if (passed)
                {
                    Helth = 1f;
                }

                currentState.OnSensorConnect();
                ChangeState(new MoveState());
                TestView.Instance.ShowTestView(false);
            });
            // The energy pickup uses sprite 2 and an empty sound name.
            StartAnimationTakes(energy, 2, "");
        }
        public void TakeMedKit(GameObject medKit, int helth)
        {
            // Healing waits for ParticlesPlay, 3.5 s after the pickup animation starts, and
            // applies only if the balloon is still alive by then. The amount is a percentage: 30
            // adds 0.3, capped at 1 by Helth.
            particlesActivate = new Action(() =>
            {
                if (Helth > 0)
                {
                    AudioManager.instance.Play("Healing animation");
                    for (int i = 0; i < healingEffects.Count; i++)
                    {
                        if (i == 0)
                        {
                            var effectObject = healingEffects[0].gameObject;
                            // The first effect also turns its object by 5 degrees in its
                            // completion callback.
                            healingEffects[0].PlayParticle(null, () => { effectObject.transform.Rotate(0, 0, 5); });
                        }
                        else
                        {
                            healingEffects[i].PlayParticle(null, null);
                        }
                    }
                    Helth += helth * 0.01f;
                }
            });

            EventDetails.AddOccasion(getOccasion(BaloonOcassion.Ocassions.Medcit));
            StartAnimationTakes(medKit, 1, "Aid Kit");
            // Running MedcitQuest quests are told at once, not after the delay.
            QuestController.Instance.ExecuteInRunningQuests<MedcitQuest>((quest) =>
            {
                quest.GetMedcit();
            });
        }

        public void BaloonOnLand()
        {
            // Ground-hit damage applies only away from checkpoints and within 0.8 of max speed,
            // that is above 15.5. At 16.0 the gap is 0.3, so the default 10% is taken.
            if (!onSafePlace && speedHorizontalMax - currentSpeedHorizontal < 0.8f)
            {
                AudioManager.instance.Play("Ground Hit");
                Helth -= damageOnGroundCollision * 0.01f;
                this.EventDetails.AddOccasion(getOccasion(BaloonOcassion.Ocassions.Land));
            }

            // Stops any pending wind recovery so it cannot restore full speed after landing, then
            // halts the balloon and clears every push and wind flag.
            StopCoroutine("SlowDownBaloon");
            currentSpeedHorizontal = 0;
            inLand = true;
            downWind = false;
            againstWind = false;
            isPushedDown = false;
            isPushedEnemy = false;
        }

        public void BaloonAbroadLevel()
        {
            // Does nothing once the finish has been reached.
            if (onFinish)
            {
                return;
            }
            abroadLevel = true;
            BaloonGUIControl.Instance.SetStateButtons(false);
            QuestController.ShutUpEveryoneNPC();
            QuestController.Instance.UnFreezeNpcs();
            // The restart runs from the speech callback; fullListening tells whether the line was
            // heard through.
            QuestController.GetNPC(IRA).Say(abroadSpeechesIds[0], fullListening => RestartAfterAbroadLevel(fullListening));
        }

        private void RestartAfterAbroadLevel(bool fullListening)
        {
            // Skips the restart if the balloon came back first (BaloonAfterAbroadLevel clears the
            // flag) or the line was cut short.
            if (!abroadLevel || !fullListening)
            {
                return;
            }

            Restart();
            BaloonGUIControl.Instance.SetStateButtons(true);
            QuestController.ShutUpEveryoneNPC();
            // The GUI restart function runs after the second line.
            QuestController.GetNPC(IRA).Say(abroadSpeechesIds[1], _ => BaloonGUIControl.Instance.RestartFunction());
        }

        private void CompleteIRASayQuest()
        {
            // Completes the NPC's current quest only when its type is Say.
            if (QuestController.GetNPC(IRA).Quest.Data.type == "Say")
            {
                QuestController.GetNPC(IRA).Quest.Complete();
            }
        }

        public void BaloonAfterAbroadLevel()
        {
            // Acts only if the balloon was flagged as outside; it then re-enables the buttons,
            // completes the pending Say quest and silences subtitles and NPCs.
            if (!abroadLevel)
            {
                return;
            }

            abroadLevel = false;
            BaloonGUIControl.Instance.SetStateButtons(true);
            CompleteIRASayQuest();
            SubtitlesBox.subtitlesBox.InterruptAndHideSubs();
            QuestController.ShutUpEveryoneNPC();
        }

        public void BaloonAfterLand()
        {
            inLand = false;
        }

        public void BaloonOnCheckPoint()
        {
            // Later landings cause no ground damage until ResetStateBaloon clears this.
            onSafePlace = true;
            this.EventDetails.AddOccasion(getOccasion(BaloonOcassion.Ocassions.CheckPoint));
        }

        public void OnStartPosition()
        {
            currentSpeedHorizontal = 0;
            isPushedDown = false;
            isPushedEnemy = false;

            // Starts as landed so the ground clamp holds the balloon until it climbs.
            inLand = true;
        }

        public void OnFinishPosition()
        {
            currentSpeedHorizontal = 0;
            isPushedDown = false;
            isPushedEnemy = false;

            // MoveState sees onFinish on its next update and switches to FinishState.
            this.onFinish = true;
        }

        public void ResetAnimations()
        {
            handAnimator.SetTrigger("Stop");
            artifactAnimator.SetTrigger("Stop");
        }

        public void ResetVelocity()
        {
            baloonRigidbody.velocity = Vector3.zero;
        }

        public void Restart()
        {
            bodyAnimator.SetBool("IsDead", false);
            // Cancels pending Invoke calls such as TakeArtifact and ParticlesPlay before the
            // reset.
            CancelInvoke();

            ResetStateBaloon();
            BaloonOnStartPlace();

            BaloonCameraController.instance.FindBaloon(false);
            // Sets full health through Helth, which also updates the indicator, then enters
            // InitState, which chains to ReadyState.
            Helth = 1;

            ChangeState(new InitState());
        }

        private void BaloonOnStartPlace()
        {
            this.transform.localPosition = initialPosition;
            // Uses the new world position so the landed clamp works from the start point, not from
            // the old flight position.
            previousPosition = this.transform.position;
        }

        private void TakeArtifact()
        {
            artifactAnimator.SetTrigger("Play");
        }

        public void ActivateShield(bool active = false)
        {
            // Shown when the level is immortal or when the caller asks for it.
            baloonShield.SetActive(LevelController.Instance.isImmortal || active);
        }

        public void ParticlesPlay()
        {
            // Runs the queued action at most once; later calls find it null.
            if (particlesActivate == null)
                return;

            particlesActivate();
            particlesActivate = null;
        }
    }
}
