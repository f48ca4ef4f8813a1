/*
 * A main-menu control with a shorter idle-speech list that is blocked only by the authors box.
 * Start reassigns MainControl.mainControl after base.Start, so instance resolves to this type.
 */
using System.Collections.Generic;
using UnityEngine;

public class JapanSchoolMainControl : NaurashaMainControl
{
    public static new JapanSchoolMainControl instance => MainControl.mainControl as JapanSchoolMainControl;
    
    protected override bool isBlockedByOtherWindow => autorsBox.activeSelf;
    
    private readonly List<string> idleSpeechesJapan = new()
    {
        "common_speech_1",
        "interface_10", 
        "common_speech_4",
        "interface_6",
        "interface_17"
    };
    
    protected override List<string> IdleSpeeches => idleSpeechesJapan;
    
    protected override void Start()
    {
        base.Start();
        MainControl.mainControl = this;
    }

}
