/*
 * Folder tab that asks the maquettes controller to open its folder data and then runs the base tab
 * click handling.
 */
using Assets.Scripts.CL;
using Assets.Scripts.CL.UI;

namespace CL.Maquettes
{
    public class MaquetteFolderGUI : TabGroupGUI<TabGroupData>
    {
        public override void OnClick()
        {
            MaquettesController.Instance.OpenFolder(data);
            base.OnClick();
        }
    }
}
