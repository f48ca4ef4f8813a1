/*
 * Shows a "+score" label placed at the start position, with its auto-size bounds set from the
 * start text size.
 */
using UnityEngine;
using UnityEngine.UI;

public class Score : MonoBehaviour
{
    [SerializeField] private Text numbers;
    
    [SerializeField] private Vector2 start;
    [SerializeField] private Vector2 end;
    [SerializeField] private float animTime;

    [SerializeField] private int textSizeStart;
    [SerializeField] private int textSizeEnd;

    private float _animStartTime;
    
    private const string PREFIX = "+";

    void Start()
    {
        
    }
    

    public void Show(int score)
    {
        _animStartTime = Time.time;
        numbers.gameObject.SetActive(true);
         numbers.text = PREFIX + score;
         numbers.rectTransform.anchoredPosition = start;
         numbers.resizeTextMaxSize = textSizeStart;
         // Integer division halves the size, rounding down; for example, 25 gives a minimum of 12.
         numbers.resizeTextMinSize = textSizeStart / 2;
    }

    private void Hide()
    {
        numbers.gameObject.SetActive(false);
    }
}
