//Экран основных советов.
public class HomeSpamController : SpamController
{
    private const string NAURASHA_HOME = "main_menu_home_edition";

    /// <summary>
    /// Supplies the fixed id above as this controller's vitrine id to SpamController.
    /// </summary>
    protected override string currentVitrineID { get { return NAURASHA_HOME; } }

}
