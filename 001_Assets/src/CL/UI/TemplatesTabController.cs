/*
 * Builds the templates tab list from default templates, made from the tags of one tag group,
 * followed by custom templates from CustomTemplatesController. The joined list goes to the view.
 * Callers run UpdateTemplatesView to rebuild it, and IsDefaultNameOccupied checks names against
 * whatever list was last set.
 */
using System.Collections.Generic;
using Assets.Scripts.CL;
using Assets.Scripts.CL.UI;
using UnityEngine;

namespace CL.UI
{
    public class TemplatesTabController : MonoBehaviour
    {
        [SerializeField] private TemplatesUnitsOfGroupClickableView templatesView;
        [SerializeField] private UIMechanics.TransformPaginator paginator;
        [SerializeField] private Sprite customTemplateSprite;

        private const string PATH_TO_RESOURCES_CL_IMAGES = "image/CL/";

        /// <summary>
        /// Each tag splits on ':'. Part 1 is the image name and part 2 is the language key of the
        /// label; part 0 is not read.
        /// </summary>
        private const int INDEX_TEMPLATE_UNIT_PICTURE = 1;
        private const int INDEX_TEMPLATE_UNIT_NAME = 2;

        private const string TAG_GROUP_TEMPLATE = "toolsTemplateGroup_NCL";

        public static TemplatesTabController Instance { get; private set; }


        protected void Awake()
        {
            SingletonHelper.TrySetInstance(Instance, this, newInstance => Instance = newInstance);
        }

        public void UpdateTemplatesView()
        {
            templatesView.DataElements = BuildUnitsOfGroupList();
        }

        public bool IsDefaultNameOccupied(string name)
        {
            return templatesView.IsDefaultNameOccupied(name);
        }

        private List<TemplateUnitGUIData> BuildUnitsOfGroupList()
        {
            List<TemplateUnitGUIData> defaultTemplates = GetDefaultTemplates();
            List<TemplateUnitGUIData> customTemplates = GetCustomTemplates();

            List<TemplateUnitGUIData> joinedTemplates = new List<TemplateUnitGUIData>();
            // Default templates come before custom ones in the shown order.
            joinedTemplates.AddRange(defaultTemplates);
            joinedTemplates.AddRange(customTemplates);

            return joinedTemplates;
        }

        private List<TemplateUnitGUIData> GetCustomTemplates() => CustomTemplatesController.Instance.GetTemplateListForTab(customTemplateSprite);

        private List<TemplateUnitGUIData> GetDefaultTemplates()
        {
            List<string> templatesTags = GetCardsTags();
            List<TemplateUnitGUIData> datasList = new List<TemplateUnitGUIData>();
            // Walks the tags backwards, so the last tag becomes the first default template.
            for (int i = templatesTags.Count - 1; i >= 0; i--)
            {
                TemplateUnitGUIData data = GetTemplateUnitDataByTag(templatesTags[i]);
                datasList.Add(data);
            }

            return datasList;
        }

        private List<string> GetCardsTags()
        {
            return TagRepository.Instance.TagById(TAG_GROUP_TEMPLATE).tags;
        }

        private TemplateUnitGUIData GetTemplateUnitDataByTag(string tag)
        {
            // A tag such as 'x:pic:key' loads the sprite 'image/CL/pic' and the label for 'key'. A
            // tag with fewer than three parts throws IndexOutOfRangeException, and Resources.Load
            // gives null for a missing image.
            string[] splittedTag = tag.Split(':');
            string labelText = LanguageControl.languagecontrol.GetbyIndex(splittedTag[INDEX_TEMPLATE_UNIT_NAME]);
            string imageName = splittedTag[INDEX_TEMPLATE_UNIT_PICTURE];

            return new TemplateUnitGUIData(
                Resources.Load<Sprite>(PATH_TO_RESOURCES_CL_IMAGES + imageName),
                labelText);
        }
    }
}
