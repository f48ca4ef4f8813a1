/*
 * Loads block template entries from a tag list once at startup into a dictionary keyed by block
 * type, then answers sprite and display-name lookups for a type. Awake reads the tag strings only
 * when this instance becomes the singleton, and parses each one as type, sprite path and name key
 * separated by colons, turning the key into localized text. Lookups first fold the audio, image
 * and video types into "media". When a type is unknown they log an error and fall back to the
 * "default" entry. Sprites are loaded from Resources on first request and cached per entry.
 */
using UnityEngine;
using System.Collections.Generic;
//Холдер информации о всех шаблонных блоках (спрайты, названия и т.д.)
namespace Assets.Scripts.CL
{
    public class BlockTemplatesInfoHolder : MonoBehaviour
    {
        public static BlockTemplatesInfoHolder Instance {get; private set;}
        /// <summary>
        /// Keyed by the first colon-separated field of each tag string; Add throws on a repeated
        /// type, so every type must appear once in the tags.
        /// </summary>
        Dictionary<string, BlockTemplateInfo> blockTemplatesInfo = new Dictionary<string, BlockTemplateInfo>();
        const string BLOCK_TEMPLATE_TAGS = "blockTemplatesInfo";
        const string PATH_TO_RESOURCES_CL_IMAGES = "image/CL/";
        const int INDEX_BLOCK_TYPE = 0;
        const int INDEX_BLOCK_TEMPLATE_PATH_TO_SPRITE = 1;
        const int INDEX_BLOCK_TEMPLATE_NAME = 2;
        const string DEFAULT_BLOCK_TYPE = "default";

        private void Awake()
        {
            // The dictionary is filled only by the instance that becomes the singleton, so a
            // second holder never parses the tags.
            if(SingletonHelper.TrySetInstance(Instance, this, v => Instance = v))
            {
                List<string> blocksInfo = TagRepository.Instance.TagById(BLOCK_TEMPLATE_TAGS).tags;
                BuildDictionaryOfBlockTemplatesInfo(blocksInfo);
            }
        }

        public Sprite GetSpriteByBlockType(string type)
        {
            type = CheckIfTypeIsMediaVariant(type);

            if (!blockTemplatesInfo.TryGetValue(type, out BlockTemplateInfo blockInfo))
            {
                Debug.LogError("Неизвестный тип блока, добавьте его в Теги: " + BLOCK_TEMPLATE_TAGS);
                // The fallback needs a "default" entry in the tags; without one this indexer
                // throws KeyNotFoundException instead of returning a sprite.
                return blockTemplatesInfo[DEFAULT_BLOCK_TYPE].GetSprite();
            }
            else
            {
                return blockInfo.GetSprite();
            }
        }

        public string GetNameByBlockType(string type)
        {
            type = CheckIfTypeIsMediaVariant(type);

            if (!blockTemplatesInfo.TryGetValue(type, out BlockTemplateInfo blockInfo))
            {
                Debug.LogError("Неизвестный тип блока, добавьте его в Теги: " + BLOCK_TEMPLATE_TAGS);
                return blockTemplatesInfo[DEFAULT_BLOCK_TYPE].BlockName;
            }
            else
            {
                return blockInfo.BlockName;
            }
        }


        /// <summary>
        /// For example "video" becomes "media", while any other type, such as "table", passes
        /// through unchanged.
        /// </summary>
        private string CheckIfTypeIsMediaVariant(string type)
        {
            //Существует несколько типов, которые определяют один блок - Медиа
            //Для них устанавливаем одну картинку

            if(type == "audio" || type == "image" || type == "video")
            {
                return "media";
            }

            return type;
        }

        private void BuildDictionaryOfBlockTemplatesInfo(List<string> blocksInfo)
        {
            foreach (string blockInfoString in blocksInfo)
            {
                // A string "a:b:c" gives type a, sprite path b and name key c; fewer than three
                // parts throws IndexOutOfRangeException, and parts after the third are ignored.
                string[] blockInfo = blockInfoString.Split(':');
                string blockType = blockInfo[INDEX_BLOCK_TYPE];
                string pathToSprite = blockInfo[INDEX_BLOCK_TEMPLATE_PATH_TO_SPRITE];
                string blockTemplateName = LanguageControl.languagecontrol.GetbyIndex(blockInfo[INDEX_BLOCK_TEMPLATE_NAME]);

                BlockTemplateInfo blockTemplateInfo = new BlockTemplateInfo(pathToSprite, blockTemplateName);
                blockTemplatesInfo.Add(blockType, blockTemplateInfo);
            }
        }

        class BlockTemplateInfo
        {
            public string BlockName { get; }
            string pathToBlockSprite;
            Sprite sprite;

            public BlockTemplateInfo(string pathToBlockSprite, string blockName)
            {
                this.pathToBlockSprite = pathToBlockSprite;
                this.BlockName = blockName;
            }

            public Sprite GetSprite()
            {
                // Uses Unity's object truth test, so a never-loaded or destroyed sprite counts as
                // missing; a failed load leaves null and is retried on the next call.
                if (!sprite)
                {
                    // The path is relative to a Resources folder, prefixed with "image/CL/".
                    sprite = Resources.Load<Sprite>(PATH_TO_RESOURCES_CL_IMAGES + this.pathToBlockSprite);
                }
                return sprite;
            }
        }
}
}
