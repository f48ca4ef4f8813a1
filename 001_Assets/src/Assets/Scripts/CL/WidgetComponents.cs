/*
 * Base components of a widget block. The untyped class connects an activation handler to itself in
 * Awake and provides sensor-related defaults that only log, so non-sensor blocks tolerate those
 * calls without throwing. The typed subclass stores the serialized block and returns it both as
 * Block and as its concrete type.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Assets.Scripts.CL.UI;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts.CL
{
    public abstract class WidgetComponents : MonoBehaviour
    {
        [SerializeField] private ActivationHandler activationHandler;
        
        public abstract Block GetBlock();

        protected virtual void Awake()
        {
            activationHandler.InitByBlock(this);
        }

        public int GetBlockId()
        {
            // The ID comes from the block that the subclass returns through GetBlock.
            return GetBlock().GetID();
        }

        /// <summary>
        /// Builds a pointer event from the current EventSystem so that activation can run without a
        /// real click.
        /// </summary>
        public void ActivateBlockForBlockDisplay()
        {
            activationHandler.ActivateBlock(new PointerEventData(EventSystem.current), false);
        }

        public virtual void OnBlockUnchosen()
        {
            
        }
        
        /// <summary>
        /// Only writes a plain log here, while the other attach defaults below log errors.
        /// </summary>
        public virtual void TryAttachLiveSensor(SensorDataForWidget sensorData)
        {
            Debug.Log("Trying to attach sensor to non-sensor block. No changes applied.");
        }

        public virtual void AttachLiveSensorsList(IEnumerable<SensorDataForWidget> sensorDatas)
        {
            Debug.LogError("TRYING TO ATTACH SENSORS LIST TO NON-SENSOR BLOCK!");
        }

        /// <summary>
        /// Has no await, so the returned task completes as soon as the error is logged.
        /// </summary>
        public virtual async Task AttachLoadedMeasurement(LoadedMeasurementInfoData loadedMeasurementInfoData)
        {
            Debug.LogError("TRYING TO ATTACH LoadedMeasurement TO NON-SENSOR BLOCK!");
        }
        
        public virtual async Task AttachPairsHolders(List<WidgetValuesHolderFromPairs> sliceHolders, int timeWindow)
        {
            Debug.LogError("TRYING TO ATTACH SliceHolders TO NON-SENSOR BLOCK!");
        }
    }

    public abstract class WidgetComponentsTyped<B> : WidgetComponents  where B : Block
    {
        [Header("Логика блока")]
        [SerializeField] protected B block;

        public override Block GetBlock()
        {
            return block;
        }
        
        public B GetBlockTyped()
        {
            return block;
        }
    }
}
