/*
 * Binds a list item to a SaveFileReference. SetData shows the file id in a color chosen by the
 * external flag, and a click hands the same reference back through the reference's own onClick
 * callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class FileChooseGui : DataBinded
{
    [SerializeField]
    protected Text _text;
    [SerializeField]
    protected Color internalColor;
    [SerializeField]
    protected Color externalColor;
    /// <summary>
    /// Ссылка на сохранение
    /// </summary>
    public SaveFileReference refference;
    public override void SetData(object data)
    {
        // Any other data type becomes null through "as"; the base still gets null, and the text
        // keeps whatever it showed before.
        refference = data as SaveFileReference;
        base.SetData(refference);
        if (refference == null)
            return;

        _text.text = refference.id;
        _text.color = refference.isExternal ? externalColor : internalColor;
    }
    public override void OnClick()
    {
        // This needs SetData to have stored a reference whose onClick was set, for example through
        // the three-argument constructor.
        refference.onClick(refference);
    }
    public class SaveFileReference
    {
        /// <summary>
        /// Полный id файла
        /// </summary>
        internal string id;
        /// <summary>
        /// Является ли файл внешним
        /// </summary>
        internal bool isExternal;
        /// <summary>
        /// This leaves id null, isExternal false and onClick null.
        /// </summary>
        public SaveFileReference() { }
        public SaveFileReference(string id, bool isExternal, Action<SaveFileReference> onClick)
        {
            this.id = id;
            this.isExternal = isExternal;
            this.onClick = onClick;
        }
        public string IdWithoutExtension
        {
            get
            {
                // Keeps only the text before the first dot, so "save.v2.json" gives "save"; a null
                // or empty id gives "".
                return string.IsNullOrEmpty(id) ? "" : id.Split('.')[0];
            }
        }

        /// <summary>
        /// Событие при нажатии на кнопку
        /// </summary>
        internal Action<SaveFileReference> onClick;
    }
}
