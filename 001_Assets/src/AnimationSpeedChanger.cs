/*
 * Picks one random Animator playback speed between speedMin and speedMax when the object starts
 * and applies it once; the Animator must be on the same object.
 */
using UnityEngine;
/// <summary>
/// Задаёт случайную скорость анимации.
/// </summary>
public class AnimationSpeedChanger : MonoBehaviour
{
    #region Settings
    [Header("Настройки")]
    [Tooltip("Минимальная скорость анимации")]
    [Range(0, 10)]
    [SerializeField] private float speedMin = 0.5f;
    [Tooltip("Максимальная скорость анимации")]
    [Range(0, 10)]
    [SerializeField] private float speedMax = 2f;

    #endregion

    private float thisSpeed = 1;

    private void Start()
    {
        thisSpeed = UnityEngine.Random.Range(speedMin, speedMax);
        GetComponent<Animator>().speed = thisSpeed;
    }
}
