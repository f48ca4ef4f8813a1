/*
 * Ordered set of projects from which the next one is chosen by position and stage.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ProjectsContainer : SerializableData
{
    [SerializeField] public List<ProjectWithPosition> items;

    /// <summary>
    /// After 2 completed projects at stage 5, this returns the project at position 3 only when its
    /// fromStage is 5 or lower, and null otherwise.
    /// </summary>
    public ProjectData GetCurrentProject(int completedProjects, int stage)
    {
        var index = items.FindIndex(project =>
            project.position == completedProjects + 1 && project.item != null && project.item.fromStage <= stage);
        if (index > -1)
            return items[index].item;
        else
            return null;
    }
}
