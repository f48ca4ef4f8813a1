/*
 * Keeps a row of page buttons in step with a horizontal scroll view that has five stops: 0, 0.25,
 * 0.5, 0.75 and 1.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuScroll : MonoBehaviour
{
    public ScrollRect scrollbar;
    public Button prevBut;
    public Button nextBut;
    public PageButton[] pageButs;
    /// <summary>
    /// Set while Move assigns the position, so that any CheckScrollBar call made during that
    /// assignment is ignored.
    /// </summary>
    bool _click;

    public void First()
    {
        Move(0);
    }

    public void Last()
    {
        Move(1);
    }

    public void Move(float val)
    {
        _click = true;
        CheckBut(val);
        scrollbar.horizontalNormalizedPosition = val;
        _click = false;
    }

    void Start()
    {
        First();
    }

    void CheckBut(float val)
    {
        foreach (var item in pageButs)
        {
            // Exact float equality, so a button is checked only when its value is exactly the
            // requested stop.
            item.isChecked = val == item.value;
        }
    }

    /// <summary>
    /// Maps the current position to a stop. For example, 0.6 falls in [0.49, 0.74) and checks the
    /// 0.5 button, while 0.995 checks the 1 button.
    /// </summary>
    public void CheckScrollBar()
    {
        if(_click) return;
        var position = scrollbar.horizontalNormalizedPosition;
        if(position>=0 && position<0.24f)
        {
            CheckBut(0);
        }
        if(position>=0.24f && position<0.49f)
        {
            CheckBut(0.25f);
        }
        if(position>=0.49f && position<0.74f)
        {
            CheckBut(0.5f);
        }
        if(position>=0.74f && position<0.99f)
        {
            CheckBut(0.75f);
        }
        if(position>=0.99f)
        {
            CheckBut(1);
        }        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
