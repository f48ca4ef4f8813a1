/*
 * Shows the current project's picture from a per-project folder via PictureRepository. Start skips
 * the base Init and passes the saved active project's id to SetProject. In the Obolochka build, a
 * repeated or empty id switches the shared ProjectButton off and shows its text instead.
 */
using UnityEngine;


public class ProjectImage : InitStartResourceImage
{
    protected string projectId;

    public virtual void SetProject(string id)
    {
	    if (VersionController.Instance.Build == Build.Obolochka && (projectId == id || id == null || id == ""))
	    {
		    ProjectButton.Instance.Off();
			ProjectButton.Instance.EnableText();
		    return;
	    }
		projectId = id;
        SetImage(id);
    }

    public override void Off()
    {
        base.Off();
        // Clearing the id means the next SetProject with the same id loads again instead of
        // counting as a repeat.
        projectId = null;
    }

    public override void SetImage(string path)
    {
        if (!string.IsNullOrEmpty(path))
        {
            // Unlike the base, the argument is not saved as filename, so the serialized filename
            // stays the file inside each project folder.
            var p = GetPath(path); 
            PictureRepository.Instance.TryGetAndPut(p, p, (cachedPicture) => { On(cachedPicture.sprite, cachedPicture.Id); }, _image);
        }
        else
        {
            Off();
        }
    }



    protected override string GetPath(string id)
    {
        // For id "p1" and filename "icon" this gives "image/projects\p1\icon".
        return "image/projects" + SLASH_WIN + id + SLASH_WIN + filename;
    }

    protected override void Start()
    {
        // With no active project saved, only the text is enabled and no image loads.
        if (!SaveController.Instance.GetGameDataFromSave.HasActiveProject)
        {
	        ProjectButton.Instance.EnableText();
            return;
        }
        SetProject(SaveController.Instance.CurrentProject.data._id);
    }
}
