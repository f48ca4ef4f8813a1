/*
 * Models the canvas mode as a small class hierarchy in which each subclass constructor fixes the
 * mode enum and, for edit and play, also records an intention. Callers test the mode through
 * Resolve and ResolveBool rules instead of comparing enums directly. GetIntention guards the
 * intention with a flag and throws for the modes that never set one.
 */
using System;

namespace Assets.Scripts.CL
{
    public abstract class CanvasMode
    {
        protected CanvasModes mode;
        /// <summary>
        /// Item1 says whether Item2 was set. Only EditMode and PlayMode set it, so Report, Demo and
        /// NotOnCanvas modes keep (false, default).
        /// </summary>
        protected (bool, ModeIntention) intention;

        public CanvasModes GetEnum()
        {
            return mode;
        }

        /// <summary>
        /// For EditMode with intentions Resolve(ModeCheck.IsEdit)
        /// </summary>
        public bool Resolve(ModeCheck rule)
        {
            return ResolveMode(mode, rule);
        }

        /// <summary>
        /// For EditMode with intentions Resolve(ModeCheck.IsEdit)
        /// </summary>
        private static bool ResolveMode(CanvasModes mode, ModeCheck rule)
        {
            // Each rule maps to one comparison. For example, Demo mode with EditOrDemo gives true.
            // NotEdit is true for Play, Demo, Report and Disabled alike. A rule value not listed
            // here throws.
            return rule switch
            {
                ModeCheck.IsEdit => mode == CanvasModes.Edit,
                ModeCheck.IsPlay => mode == CanvasModes.Play,
                ModeCheck.IsDemo => mode == CanvasModes.Demo,
                ModeCheck.IsReport => mode == CanvasModes.Report,
                ModeCheck.NotEdit => mode != CanvasModes.Edit,
                ModeCheck.PlayOrDemo => mode == CanvasModes.Play || mode == CanvasModes.Demo,
                ModeCheck.EditOrDemo => mode == CanvasModes.Edit || mode == CanvasModes.Demo,
                _ => throw new ArgumentOutOfRangeException(nameof(rule), rule, null)
            };
        }

        public bool ResolveBool(ModeCheckBool rule, bool flag)
        {
            // The edit or play test is combined with the caller's flag. EditIs is true when "is
            // edit" equals the flag, so Play mode with flag false gives true. EditXor gives the
            // opposite of EditIs for the same inputs.
            return rule switch
            {
                ModeCheckBool.EditAnd => mode == CanvasModes.Edit && flag,
                ModeCheckBool.EditOr => mode == CanvasModes.Edit || flag,
                ModeCheckBool.EditXor => mode == CanvasModes.Edit ^ flag,
                ModeCheckBool.NotEditAnd => mode != CanvasModes.Edit && flag,
                ModeCheckBool.EditIs => (mode == CanvasModes.Edit) == flag,
                ModeCheckBool.PlayAnd => mode == CanvasModes.Play && flag,
                ModeCheckBool.NotReportAnd => (mode != CanvasModes.Report) && flag,
                _ => throw new ArgumentOutOfRangeException(nameof(rule), rule, null)
            };
        }

        public ModeIntention GetIntention()
        {
            // Reached for Report, Demo and NotOnCanvas modes, whose constructors leave the flag
            // false.
            if (!intention.Item1)
            {
                throw new Exception("Requested edit intention when it is not set");
            }

            return intention.Item2;
        }
    }

    public class EditMode : CanvasMode
    {
        public EditMode(ModeIntention intention)
        {
            mode = CanvasModes.Edit;
            this.intention = (true, intention);
        }
    }

    public class PlayMode : CanvasMode
    {
        public PlayMode(ModeIntention intention)
        {
            mode = CanvasModes.Play;
            this.intention = (true, intention);
        }
    }

    public class ReportMode : CanvasMode
    {
        public ReportMode()
        {
            mode = CanvasModes.Report;
        }
    }

    public class DemoMode : CanvasMode
    {
        public DemoMode()
        {
            mode = CanvasModes.Demo;
        }
    }

    public class NotOnCanvasMode : CanvasMode
    {
        public NotOnCanvasMode()
        {
            mode = CanvasModes.Disabled;
        }
    }
}
