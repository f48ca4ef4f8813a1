/*
 * Drives a single balloon through its flight. The current state object, set by ChangeState, gets
 * every physics step, and Move runs the fixed sequence of horizontal speed, flame size,
 * sensor-driven vertical speed and new position, then clears per-step values. Handlers for clouds,
 * enemies, wind, ground and checkpoints set flags and push parameters that later Move steps use.
 * Health changes go through the Helth setter, which updates the indicator and switches to
 * DeadState at zero. Sensor connect and disconnect events toggle the GUI, and flight time and try
 * counts are written to the level's saved progress.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

/// <summary>
/// Класс для контроля полетом воздушного шара
/// </summary>
public class AirBaloonController : MonoBehaviour
{
    [SerializeField]
    private Rigidbody baloonRigidbody;
    [SerializeField]
    private HelthIndikator helthIndicator;
    [SerializeField]
    private ParticleSystem fire;
    [SerializeField]
    private Animator bodyAnimator;
    [SerializeField]
    private Animator handAnimator;
    [SerializeField]
    private Animator artifactAnimator;
    [SerializeField]
    private Animator wholeAnimator;
    [SerializeField]
    private SpriteRenderer[] artifactSprites;
    [SerializeField]
    private GameObject baloonShield;
    [SerializeField]
    private List<ParticlesController> healingEffects;

    /// <summary>
    /// Set by an enemy hit; while true, MoveBaloonRigidBody follows the lerped push path instead of
    /// normal motion, and horizontal acceleration stops.
    /// </summary>
    private bool isPushedEnemy = false;
    /// <summary>
    /// Set by a cloud hit; it subtracts a sine-shaped push from vertical speed until pushedTime has
    /// passed.
    /// </summary>
    private bool isPushedDown = false;
    private bool againstWind = false;
    private bool downWind = false;
    /// <summary>
    /// True after landing or at the start position; while set, horizontal speed is not changed and
    /// the balloon cannot sink.
    /// </summary>
    private bool inLand = false;
    public bool abroadLevel = false;
    public bool onSafePlace = false;
    public bool onFinish = false;
    private Vector3 targetPositionAfterPush = Vector3.zero;
    private Vector3 startEnemyPushPosition = Vector3.zero;
    private Vector3 targetEnemyPosition = Vector3.zero;
    private readonly Vector3 initialPosition = new Vector3(-0.15f, 1.25f, 1);
    /// <summary>
    /// Last step's position lowered on y by defaultCorrectionPreviousY; it is a height floor on
    /// land and the hold point when pushed while landed.
    /// </summary>
    private Vector3 previousPosition = Vector3.zero;
    private Vector3 movePosition = Vector3.zero;

    private float helth = 1f;
    private float sizeFire = 0.5f;
    private const float speedVerticalMax = 20f;
    private const float speedHorizontalMax = 16.3f;
    private const float defaultCorrectionPreviousY = -0.2f;
    private const string IRA = "IRA";
    /// <summary>
    /// Percent of full health lost on a fast ground hit; the default 10 removes 0.1 health.
    /// </summary>
    [Tooltip("Урон здоровью при ударе об землю. %"), Range(0, 100)]
    [SerializeField]
    private float damageOnGroundCollision = 10f;

    public List<MongoDbData> CollectQuestData = new List<MongoDbData>();
    public float currentSpeedVertical = 2f;
    public float currentSpeedHorizontal = 0f;
    private float currentSpeedInWind = 0f;
    private float onUpdateBaloonPositionY = 0f;
    private float currentPushEnemyTime = 0f;
    private float currentPushCloudTime = 0f;
    private float pushEnemyTime = 0f;
    /// <summary>
    /// Length in seconds of a cloud push; each new cloud hit replaces it.
    /// </summary>
    private float pushedTime = 1f;
    private float currentPushDistanceCloud = 0f;
    public double defaultSensorCurrentValue;
    private Stopwatch flightTime;
    public static AirBaloonController instance { get; private set; }

    /// <summary>
    /// The first id is spoken on leaving the level and the second after the automatic restart.
    /// </summary>
    private readonly List<string> abroadSpeechesIds = new List<string>() { "arcade_speech_104", "arcade_speech_107" };

    public IAirBaloonState currentState;
    public IAirBaloonState previousState;
    public Action DisconnectSensor;
    /// <summary>
    /// Healing action queued by TakeMedKit and run once by ParticlesPlay.
    /// </summary>
    private System.Action particlesActivate;

    public readonly List<string> BODY_TAGS = new List<string> { "Baloon", "Baloon horizontal body" };
    public readonly string BALOON_TAG = "Baloon";

    /// <summary>
    /// Переменная, отвечающая за количество очков здоровья воздушного шара
    /// При изменении значения менятеся здоровье воздушного шара
    /// </summary>
    public float Helth
    {
        get
        {
            return helth;
        }
        set
        {
            // In immortal mode the new value is dropped, healing included, and only an occasion is
            // recorded.
            if (LevelController.Instance.isImmortal)
            {
                EventDetails.AddOccasion(getOccasion(BaloonOcassion.Ocassions.ImmortalWorks));
            }
            else
            {
                // Only a decrease plays the damage animation.
                if (value < helth)
                {
                    bodyAnimator.SetTrigger("Damage");
                }
                // The value is capped at 1 but may go negative until the check below. For example,
                // 0.05 - 0.1 gives -0.05, which is set to 0 and triggers death.
                helth = Mathf.Min(1f, value);
                helthIndicator.UpdateState(helth);
                if (helth <= 0f)
                {
                    helth = 0f;
                    ChangeState(new DeadState());
                }
            }
        }
    }
    public float Speed
    {
        get
        {
            // Fraction of top horizontal speed; 8.15 gives 0.5.
            return currentSpeedHorizontal / speedHorizontalMax;
        }
    }
    public double SensorCurrentValue
    {
        get
        {
            return SensorsController.sensorsController.CurrentSensor.CurrentValue;
        }
    }
    public BaloonEventDetails EventDetails { get; set; }

    /// <summary>
    /// Snapshots the current health and x, y position together with the occasion type.
    /// </summary>
    public BaloonOcassion getOccasion(BaloonOcassion.Ocassions type) => new BaloonOcassion(type, helth, transform.position.x, transform.position.y);

    private void Awake()
    {
        // Keeps the first instance; a later duplicate destroys its whole GameObject.
        if (instance == null)
            instance = this;
        else
            Destroy(gameObject);
    }

    private void Start()
    {
        SubscribingOnSensorConnector(true);
        ChangeState(new InitState());
    }

    public void SubscribingOnSensorConnector(bool state)
    {
        if (state)
        {
            ArcadeSensorConnector.Instance.SensorConnected += OnSensorConnect;
            ArcadeSensorConnector.Instance.SensorDisconnected += OnSensorDisconnect;
        }
        else
        {
            ArcadeSensorConnector.Instance.SensorConnected -= OnSensorConnect;
            ArcadeSensorConnector.Instance.SensorDisconnected -= OnSensorDisconnect;
        }
    }
    
    public void SubscribeOnlySensorIndicator(bool state)
    {
        // Passing false sets both events to null, which removes every handler, the controller's
        // own included; DeadState's Exit then resubscribes them.
        if (state)
        {
            // Assignment replaces the existing connected handlers. DeadState removes the
            // controller's handlers just before this call.
            ArcadeSensorConnector.Instance.SensorConnected = () => { SensorIndicator.Instance.SetConnected(true); };
            ArcadeSensorConnector.Instance.SensorDisconnected += () => { SensorIndicator.Instance.SetConnected(false); };
        }
        else
        {
            ArcadeSensorConnector.Instance.SensorConnected = null;
            ArcadeSensorConnector.Instance.SensorDisconnected = null;
        }
    }

    public void OnSensorConnect()
    {
        // Connected again, so no switch to SensorDisconnectState is left pending.
        DisconnectSensor = null;
        BaloonGuiState(true);
    }
    public void OnSensorDisconnect()
    {
        // This only stores the switch; the state changes when a caller invokes DisconnectSensor.
        DisconnectSensor = () => ChangeState(new SensorDisconnectState());
        BaloonGuiState(false);
    }

    public void BaloonGuiState(bool state){
        SensorIndicator.Instance.SetConnected(state);
        // Play is enabled only when the sensor is connected and the balloon still has health.
        BaloonGUIControl.Instance.SetButtonPlay(state && Helth > 0);
    }

    public void ChangeState(IAirBaloonState newState)
    {
        // On the first call there is no state, so no Exit runs. The old state is kept in
        // previousState before the new one enters.
        currentState?.Exit();
        previousState = currentState;
        currentState = newState;
        currentState.Enter();
    }

    private void Update()
    {
        SceneSensorConnector.instance.CheckSensor();
    }

    private void FixedUpdate()
    {
        // All per-step behaviour lives in the current state, which Start sets to InitState before
        // the first physics step.
        currentState.OnUpdateAirBaloonController();
    }

    public void StartRecordingFlightTime()
    {
        if (flightTime == null)
        {
            // The first call creates and starts the stopwatch; later calls resume it, so paused
            // intervals are not counted.
            flightTime = Stopwatch.StartNew();
        }
        else
        {
            flightTime.Start();
        }
    }

    public void StopRecordingFlightTime(bool restart = false)
    {
        if(restart)
        {
            // Dropping the stopwatch makes the next StartRecordingFlightTime start from zero.
            flightTime = null;
        }
        else
        {
            flightTime.Stop();
        }
    }

    public void AddRecordFlightTimeToSave()
    {
        // Format h:m:ss.ff, for example 0:1:05.30 for 65.3 seconds.
        string timeFlied = flightTime.Elapsed.ToString(@"h\:m\:ss\.ff");
        // The level's saved progress keeps the best time as a string in its type field; empty
        // means no time is stored yet.
        string timeBefore = SaveController.Instance.LevelProgress(LevelController.Instance.Level._id).type;
        // Shows the better of the stored best and this flight. With a best of 0:1:00.00 and this
        // flight at 0:1:05.30, the stored best is shown next to this flight's time.
        BaloonGUIControl.Instance.ShowTimeFlight(true, timeBefore == "" ? timeFlied : flightTime.Elapsed > TimeSpan.Parse(timeBefore) ? timeBefore : timeFlied,
            timeFlied);
        SerializableItemCollectData itemCollectData = SaveController.Instance.LevelProgress(LevelController.Instance.Level._id);
        // Stores this flight only if no time is stored or it is strictly faster.
        if (String.IsNullOrEmpty(itemCollectData.type) || TimeSpan.Parse(itemCollectData.type) > TimeSpan.Parse(timeFlied))
        {
            itemCollectData.type = timeFlied;
        }
        SaveController.Instance.SaveObject();
        SettingsController.Instance.SaveObject();
    }

    public void IncreaseTryFlightValue()
    {
        // The progress version field counts flight attempts, and LevelSelectGUI shows it as tries.
        SaveController.Instance.LevelProgress(LevelController.Instance.Level._id).version++;
    }

    /// <summary>
    /// Speeds must be final before ChangePositionY and MoveBaloonRigidBody use them, and the reset
    /// must come after the move. The flame reads the previous step's vertical speed, because
    /// ChangeVerticalSpeed runs after it.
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
        baloonRigidbody.detectCollisions = state;
    }

    private void ChangeHorizontalSpeed()
    {
        // On land, horizontal speed stays where BaloonOnLand or OnStartPosition left it, which is
        // 0.
        if (!inLand)
        {
            if (!isPushedEnemy)
            {
                // Accelerates by 10 per second up to 16.3; from 0 it reaches top speed in about
                // 1.63 seconds.
                currentSpeedHorizontal = Mathf.Min(speedHorizontalMax, currentSpeedHorizontal + 10f * Time.fixedDeltaTime);
            }
            if (againstWind)
            {
                // Against the wind the speed is capped at the wind speed, for example 8.15 for a
                // setting of 50.
                currentSpeedHorizontal = Mathf.Min(currentSpeedInWind, currentSpeedHorizontal);
            }
            if (downWind)
            {
                // With the wind, the speed is raised to at least the wind speed.
                currentSpeedHorizontal = Mathf.Max(currentSpeedInWind, currentSpeedHorizontal);
            }
        }
    }

    private void ChangeVerticalSpeed()
    {
        // Read again from the sensor connector on every step, so the cloud push subtracted below
        // never builds up across steps.
        currentSpeedVertical = ArcadeSensorConnector.Instance.CurrentSpeed(speedVerticalMax);

        if (isPushedDown)
        {
            currentPushCloudTime += Time.deltaTime;
            // After pushedTime the push ends and its distance resets, so the next cloud starts
            // from zero.
            if(currentPushCloudTime > pushedTime)
            {
                currentPushCloudTime = 0;
                isPushedDown = false;
                currentPushDistanceCloud = 0f;
            }
            // The push follows half a sine wave over pushedTime. With distance 0.5, halfway
            // through it removes about 0.5 * 1 * 20 = 10 from vertical speed, and it falls to near
            // 0 at both ends.
            currentSpeedVertical -= currentPushDistanceCloud * Mathf.Sin(3.14f * currentPushCloudTime / pushedTime) * speedVerticalMax;
        }

        // Flying sounds play whenever the balloon rises or moves forward; the acceleration volume
        // is vertical speed as a fraction of 20.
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
        var main = fire.main;
        // While rising, the flame grows by 2 per second until it passes 4; once vertical speed is
        // not positive, it drops back to 1.
        if (currentSpeedVertical > 0 && sizeFire <= 4)
        {
            sizeFire += Time.fixedDeltaTime * 2;
        }
        if (currentSpeedVertical <= 0 && sizeFire >= 0.5)
        {
            sizeFire = 1;
        }
        main.startSizeMultiplier = sizeFire;
    }

    private void ChangePositionAfterPushEnemy()
    {
        // Progress goes from 0 to 1 over pushEnemyTime seconds. A 0.5 s push with 0.02 s steps
        // advances 0.04 per step; a zero push time gives infinity, which clamps to 1 and ends the
        // push in one step.
        currentPushEnemyTime += Time.fixedDeltaTime / pushEnemyTime;
        if (currentPushEnemyTime > 1)
        {
            currentPushEnemyTime = 1;
            isPushedEnemy = false;
        }
        // Moves along the line from the hit position to the hit position plus pushVector.
        targetPositionAfterPush = Vector3.Lerp(startEnemyPushPosition, targetEnemyPosition, currentPushEnemyTime);
    }

    private void ChangePositionY()
    {
        if (inLand)
        {
            // On land the height can only rise. It takes the largest of the current y, the current
            // y plus this step's climb, and the values based on the previous floor.
            onUpdateBaloonPositionY = Mathf.Max(transform.position.y, transform.position.y + currentSpeedVertical * Time.fixedDeltaTime);
            onUpdateBaloonPositionY = Mathf.Max(onUpdateBaloonPositionY, previousPosition.y);
            onUpdateBaloonPositionY = Mathf.Max(onUpdateBaloonPositionY, previousPosition.y + currentSpeedVertical * Time.fixedDeltaTime);
            return;
        }
        else
        {
            // In the air the height follows vertical speed; 5 per second over a 0.02 s step climbs
            // 0.1.
            onUpdateBaloonPositionY = transform.position.y + currentSpeedVertical * Time.fixedDeltaTime;
        }
    }

    private void MoveBaloonRigidBody()
    {
        if (isPushedEnemy)
        {
            ChangePositionAfterPushEnemy();
            baloonRigidbody.MovePosition(targetPositionAfterPush);
            if (inLand)
            {
                // A second MovePosition in the same step replaces the first, so a landed balloon
                // is held at the previous position.
                baloonRigidbody.MovePosition(previousPosition);
            }
        }
        else
        if (!double.IsNaN(onUpdateBaloonPositionY))
        {
            // x advances by horizontal speed for one step, and z is fixed at 4.
            movePosition = new Vector3(transform.position.x + currentSpeedHorizontal * Time.fixedDeltaTime,
                onUpdateBaloonPositionY,
                4f); 
            baloonRigidbody.MovePosition(movePosition);
        }
        previousPosition = new Vector3(transform.position.x, transform.position.y + defaultCorrectionPreviousY, 4f);
    }

    private void ResetVariablesEveryFrame()
    {
        targetPositionAfterPush = Vector3.zero;
        // Both values are cleared after the move and worked out again by the next Move.
        onUpdateBaloonPositionY = 0;
        if (inLand)
        {
            // A landed balloon loses any physics velocity on every step.
            ResetVelocity();
        }
    }

    public void Collibrating()
    {
        StartCoroutine(Collibrate());
    }

    private IEnumerator Collibrate()
    {
        // The inner waits end with IsStarted set to true, which ends this loop. If IsStarted is
        // already true, nothing happens.
        while (!LevelController.Instance.IsStarted)
        {
            // Polls every 0.5 s until the connector exists and the sensor reports a number.
            while ((ArcadeSensorConnector.Instance == null || double.IsNaN(SensorsController.sensorsController.CurrentSensor.CurrentValue)))
            {
                yield return new WaitForSeconds(.5f);
            }

            if (SensorsController.sensorsController.CurrentSensor.IsConnected)
            {
                SensorIndicator.Instance.SetConnected(true);
            }

            // Then recalibrates every 0.5 s until the reading reaches the connector's sensitivity
            // threshold.
            while (SensorsController.sensorsController.CurrentSensor.CurrentValue < ArcadeSensorConnector.Instance.SensorSensitity)
            {
                yield return new WaitForSeconds(.5f);
                SceneSensorConnector.instance.Collibrate();
            }
            
            LevelController.Instance.IsStarted = true;
        }
    }

    public void FreezeMovement(bool b)
    {
        baloonRigidbody.isKinematic = b;
    }

    #region animation takes
    public void StartAnimationTakes(GameObject obj, int spriteId, string soundName)
    {
        // The picked object becomes a child of the balloon and moves toward the artifact
        // animator's local position.
        obj.transform.parent = transform;
        obj.GetComponent<Artifact>().EndPosition = artifactAnimator.transform.localPosition;
        obj.GetComponent<Artifact>().StartMove();
        obj.GetComponent<ParticleHint>().Hide();

        handAnimator.ResetTrigger("Stop");
        artifactAnimator.ResetTrigger("Stop");

        handAnimator.SetTrigger("Play");
        AudioManager.instance.Play("Hand");
        // The hand animates now, the artifact animation starts at 1.1 s and the queued particles
        // run at 3.5 s; Restart's CancelInvoke stops these pending calls.
        Invoke("TakeArtifact", 1.1f);
        Invoke("ParticlesPlay", 3.5f);

        StartCoroutine(AudioManager.instance.Play(soundName, 1.1f));

        // Hides every artifact sprite, then shows the one at spriteId; RunTest passes 2 and
        // TakeMedKit passes 1.
        foreach (var artifact in artifactSprites)
        {
            artifact.gameObject.SetActive(false);
        }
        artifactSprites[spriteId].gameObject.SetActive(true);
    }
    public void RotateBaloon()
    {
        wholeAnimator.Play("tornado_rotate");
    }
    #endregion

    public void Dead()
    {
        QuestController.Instance.SkipCurrentSay();
        EventDetails.Fail();
        bodyAnimator.SetBool("IsDead", true);
        BaloonGUIControl.Instance.Show(true, false, true);
        
        var main = fire.main;
        main.startSizeMultiplier = 0;
    }

    public void ResetStateBaloon()
    {
        currentSpeedHorizontal = 0f;
        currentSpeedVertical = 0f;
        currentPushDistanceCloud = 0f;
        currentPushCloudTime = 0f;
        currentPushEnemyTime = 0f;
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
        // A cloud cancels any enemy push. The larger of the current and the new push distance is
        // kept, and the duration is always replaced.
        isPushedEnemy = false;
        isPushedDown = true;
        currentPushDistanceCloud = Mathf.Max(currentPushDistanceCloud, pushDistance);
        pushedTime = pushTime;
        EventDetails.AddOccasion(getOccasion(BaloonOcassion.Ocassions.WhiteCloud));
    }

    public void ChangesAfterCollisionWithEnemy(float pushTime, float damage, Vector3 pushVector)
    {
        // Starts a new push from the current position, cancels any cloud push and stops forward
        // motion.
        pushEnemyTime = pushTime;
        isPushedEnemy = true;
        currentPushEnemyTime = 0;
        var position = transform.position;
        startEnemyPushPosition = position;
        isPushedDown = false;
        targetEnemyPosition = position + pushVector;
        currentSpeedHorizontal = 0;
        // each % of helth per damage points
        Helth -= damage * .01f;
        EventDetails.AddOccasion(getOccasion(BaloonOcassion.Ocassions.Enemy));
    }

    public void ChangesAfterCollisionWithWind(float speedInWind)
    {
        // Values under 100 are headwinds given as a percent of top speed; 100 and above are
        // tailwinds.
        if (speedInWind < 100f)
        {
            // back violent wind
            currentSpeedHorizontal = speedHorizontalMax;
            // A setting of 50 gives a cap of 8.15, and speed restarts at 1.63 below it.
            currentSpeedInWind = speedHorizontalMax * speedInWind * .01f;

            currentSpeedHorizontal *= .1f;
            againstWind = true;
            EventDetails.AddOccasion(getOccasion(BaloonOcassion.Ocassions.WindBackWard));
        }
        else
        {
            // forward violent wind
            currentSpeedInWind = speedHorizontalMax * 3f * speedInWind * .01f;
            // A setting of 150 gives a minimum speed of 16.3 * 3 * 1.5 = 73.35 for as long as
            // downWind holds.
            downWind = true;
            EventDetails.AddOccasion(getOccasion(BaloonOcassion.Ocassions.WindForward));
        }
        // A negative setting gives a negative wind speed and reverses the current horizontal
        // speed.
        if (currentSpeedInWind < 0)
        {
            currentSpeedHorizontal *= -1f;
        }
    }

    public void StartInvokeAfterWind()
    {
        // Leaving the wind clears both limits; full speed comes back after 0.35 real seconds
        // unless the balloon lands first.
        againstWind = false;
        downWind = false;
        // Started by name so BaloonOnLand can stop it by name.
        StartCoroutine("SlowDownBaloon");
    }

    private IEnumerator SlowDownBaloon()
    {
        // A realtime wait, so it still runs out when timeScale is 0.
        yield return new WaitForSecondsRealtime(0.35f);
        currentSpeedHorizontal = speedHorizontalMax;
    }

    public void TakePartOfArtefact(GameObject card)
    {
        EventDetails.AddOccasion(getOccasion(BaloonOcassion.Ocassions.Artifact));
        QuestController.Instance.AddArtifact(QuestController.ArtifactType.Four, card);
    }

    public void RunTest(GameObject energy)
    {
        // The test runs in TestState. Its callback restores full health on a pass, then unfreezes
        // the game and returns to MoveState in either case.
        ChangeState(new TestState());
        EventDetails.AddOccasion(getOccasion(BaloonOcassion.Ocassions.Energy));
        TestController.Instance.TestByAvailableTestsByStage(
            (passed) => {
                if (passed)
                {
                    Helth = 1f;
                }
                SceneSensorConnector.instance.FreezeGame(false);
                ChangeState(new MoveState());
                TestView.Instance.ShowTestView(false);
            });

        StartAnimationTakes(energy, 2, "");
    }

    public void TakeMedKit(GameObject medKit, int helth)
    {
        particlesActivate = () => {
            // Skipped if the balloon died during the 3.5 s delay.
            if (Helth <= 0)
                return;

            AudioManager.instance.Play("Healing animation");
            for (int i = 0; i < healingEffects.Count; i++)
            {
                if (i == 0)
                {
                    GameObject go = healingEffects[i].gameObject;
                    // Only the first effect gets a callback, which turns its object 5 degrees on
                    // z.
                    healingEffects[i].PlayParticle(null, () => {
                        go.transform.Rotate(0, 0, 5f);
                    });
                }
                else
                    healingEffects[i].PlayParticle();
            }

            // A percent heal capped at 1 by the setter; 30 adds 0.3.
            Helth += (float)helth * .01f;
        };
        EventDetails.AddOccasion(getOccasion(BaloonOcassion.Ocassions.Medcit));
        StartAnimationTakes(medKit, 1, "Aid Kit");
        QuestController.Instance.ExecuteInRunningQuestsByT<MedcitQuest>((quest) => quest.GetMedcit());
    }

    public void BaloonOnLand()
    {
        // Damage applies only when arriving near top speed (above 15.5) outside a checkpoint. At
        // 16.0, the default 10% removes 0.1 health.
        if (!onSafePlace && speedHorizontalMax - currentSpeedHorizontal < 0.8f)
        {
            AudioManager.instance.Play("Ground Hit");
            Helth -= damageOnGroundCollision * .01f;
            EventDetails.AddOccasion(getOccasion(BaloonOcassion.Ocassions.Land));
        }
        // Stops a pending speed restore so the landed speed stays 0.
        StopCoroutine("SlowDownBaloon");

        currentSpeedHorizontal = 0f;
        inLand = true;
        downWind = false;
        againstWind = false;
        isPushedDown = false;
        isPushedEnemy = false;
    }

    public void BaloonAbroadLevel()
    {
        abroadLevel = true;
        BaloonGUIControl.Instance.SetStateButtons(false);
        QuestController.ShutEveryone();
        QuestController.DisableAllFrozen();
        QuestController.NPCs[IRA].Say(abroadSpeechesIds[0]);

        // Stopping and then starting by name keeps a single pending restart.
        StopCoroutine("RestartAfterAbroadLevel");
        StartCoroutine("RestartAfterAbroadLevel");
    }
    IEnumerator RestartAfterAbroadLevel()
    {
        // Waits on the speech cache for the first speech id, then waits that entry's Length in
        // real seconds.
        yield return new CustomWaitForBoolean(() => !SpeechCashe.speechCashe._cashe.ContainsKey(abroadSpeechesIds[0]));
        yield return new WaitForSecondsRealtime(SpeechCashe.speechCashe._cashe[abroadSpeechesIds[0]].Length);

        // BaloonAfterAbroadLevel clears abroadLevel, which cancels the automatic restart.
        if (!abroadLevel)
            yield break;

        Restart();
        BaloonGUIControl.Instance.SetStateButtons(true);
        QuestController.DisableAllFrozen();
        QuestController.ShutEveryone();
        QuestController.NPCs[IRA].Say(abroadSpeechesIds[1], () =>
        {
            BaloonGUIControl.Instance.RestartFunction();
        });
    }

    private void CompleteIRASayQuest()
    {
        // Completes IRA's quest only when its data type is Say.
        if (QuestController.NPCs[IRA].Quest.Data.type == "Say")
            QuestController.NPCs[IRA].Quest.Complete();
    }

    public void BaloonAfterAbroadLevel()
    {
        abroadLevel = false;
        BaloonGUIControl.Instance.SetStateButtons(true);
        CompleteIRASayQuest();
        QuestController.ShutEveryone();
    }

    public void BaloonAfterLand()
    {
        inLand = false;
    }

    public void BaloonOnCheckPoint()
    {
        onSafePlace = true;
        EventDetails.AddOccasion(getOccasion(BaloonOcassion.Ocassions.CheckPoint));
    }

    /// <summary>
    /// The start position counts as land, so height can only rise until BaloonAfterLand clears the
    /// flag.
    /// </summary>
    public void OnStartPosition()
    {
        currentSpeedHorizontal = 0f;
        isPushedDown = false;
        isPushedEnemy = false;
        inLand = true;
    }

    public void OnFinishPosition()
    {
        currentSpeedHorizontal = 0f;
        isPushedDown = false;
        isPushedEnemy = false;
        onFinish = true;
    }

    /// <summary>
    /// сброс анимации рук и мешка
    /// </summary>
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
        // Clears death, cancels pending invoked animation steps, resets flags and position, and
        // returns to InitState at normal time scale. Helth = 1 goes through the setter, so in
        // immortal mode it only records an occasion.
        bodyAnimator.SetBool("IsDead", false);
        CancelInvoke();
        ResetStateBaloon();
        BaloonOnStartPlace();
        BaloonCameraController.instance.FindBaloon(false);
        Helth = 1f;
        Time.timeScale = 1f;
        ChangeState(new InitState());
    }

    private void BaloonOnStartPlace()
    {
        // Sets the local position; previousPosition copies the resulting world position without
        // the 0.2 lowering used in flight.
        transform.localPosition = initialPosition;
        previousPosition = transform.position;
    }

    private void TakeArtifact()
    {
        artifactAnimator.SetTrigger("Play");
    }

    public void ActivateShield(bool active = false)
    {
        // The shield shows if immortal mode is on or active is true.
        baloonShield.SetActive(LevelController.Instance.isImmortal | active);
    }

    public void ParticlesPlay()
    {
        // Runs the queued healing once; later calls without a new medkit do nothing.
        if (particlesActivate == null)
            return;

        particlesActivate();
        particlesActivate = null;
    }
}
