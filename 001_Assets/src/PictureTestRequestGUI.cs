/*
 * A picture tile in the test-request picker, with no video handling. After the base binding it
 * shows the re-crop and delete buttons for custom images. A click sends the sprite and LogoId to
 * TestRequestManager, enables the lesson button and hides the pictures view.
 */
using System.IO;
using UnityEngine;
using UnityEngine.Video;

public class PictureTestRequestGUI : CustomMarkupPictureGUI
{
    [SerializeField] private GameObject reCroppingPicture;

    protected override UnityEngine.Video.VideoPlayer videoPlayer => TestRequestManager.Instance.VideoMediaPlayer;

    public override void SetData(object data)
    {
        base.SetData(data);
        // A null item leaves the buttons as the previous item set them.
        if(data == null) return;
        ShowReCropPicture();
        ShowDeletePictureBut();
    }

    public override void OnClick()
    {
        TestRequestManager requestManager = TestRequestManager.Instance;
        
        ClickSound();
        requestManager.SetSpriteSelectedElement(logoImage.sprite,LogoId, IsCustomImage);
        requestManager.SetInteractableLessonBut();
        requestManager.HidePicturesView();
    }
    
    private void ShowReCropPicture()
    {
        // Unlike the fact and slide tiles, no video check applies: any custom image can be
        // re-cropped.
        reCroppingPicture.SetActive(IsCustomImage);
    }

    public void ReCropPicture()
    {
        ClickSound();
        var path = PictureRepository.Instance.PathToCustomFile(LogoId);
        // Reads the whole custom file and uploads it again with the flag set to true.
        // File.ReadAllBytes throws if the file is gone.
        TestRequestManager.Instance.UpLoadPicture(path, File.ReadAllBytes(path), true);
    }

    public void DeletePicture()
    {
        ClickSound();
        TestRequestManager.Instance.ShowWarningPictureDeleteMessage(LogoId);
    }
    
    public override void SetTag()
    {
        ClickSound();
        TestRequestManager.Instance.ShowCreateTagWindow(LogoId);
    }
}
