/*
 * Project image that loads "image/items\<id>.png", adding the extension that ProjectItem paths
 * lack.
 */
using UnityEngine;

public class ProjectResultImage: ProjectImage
{
	protected override string GetPath(string id)
    {
        return "image/items" + SLASH_WIN + id + ".png";
    }
}
