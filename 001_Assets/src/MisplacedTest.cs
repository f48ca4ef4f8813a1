/// <summary>
/// Sequence test that uses MisplacedImagesTest, so placed indices come from PlacedImages.
/// </summary>
public class MisplacedTest : Sequence
{
    protected override void SetUpPlacedImagesRealization()
    {
        placedImagesTest = new MisplacedImagesTest();
    }
}
