/*
 * Builds the list of template cards shown in a tab. Default cards come first, built from the tag
 * strings each subclass supplies, and the custom templates follow, drawn with the serialized
 * custom sprite. Each tag is split on ':' so its picture and name fields can be read by index.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.CL.UI
{
    public abstract class TabWithCustomUnitsController : global::CL.UI.TabControllerUnitView<TemplateUnitGUIData,
        global::CL.UI.TemplateUnitGUI, global::CL.UI.TemplatesUnitsOfGroupClickableView>
    {
        [SerializeField]
        private Sprite customTemplateSprite;
        
        private const string PATH_TO_RESOURCES_CL_IMAGES = "image/CL/";

        protected abstract List<string> GetCardsTags();
        
        private const int INDEX_TEMPLATE_UNIT_PICTURE = 1;
        private const int INDEX_TEMPLATE_UNIT_NAME = 2;
        
        /// <summary>
        /// The order is fixed: all default templates first, then all custom ones.
        /// </summary>
        protected override List<TemplateUnitGUIData> BuildUnitsOfGroupList()
        {
            List<TemplateUnitGUIData> defaultTemplateUnitsGUI = GetDefaultTemplates();
            List<TemplateUnitGUIData> customTemplateUnitsGUI = GetCustomTemplates();

            List<TemplateUnitGUIData> unitsGUI = new List<TemplateUnitGUIData>();
            unitsGUI.AddRange(defaultTemplateUnitsGUI);
            unitsGUI.AddRange(customTemplateUnitsGUI);
            
            return unitsGUI;
        }

        private List<TemplateUnitGUIData> GetCustomTemplates()
        {
            return CustomTemplatesController.Instance.GetTemplateListForTab(customTemplateSprite);
        }
        
        private List<TemplateUnitGUIData> GetDefaultTemplates()
        {
            List<string> cards = GetCardsTags();
            List<TemplateUnitGUIData> datasGUI = new List<TemplateUnitGUIData>();
            
            // Iterating backwards reverses the tag order. For tags [a, b, c], the cards come out
            // as c, b, a.
            for(int i = cards.Count - 1; i >= 0; i--)
            {
                TemplateUnitGUIData templUnitData = GetTemplateUnitDataByTag(cards[i]);
                datasGUI.Add(templUnitData);
            }

            return datasGUI;
        }
        
        public bool IsDefaultNameOccupied(string name) => unitsOfGroupActiveView.IsDefaultNameOccupied(name);

        /// <summary>
        /// A tag needs at least three ':'-separated fields, because the name is read from index 2.
        /// For example, "x:pic:key" loads the sprite "image/CL/pic" and the localized text for
        /// "key".
        /// </summary>
        private TemplateUnitGUIData GetTemplateUnitDataByTag(string tag)
        {
            var splitedTag = tag.Split(':');
            
            string name = LanguageControl.languagecontrol.GetbyIndex(splitedTag[INDEX_TEMPLATE_UNIT_NAME]);
            string imagePath = splitedTag[INDEX_TEMPLATE_UNIT_PICTURE];

            return new TemplateUnitGUIData(Resources.Load<Sprite>(PATH_TO_RESOURCES_CL_IMAGES + imagePath), name);
        }
    }
}
