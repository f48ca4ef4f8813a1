/*
 * Adds a tooltip that reports the object's hashtag to the favourite markup.
 */
using UnityEngine;
using Scripts.CL.UI;

public class DesktopCustomMarkupGUI : CustomMarkupGUI
{
    [SerializeField] protected DelegateToolTipHolder tagToolTip;

    protected override void SetMarkupObjects()
    {
        base.SetMarkupObjects();
        // The delegate calls GetHashTag each time it runs. It returns one label when there is no
        // tag, and another followed by the quoted tag otherwise.
        tagToolTip.LinkToolTip(() =>
        {
            var (isExists, tag) = GetHashTag();
            return !isExists || string.IsNullOrEmpty(tag) ? LanguageControl.languagecontrol.GetbyIndex("interface_label_898")
                    : LanguageControl.languagecontrol.GetbyIndex("interface_label_899")+ $@" ""{tag}""";
        });
    }
}
