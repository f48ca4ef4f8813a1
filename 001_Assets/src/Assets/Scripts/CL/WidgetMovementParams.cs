/*
 * Flag sets that tell block movement which steps to run, with factories for shift-and-push, safe
 * placement, resize and move. Each factory sets MarkCells and InitiatorHasPriority to true, while
 * a default-constructed value has every flag false.
 */
namespace Assets.Scripts.CL
{
    public struct WidgetMovementParams
    {
        public bool MarkCells;
        public bool UnmarkCells;
        public bool CheckOverlapping;
        public bool CanPushOnlyDown;
        public bool InitiatorHasPriority;

        private WidgetMovementParams(bool unmarkCells, bool checkOverlapping, bool canPushOnlyDown)
        {
            MarkCells = true;
            UnmarkCells = unmarkCells;
            CheckOverlapping = checkOverlapping;
            CanPushOnlyDown = canPushOnlyDown;
            InitiatorHasPriority = true;    
        }

        public static WidgetMovementParams CreateForShiftAndPush()
        {
            // The only preset limited to pushing down.
            return new WidgetMovementParams(unmarkCells: false, checkOverlapping: true, canPushOnlyDown: true);
        }

        public static WidgetMovementParams CreateWithSafePosition()
        {
            // The only preset that skips overlap checks.
            return new WidgetMovementParams(unmarkCells: false, checkOverlapping: false, canPushOnlyDown: false);
        }

        public static WidgetMovementParams CreateForResize()
        {
            return new WidgetMovementParams(unmarkCells: false, checkOverlapping: true, canPushOnlyDown: false);
        }
        public static WidgetMovementParams CreateForMove()
        {
            // The only preset that sets UnmarkCells.
            return new WidgetMovementParams(unmarkCells: true, checkOverlapping: true, canPushOnlyDown: false);
        }
    }
}
