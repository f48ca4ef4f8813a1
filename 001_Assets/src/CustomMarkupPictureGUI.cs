/*
 * Logo picture element that links its CustomMarkupGUI to LogoId after each non-null SetData;
 * subclasses define how tags are edited.
 */
using UnityEngine;

public abstract class CustomMarkupPictureGUI : LessonLogoGUI
{
    [SerializeField] protected CustomMarkupGUI customMarkupGUI;

    public override void SetData(object data)
    {
        base.SetData(data);
        
        if (data == null)
        {
            return;
        }

        customMarkupGUI.SetData(LogoId);
    }

    public abstract void SetTag();
}
