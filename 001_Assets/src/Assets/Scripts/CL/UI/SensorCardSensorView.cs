/*
 * On Init, the sensor card view runs the base setup and takes the card's SensorCardFunctionality
 * from the entity. It then sets up the parameter, attach, detach and locker buttons and hands
 * those buttons plus its own table and graph buttons to the functionality. OnDestroy resets the
 * functionality's actions.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.CL.UI
{
    public class SensorCardSensorView : SensorWidgetView<CardComponents, SensorCardBlock, SensorCardFunctionality>
    {
        [SerializeField]
        private ButtonWithExtendedGUIUpdate cardMeasurementsToTableButton;
        [SerializeField]
        private ButtonWithExtendedGUIUpdate cardMeasurementsToGraphButton;

        private SensorCardFunctionality sensorCardFunctionality;

        public override void Init(CardComponents entity)
        {
            base.Init(entity);
            sensorCardFunctionality = entity.GetConcreteSensorLogic();

            InitSensorParameterButton();
            InitAttachmentButton();
            InitDetachmentButton();
            InitLockerButtons(entity.SensorLocker);
            // Called last, after the base and button setup above; the entity's locked-sensor
            // attach method becomes the functionality's attach function.
            sensorCardFunctionality.Init(defaultSensorBlockButtons, sensorLockerButtons, cardMeasurementsToTableButton, cardMeasurementsToGraphButton, entity.TryAttachLockedSensorOnConnection);
        }

        public void OnDestroy()
        {
            // Makes the functionality's table and graph button action a no-op, along with whatever
            // the base ResetActions resets.
            sensorCardFunctionality.ResetActions();
        }
    }
}
