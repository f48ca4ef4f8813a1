/*
 * Laboratory entry that opens only DLC studies. DLC entries go to OpenDLCStudy with the given mode
 * and progress check; any other tab type throws ArgumentOutOfRangeException.
 */
using System;
using Assets.Scripts.CL;

namespace CL.Studies
{
    public class StudyUnitGUIAtLaboratory : StudyUnitGUIAtEnterWindow
    {
        protected override void ProcessData(CanvasMode mode, bool withProgressCheck)
        {
            if(data.TabType == StudiesTabEntryData.StudyTabType.DLC)
            {
                OpenDLCStudy(mode, withProgressCheck);
            }
            else
            { 
                throw new ArgumentOutOfRangeException(); 
            }
        }
    }
}
