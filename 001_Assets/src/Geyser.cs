/*
 * Cycles a geyser between idle and eruption using Invoke timers. Start caches the Animator and
 * Collider and enters the idle state. Each idle state schedules an eruption after a random idle
 * time, and each eruption schedules the return to idle after a random fountain time. The collider
 * is on only during eruptions and is switched on 0.1 s after the animation flag is set. Configure
 * can replace both random ranges with fixed times read from text.
 */
using System.Globalization;
using UnityEngine;


/// <summary>
/// Класс обработки поведения гейзера
/// </summary>
public class Geyser : MonoBehaviour, IConfigurable
{
    #region Settings
    [Header("Настройки")]
    [Tooltip("На сколько шар будет отброшен вверх")]
    [Range(0, 20)]
    [SerializeField] private float pushDistance = 5f;
    [Tooltip("Время отталкивания")]
    [Range(0, 2)]
    [SerializeField] private float pushTime = 1f;
    [Tooltip("Урон здоровью шара при столкновении")]
    [Range(0, 100)]
    [SerializeField] private float damageToHelth = 10f;

    [SerializeField]
    [Tooltip("Минимальное время спокойствия, сек")]
    [Range(0, 60)]
    private float idleTimeMin = 10f;
    [SerializeField]
    [Tooltip("Максимальное время спокойствия, сек")]
    [Range(0, 60)]
    private float idleTimeMax = 20f;

    [SerializeField]
    [Tooltip("Минимальное время извержения, сек")]
    [Range(1, 60)]
    private float FountainTimeMin = 5f;
    [SerializeField]
    [Tooltip("Максимальное время извержения, сек")]
    [Range(1, 60)]
    private float FountainTimeMax = 10f;

    /// <summary>
    /// Splits the idle time from the eruption time in the config text.
    /// </summary>
    private const char COFIG_DIVIDER = '-';

    public float PushDistance => pushDistance;
    public float PushTime => pushTime;
    public float DamageToHelth => damageToHelth;

    #endregion
    #region Components

    private Animator thisAnimator;
    private Collider thisCollider;
    #endregion
    
    private void Start()
    {
        thisAnimator = GetComponent<Animator>();
        thisCollider = GetComponent<Collider>();
        
        SetSmall();
    }

    private void SetBig()
    {
        // Invoke finds methods by their string name, so these names must match the method names
        // exactly.
        Invoke("SetSmall", UnityEngine.Random.Range(FountainTimeMin, FountainTimeMax));
        Invoke("EnableCollider", 0.1f);
        thisAnimator.SetBool("Play", true);
    }

    private void EnableCollider()
    {
        thisCollider.enabled = true;
    }

    private void SetSmall()
    {
        Invoke("SetBig", UnityEngine.Random.Range(idleTimeMin, idleTimeMax));
        thisAnimator.SetBool("Play", false);
        thisCollider.enabled = false;
    }

    public void Configure(string config)
    {
        // "12-4" gives 12 s idle and 4 s eruption, and "12" alone fixes only the idle time.
        // Because '-' is the divider, negative values can't be written. A timer that is already
        // scheduled keeps its old delay.
        var configParts = config.Split(COFIG_DIVIDER);
        // float.Parse uses the invariant culture here, like ObjectMovement.
        var time = float.Parse(configParts[0], CultureInfo.InvariantCulture);
        idleTimeMin = time;
        idleTimeMax = time;

        if (configParts.Length < 2)
            return;
        time = float.Parse(configParts[1], CultureInfo.InvariantCulture);
        FountainTimeMin = time;
        FountainTimeMax = time;
    }

    public void Reset()
    {
    }
}
