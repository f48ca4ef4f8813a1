using UnityEngine;

/// <summary>
/// Скрипт для описания поведения артефактов
/// </summary>
public class Artifact : MonoBehaviour
{
    private Vector3 startPosition = Vector3.zero;
    [HideInInspector]
    public Vector3 EndPosition = Vector3.zero;
    private float moveTime = 1.1f;
    private float currentMoveTime;

    /// <summary>
    /// Метод для запуска перемещения
    /// </summary>
    public void StartMove()
    {
        enabled = true;
        currentMoveTime = 0;
        startPosition = transform.localPosition;
    }

    /// <summary>
    /// Метод срабатывает каждый кадр
    /// </summary>
    private void Update()
    {
        // currentMoveTime is a 0..1 fraction; dividing by moveTime makes the move last 1.1
        // seconds.
        currentMoveTime += Time.deltaTime / moveTime;
        // After the last step the object is hidden and the script disables itself until StartMove
        // runs again.
        if (currentMoveTime > 1)
        {
            enabled = false;
            currentMoveTime = moveTime;
            gameObject.SetActive(false);
        }
        transform.localPosition = Vector3.Lerp(startPosition, EndPosition, currentMoveTime);
    }
}
