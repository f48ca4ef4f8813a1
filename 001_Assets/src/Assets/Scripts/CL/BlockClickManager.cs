/*
 * A singleton that sends block clicks to one of two handlers, activation or linking, chosen by
 * SetBlockClickMode. Awake creates both handlers and starts in activation mode. A flag lets
 * callers stop click forwarding for a while, but unset requests always reach the current handler.
 * BlockRepresenter bundles a block's components and binders for the handlers.
 */
using Assets.Scripts.CL.UI;
using UnityEngine;

namespace Assets.Scripts.CL
{
    /// <summary>
    /// Check actual widget, or provide methods to chang actual widget.
    /// </summary>
    public class BlockClickManager : MonoBehaviour
    {
        static public BlockClickManager Instance { get; private set; }
        
        private IBlockClickHandler blockClickHandler;
        
        private LinkerClickHandler linkerClickHandler;
        private ActivationClickHandler activationClickHandler;
        
        private bool isProcessingBlocked = false;

        private void Awake()
        {
            // Handlers are created only when this object becomes the instance.
            if (SingletonHelper.TrySetInstance(Instance, this, (newInstance) => Instance = newInstance))
            {
                linkerClickHandler = new LinkerClickHandler();
                activationClickHandler = new ActivationClickHandler();

                SetBlockClickMode(BlockClickMode.Activation);
            }
        }

        public void SetBlockClickMode(BlockClickMode clickMode)
        {
            // Switching modes does not release a block held by the previous handler. An
            // unsupported value logs an error and keeps the current handler.
            switch (clickMode) {
                case BlockClickMode.Activation:
                    blockClickHandler = activationClickHandler;
                    break;
                case BlockClickMode.Linker:
                    blockClickHandler = linkerClickHandler;
                    break;
                default:
                    Debug.LogError("BlockClickMode is not supported");
                    break;
            }
        }

        public void BlockClickProcessing()
        {
            isProcessingBlocked = true;
        }

        public void UnblockClickProcessing()
        {
            isProcessingBlocked = false;
        }

        public void OnBlockClicked(BlockRepresenter block, bool reinvokeClick)
        {
            // While blocked, clicks are dropped, not queued.
            if (!isProcessingBlocked)
            {
                blockClickHandler.OnBlockClicked(block, reinvokeClick);
            }
        }

        public void TryUnsetBlock(bool recoveryHandlerObj)
        {
            // Not affected by the blocking flag.
            blockClickHandler.UnsetBlock(recoveryHandlerObj);
        }
    }
    
    public class BlockRepresenter
    {
        public WidgetComponents widgetComponents {get; private set;}
        public IBinderRealisator[] blockBinderRealisators {get; private set;}

        public BlockRepresenter(WidgetComponents widgetComponents, IBinderRealisator[] blockBinderRealisators)
        {
            this.widgetComponents = widgetComponents;
            this.blockBinderRealisators = blockBinderRealisators;
        }
    }
}
