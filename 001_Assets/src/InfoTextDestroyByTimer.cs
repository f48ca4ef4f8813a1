/*
 * Shows a TextMeshPro text and destroys its own GameObject delayTimeBeforeFracture seconds after
 * Start, 3 by default; Text reads and writes the wrapped component directly.
 */
using System.Collections;
using TMPro;
using UnityEngine;

/// <summary>
/// Contains text with information and destroys itself over time
/// </summary>
public class InfoTextDestroyByTimer : 
    MonoBehaviour
{
    public string Text { get { return text.text; } set { text.text = value; } }
    [SerializeField]
    private float delayTimeBeforeFracture = 3f;
    [SerializeField]
    private TMP_Text text;

    private void Start()
    {
        StartCoroutine(TimerToDestroy());
    }

    private IEnumerator TimerToDestroy()
    { 
        // WaitForSeconds uses scaled time, so a time scale of 0 keeps the text on screen.
        yield return new WaitForSeconds(delayTimeBeforeFracture);
        Destroy(gameObject);
    }

}
