/*
 * Manages the tools tab. SelectBlock asks each binder to activate its view under the custom tools
 * area and keeps track of the views, while ResetChosenBlock destroys and forgets them. Both then
 * show the no-block placeholder only when nothing is tracked. Instance is a scene singleton whose
 * replacement rule depends on PreloaderContent.outOfAccount.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.CL.UI
{
    public class ToolsTabController : MonoBehaviour
    {
        [SerializeField] private GameObject noBlockChosen;
        [SerializeField] private RectTransform defaultToolsPlacement;
        [SerializeField] private RectTransform customToolsPlacement;

        public static ToolsTabController Instance { get; private set; }
        private bool isDestroyed = false;
        private List<GameObject> blocksView = new List<GameObject>();

        protected void Awake()
        {
            // A second instance destroys itself unless outOfAccount is set, in which case it takes
            // over Instance.
            if (Instance == null)
            {
                Instance = this;
            }
            else if (!PreloaderContent.outOfAccount)
            {
                Destroy(gameObject);
            }
            else
            {
                Instance = this;
            }
        }
        
        public Transform GetDefaultToolsPlacement()
        {
            return defaultToolsPlacement;
        }

        private void UpdateTabState()
        {
            // Skipped after OnDestroy, so a late call does not touch the placeholder during
            // teardown.
            if (!isDestroyed)
            {
                noBlockChosen.SetActive(blocksView.Count == 0);
            }
        }

        public void SelectBlock(params IBinderRealisator[] binderRealisators)
        {
            foreach (var binderRealisator in binderRealisators)
            {
                var view = binderRealisator.ActivateAndGetViewObject(customToolsPlacement);
                blocksView.Add(view);
            }

            UpdateTabState();
        }

        public void ResetChosenBlock()
        {
            foreach (var blockView in blocksView)
            {
                Destroy(blockView.gameObject);
            }

            // Cleared after destroying the views so the count reads zero and the placeholder
            // shows.
            blocksView.Clear();
            UpdateTabState();
        }

        private void OnDestroy()
        {
            isDestroyed = true;
        }
    }
}
