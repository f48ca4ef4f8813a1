/*
 * Template entry data holding a picture and a name, plus block data when the template is custom.
 */
using UnityEngine;

namespace Assets.Scripts.CL.UI
{
    public class TemplateUnitGUIData : UnitOfGroupData
    {
        //Контент блока
        public readonly Sprite UnitImage;

        /// <summary>
        /// Set true only by the constructor that takes block data; the other constructor leaves
        /// CustomBlockData null.
        /// </summary>
        public bool IsCustom;

        public readonly BlockData CustomBlockData;

        public TemplateUnitGUIData(Sprite img, string name) : base(name)
        {
            this.UnitImage = img;
            this.IsCustom = false;
            this.CustomBlockData = null;
        }

        public TemplateUnitGUIData(Sprite img, string name,  BlockData customBlockData) : base(name)
        {
            this.UnitImage = img;
            this.IsCustom = true;
            this.CustomBlockData = customBlockData; 
        }
    }
}
