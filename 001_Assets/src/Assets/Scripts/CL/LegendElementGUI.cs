/*
 * Shows one legend entry: a name field whose edits are written back into its LegendElementData,
 * and an image tinted with the renderer color. Null data hides the entry.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.CL
{
    public class LegendElementGUI : DataHolderGUI<LegendElementData> {

        [SerializeField]
        private TMP_InputField graphRendererNameField;
        [SerializeField]
        private Image graphRendererColor;

        public override void SetData(LegendElementData data) {
            base.SetData(data);
            if (data != null) {
                Init();
                ShowModel(true);
            } else {
                ShowModel(false);
            }
        }

        private void Init() {
            graphRendererNameField.text = data.Name;
            // Clearing listeners first keeps a reused element from writing edits into data it
            // showed earlier.
            graphRendererNameField.onEndEdit.RemoveAllListeners();
            graphRendererNameField.onEndEdit.AddListener((string newName) => {
                data.Name = newName;
            });
            UpdateColor(data.GraphRendererColor);
        }

        public void UpdateColor(Color color) {
            // Needs data to be set, since the color is stored on the data before it is shown.
            data.GraphRendererColor = color;
            graphRendererColor.color = data.GraphRendererColor;
        }
    }
}
