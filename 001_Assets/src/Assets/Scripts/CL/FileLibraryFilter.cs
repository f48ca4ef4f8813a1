/*
 * Keeps one on/off category per file type for the library list. Each category is shown by a button
 * image colored as enabled or disabled. Init must run first: it creates all four categories
 * enabled and stores the IFilterable to notify. Each button press flips one category and then
 * sends the full list of enabled types to that IFilterable.
 */
using CL.UI.Filters;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.CL
{
    public class FileLibraryFilter : SearchFilter<FileListEntryData>
    {
        [SerializeField]
        private Image imageAudio;
        [SerializeField]
        private Image imageVideo;
        [SerializeField]
        private Image imagePicture;
        [SerializeField]
        private Image imageDocument;
        [SerializeField]
        private Color enabledColor;
        [SerializeField]
        private Color disabledColor;

        private IFilterable filterable;
        /// <summary>
        /// Uses the dictionary indexer, so calling it before Init, when no category exists yet,
        /// throws KeyNotFoundException.
        /// </summary>
        public bool IsCategoryEnabled(FileListEntryType entryType)
        {
            return filters[entryType].IsEnabled;
        }
        /// <summary>
        /// Calling it again replaces every category and resets all four to enabled.
        /// </summary>
        public void Init(IFilterable filterable)
        {
            filters[FileListEntryType.Image] = new FilteringCategory(imagePicture, enabledColor, disabledColor);
            filters[FileListEntryType.Audio] = new FilteringCategory(imageAudio, enabledColor, disabledColor);
            filters[FileListEntryType.Video] = new FilteringCategory(imageVideo, enabledColor, disabledColor);
            filters[FileListEntryType.Document] = new FilteringCategory(imageDocument, enabledColor, disabledColor);
            this.filterable = filterable;

        }

        public void OnImagePressed()
        {
            OnCategoryButtonPressed(FileListEntryType.Image);
        }
        public void OnVideoPressed()
        {
            OnCategoryButtonPressed(FileListEntryType.Video);
        }
        public void OnAudioPressed()
        {
            OnCategoryButtonPressed(FileListEntryType.Audio);
        }
        public void OnDocumentPressed()
        {
            OnCategoryButtonPressed(FileListEntryType.Document);
        }

        private void OnCategoryButtonPressed(FileListEntryType entryType)
        {
            // Flips the state and recolors the button, then sends the new set of enabled types,
            // for example everything except Video after Video is pressed once.
            filters[entryType].SwitchState();
            Filter();
        }

        private void Filter()
        {
            List<FileListEntryType> enabledCategoriesInFilter = GetEnabledCategories();
            filterable.OnFilterChanged(enabledCategoriesInFilter);
        }

        /// <summary>
        /// Returns the keys of enabled categories in dictionary order; the receiving list code
        /// applies its own fixed order, so this order does not affect display.
        /// </summary>
        public List<FileListEntryType> GetEnabledCategories()
        {
            return filters.Where(cat => cat.Value.IsEnabled)
                    .Select(cat => cat.Key)
                    .ToList();
        }

        private Dictionary<FileListEntryType, FilteringCategory> filters = new Dictionary<FileListEntryType, FilteringCategory>();

        /// <summary>
        /// Pairs one toggle state with the button image that shows it. A new category starts
        /// enabled with the enabled color, and each SwitchState flips the state and recolors the
        /// button.
        /// </summary>
        private class FilteringCategory
        {
            private Image buttonImage;
            private Color enabledColor;
            private Color disabledColor;

            public bool IsEnabled { get; private set; }

            public FilteringCategory(Image buttonImage, Color enabledColor, Color disabledColor)
            {
                this.buttonImage = buttonImage;
                this.enabledColor = enabledColor;
                this.disabledColor = disabledColor;
                IsEnabled = true;
                buttonImage.color = enabledColor;
            }

            public void SwitchState()
            {
                IsEnabled = !IsEnabled;
                SwitchColor();
            }

            private void SwitchColor()
            {
                buttonImage.color = IsEnabled ? enabledColor : disabledColor;
            }
            
        }
    }
}
