using System.Linq;

public interface IHasPlacedImagesTest
{
    void SetUpGUI();

    /// <summary>
    /// Returns the image id for slot i.
    /// </summary>
    string GetPlacedImage(int i, TestData testData);

    int GetPlacedIndex(int i, TestData testData);

    void ShuffelPlacedImage(TestData testData);
}

public abstract class BasePlacedImagesTest : IHasPlacedImagesTest
{
    public abstract void SetUpGUI();

    public abstract string GetPlacedImage(int i, TestData testData);

    public abstract int GetPlacedIndex(int i, TestData testData);

    public abstract void ShuffelPlacedImage(TestData testData);
}

public class PlacedImagesTest : BasePlacedImagesTest
{
    public override void SetUpGUI()
    {
        TestView.Instance.HideCheckMisplacedAnswerButton();
    }

    public override string GetPlacedImage(int i, TestData testData)
    {
        // Placed mode shows the correct image in every slot.
        return testData.Images[GetPlacedIndex(i, testData)];
    }

    public override int GetPlacedIndex(int i, TestData testData)
    {
        return testData.CorrectImages[i];
    }

    public override void ShuffelPlacedImage(TestData testData)
    {
        int count = testData.PlacedImages.Count;
        int[] tempArray = new int[count];
        bool[] used = new bool[count];
        testData.CorrectImages.Shuffle();   //Перемешиваем список правильных ответов (ничего не меняем)
        for (int j = 0; j < count; j++) //Проходим по всем ответам для расстановки
        {
            int placedImage = testData.PlacedImages[j];
            // Equal values can swap, so the first free match is fine; every value must be present in
            // CorrectImages.
            int myCorectImageAnswerPosition = -1; //ищем индекс элемента, который должен заменить текущий - здесь равные элементы в PropStrings здесь не важны, т.к. все равно они будут взаимозаменяемыми
            for (int k = 0; k < count && myCorectImageAnswerPosition < 0; k++)
                if (!used[k] && testData.CorrectImages[k] == placedImage) myCorectImageAnswerPosition = k;
            used[myCorectImageAnswerPosition] = true;
            tempArray[myCorectImageAnswerPosition] = placedImage;  //помещаем на место которое заменит текущий элемент
        }
        // PlacedImages is rewritten into the order of the shuffled CorrectImages.
        testData.PlacedImages.ReWrite(tempArray);   //в качестве результата присваиваем список правильных ответов на местах заменяемых элементов
    }
}

public class MisplacedImagesTest : BasePlacedImagesTest
{
    public override void SetUpGUI()
    {
        TestView.Instance.ShowCheckMisplacedAnswerButton();
    }

    public override string GetPlacedImage(int i, TestData testData)
    {
        return testData.Images[GetPlacedIndex(i, testData)];
    }

    public override int GetPlacedIndex(int i, TestData testData)
    {
        return testData.PlacedImages[i];
    }

    public override void ShuffelPlacedImage(TestData testData)
    {
        bool sameAsCorrect = testData.PlacedImages.Distinct().Count() > 1;
        // Reshuffles until the order differs from the correct one; with one image or identical
        // entries every order is the same, so no shuffle is done.
        while (sameAsCorrect)
        {
            testData.PlacedImages.Shuffle();
            sameAsCorrect = testData.PlacedImages.SequenceEqual(testData.CorrectImages);
        }
    }
}
