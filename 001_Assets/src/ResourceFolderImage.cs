/*
 * Picture loaded by id from a folder, with the level's location as the default id.
 */
using UnityEngine;
using UnityEngine.UI;

public class ResourceFolderImage : InitStartResourceImage
{
	protected string _id;
	protected string path;

	public static void SetIdForAll(string id)
	{
		foreach (var resourceFolderImage in FindObjectsOfType<ResourceFolderImage>())
		{
			resourceFolderImage._id = id;
			// path takes the current filename before SetImage overwrites filename with the id; for
			// filename "bg/" and id "forest" the request is "image/bg/forest".
			resourceFolderImage.path = resourceFolderImage.filename;
			resourceFolderImage.SetImage(id);
		}
	}

	protected override string GetPath(string id)
    {
        return "image/" + path + id;
    }

    public override void Init()
    {
        if (_id == null)
            _id = LevelController.Instance.Level.location;
        SetImage(_id);
    }
}
