namespace Assets.Scripts.CL.ListViews
{
    /// <summary>
    /// Shows the chosen tag's label.
    /// </summary>
    public class ChosenTagGUI : ViewElementGUI<ChosenTagData>
    {
        protected override void InitGUI()
        {
            labelText.SetText(data.Label);
        }
    }
}
