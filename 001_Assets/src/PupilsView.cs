/*
 * View of the pupil list. Its first view element serves as the current pupil card, and its data is
 * read as PupilInClassData. An update replaces the matching entry with a copy, and the list is
 * rebuilt on hide only if the card reports changes.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Newtonsoft.Json;

public class PupilsView : ClassesView
{
    public PupilInfoGui CurrentPupilShow => ViewElements[0] as PupilInfoGui;
    
    public List<PupilInClassData> AvailablePupils => DataElements?.Cast<PupilInClassData>().ToList();

    public override void HideClasses()
    {
        if (CurrentPupilShow.HasUpdate)
        {
            RebuildView();
        }

        base.HideClasses();
    }

    public void UpdateCurrentData(PupilInClassData updateData)
    {
        var indexIntView = DataElements.Cast<PupilInClassData>().ToList()
            .FindIndex(data => data.ID == updateData.ID);

        // If the pupil is missing from the list, the error is only logged and nothing changes.
        if (indexIntView < 0)
        {
            Debug.LogError("Not found pupil in dataElements after update this pupil: " + updateData.ID);
            return;
        }

        DataElements[indexIntView] = new PupilInClassData(updateData);
    }
    
    /// <summary>
    /// Assigning the list to its own property rebuilds the view.
    /// </summary>
    private void RebuildView() => DataElements = DataElements;
}
