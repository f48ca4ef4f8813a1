/*
 * Builds a lab canvas with the singletons a study needs: no DLC, no versioned content, and a
 * picture repository with two pictures on disk. It then places a study with one media block. The
 * pupil chooses a picture and the block progress is saved. Choosing a second picture and loading
 * the saved progress must bring the first picture's path back. The helpers come from ClJobTests
 * through using static.
 */
using System.Collections.Generic;
using System.IO;
using Assets.Scripts.CL;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.CL.ClJobTests;

namespace Game.Tests.CL
{
    /// <summary>
    /// A pupil's study saved as progress and continued later, through the lab canvas.
    /// </summary>
    [Collection("CL")]
    public class ProgressJobTests
    {
        [Fact]
        public void APupilsPictureComesBackWhenTheStudyIsContinued()
        {
            // The world is disposed when the test method ends.
            using var world = new Game.Tests.Start.StartWorld();
            world.Singletons();
            var canvas = NewLabCanvas();
            // The study is of no DLC: none is held.
            NewComponent<ContentVersionController>(("persistablesDependentContentVersion", new List<Persistable>()));
            NewComponent<ClDlcRepositoryContainer>().controllers = new Dictionary<string, DlcStudyRepository>();
            NewComponent<ValidationBrokenFiles>();
            // The repository starts from an empty JSON object, so only the files written below
            // exist as custom pictures.
            var pictures = NewComponent<PictureRepository>(("_textAsset", new TextAsset("{}")));
            var leaf = pictures.PathToCustomFile("leaf.png");
            // Real files are written, so both pictures exist on disk under the repository's own
            // paths.
            File.WriteAllBytes(leaf, new byte[] { 0x89, 0x50, 0x4E, 0x47, 1, 2, 3 });
            File.WriteAllBytes(pictures.PathToCustomFile("bark.png"), new byte[] { 0x89, 0x50, 0x4E, 0x47, 4, 5, 6 });
            // Study id 17 is the one passed with the block below.
            canvas.SetStudyOnField(new Study(17, "Leaves", "", "", new List<BlockData>(), new HashSet<string>(), new HashSet<string>(),
                new HashSet<string>(), new HashSet<string>(), RejectReason.Empty()));
            // A picture block of the study that the pupil fills in.
            var block = NewBlock<MediaBlock>(("showInReport", ShowInReport.Show), ("image", new GameObject("image").AddComponent<Image>()),
                ("imageObjects", new GameObject("image objects")), ("videoObjects", new GameObject("video objects")),
                ("audioObjects", new GameObject("audio objects")),
                ("blockActivationHandler", NewComponent<ActivationHandler>(("binderRealisatorsObj", new GameObject[0]))),
                ("watermarksSwitcher", NewComponent<WatermarksSwitcher>(("pupilModeWatermark", new GameObject("pupil").AddComponent<Image>()),
                    ("teacherModeWatermark", new GameObject("teacher").AddComponent<Image>()))));
            // The block data carries id 3, and SetID sets the same id on the block, so saved
            // progress and block line up.
            var blockData = new BlockData(new List<string> { "pupil_editing" }, "media", new LocationOnCanvas(6, 6, 0, 0), 3,
                new Dictionary<int, string>());
            // The task is checked at once, so configuration has to complete without waiting.
            Assert.True(canvas.CreateAndConfigureBlock(block, blockData, "Picture", 17).IsCompletedSuccessfully);
            block.SetID(3);
            block.OnImageChosenFromLibrary("leaf.png", Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), Vector2.zero));
            // The progress saved at this point still holds the leaf picture.
            var saved = canvas.CurrentCellField.GetBlocksProgress();
            Assert.True(saved.IsCompletedSuccessfully);

            // The pupil goes on with another picture, then continues from the saved progress.
            block.OnImageChosenFromLibrary("bark.png", Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), Vector2.zero));
            // Loading the earlier progress replaces the bark picture with the leaf one.
            Assert.True(canvas.LoadProgress(saved.Result).IsCompletedSuccessfully);

            Assert.Equal(leaf, block.GetFilePath());
        }
    }
}
