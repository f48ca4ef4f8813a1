/*
 * Language settings component that registers the first instance as the shared languageSettings and
 * exposes button hooks to open and close the language window.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Settings
{
    // Put this on the Controller. 
    public class KazakhMasterSettings : LanguageSettings
    {
        protected override string EnglishPicFolder => "/English";
        protected override string FrenchPicFolder => "/French";
        /// <summary>
        /// The hash is computed on every access of this property.
        /// </summary>
        protected override int SecretLanguageFlag => Animator.StringToHash("secretflag");

        private void Awake()
        {
            // Later instances leave the first registered one in place.
            if (LanguageSettings.languageSettings == null)
                LanguageSettings.languageSettings = this;
        }

        //Buttons
        public void OpenWithButton()
        {
            OpenLanguageWindow();
        }

        public void CloseWithButton()
        {
            CloseLanguageWindow();
        }
    }
}
