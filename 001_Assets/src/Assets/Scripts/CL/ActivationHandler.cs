/*
 * Turns a pointer click on this object into a block click. On Awake it collects every
 * IBinderRealisator component from the configured GameObjects and wraps them, together with the
 * current WidgetComponents, in a BlockRepresenter. Each click hands that representer to
 * BlockClickManager.Instance. In Awake widgetComponents may still be unset, so InitByBlock
 * rebuilds the representer once the widget is known.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using Assets.Scripts.CL.UI;
using UnityEngine.Serialization;

namespace Assets.Scripts.CL
{
    public class ActivationHandler : MonoBehaviour, IPointerClickHandler
    {
        /// <summary>
        /// Each listed GameObject can contribute several binder components; all of them are
        /// gathered in list order.
        /// </summary>
        [SerializeField] private GameObject[] binderRealisatorsObj;
        protected WidgetComponents widgetComponents;
        private BlockRepresenter blockRepresenter;

        private void Awake()
        {
            InitBlockRepresenter();
        }

        private void InitBlockRepresenter()
        {
            List<IBinderRealisator> binders = GetConvertedBinderRealisators();
            // A new representer replaces the old one on each call, so clicks after InitByBlock
            // report the new widget.
            blockRepresenter = new BlockRepresenter(widgetComponents, binders.ToArray());
        }

        private List<IBinderRealisator> GetConvertedBinderRealisators()
        {
            List<IBinderRealisator> binderList = new List<IBinderRealisator>();
            foreach (var binderGO in binderRealisatorsObj)
            {
                var binders = binderGO.GetComponents<IBinderRealisator>();
                binderList.AddRange(binders);
            }

            return binderList;
        }

        public void InitByBlock(WidgetComponents widget)
        {
            widgetComponents = widget;
            InitBlockRepresenter();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // User clicks always pass reinvokeClick as true; subclasses can override ActivateBlock
            // to change what a click does.
            ActivateBlock(eventData, true);
        }

        public virtual void ActivateBlock(PointerEventData eventData, bool reinvokeClick)
        {
            BlockClickManager.Instance.OnBlockClicked(blockRepresenter, reinvokeClick);
        }

        public void SetStateToHandler(bool state)
        {
            // Deactivating the whole GameObject also stops it from receiving pointer clicks.
            gameObject.SetActive(state);
        }

        public bool GetStateOfHandler()
        {
            // activeSelf reads only this object's own flag, so it can be true while an inactive
            // parent hides the object.
            return gameObject.activeSelf;
        }
    }
}
