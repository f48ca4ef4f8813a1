/*
 * Draws a dashed background grid for a graph window. Horizontal dashed lines are spaced evenly
 * over the height. Vertical dashed lines come from one of two nested drawers: a static one with a
 * fixed count spread evenly across the width, or a dynamic one that places a line every N seconds
 * of the time window and follows the time holder's events. The drawer is created on the first
 * Init, so Init must run before InitTimeHolder, redraws or scale changes. Bounds changes recompute
 * positions and update the meshes in place, while count or thickness changes destroy and rebuild
 * them.
 */
using CL.UI;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.CL.GraphRendering
{
    public class GraphWindowBackground : MonoBehaviour
    {
        /// <summary>
        /// Shared by both drawers through bg.color, and reapplied on every redraw through
        /// SetupMeshData or Reveal.
        /// </summary>
        [SerializeField]
        private Color color = Color.white;
        /// <summary>
        /// Thickness before canvas scaling. SetThickness replaces it with a value
        /// GraphBlockLinesThickness derives from MIN_THICKNESS, MAX_THICKNESS and a percent. Only
        /// lines built after the change use the new value.
        /// </summary>
        [SerializeField]
        private float thickness = 1.2f;
        /// <summary>
        /// Fraction of each dash period that is drawn. A dash is the point pair start and start +
        /// period * 0.35.
        /// </summary>
        private float dashRatio = 0.35f;

        /// <summary>
        /// Starts at 10 and is changed only through SetHorizontalLines, so it always matches the
        /// length of horizontalLines once lines exist.
        /// </summary>
        public int HorizontalLineCount { get; private set; } = 10;

        [SerializeField]
        private Toggle staticGridToggle;
        [SerializeField]
        private TMP_InputField gridInputField;

        /// <summary>
        /// No-op defaults let these delegates be invoked without null checks until
        /// InitActionsForLinesCountChanged replaces them.
        /// </summary>
        private Action<int> onHorizontalLineCountChangedAction = horizontalLineCount => { };
        private Action<int> onVerticalLineCountChangedAction = verticalLineCount => { };
        /// <summary>
        /// Combined with += in SubscribeOnGridTypeChange, so every subscriber runs each time a
        /// drawer is created. The argument is true for the static drawer.
        /// </summary>
        private Action<bool> onGridTypeCreated = isStatic => { };

        /// <summary>
        /// Null until the first Init. That null is the "not initialised" marker checked by Init and
        /// OnDisable.
        /// </summary>
        private BoundPositions bounds;

        private const int DEFAULT_MARK_COUNT = 10;
        /// <summary>
        /// Dashes per unit of bounds length, used for both horizontal and vertical dashes.
        /// </summary>
        private int dashCountPerUnit = 10;

        private MeshLine[] horizontalLines;
        /// <summary>
        /// X coordinates in start/end pairs, one pair per dash. All horizontal lines share this
        /// list.
        /// </summary>
        private List<float> horizontalPositionsForHorizontals;
        /// <summary>
        /// One y value per horizontal line, indexed like horizontalLines.
        /// </summary>
        private List<float> verticalPositionsForHorizontals;

        /// <summary>
        /// Minimum edge movement in OnBoundsChanged that counts as a change.
        /// </summary>
        private const float TOLERANCE = 0.00001f;

        private GraphTimeWindowHolder timeWindowHolder;

        private VerticalLineDrawer verticalLineDrawer;

        #region Init

        /// <summary>
        /// The first call creates the drawer, chosen by the toggle. Later calls only replace the
        /// bounds. CreateGridState can run before bounds is assigned because neither drawer
        /// constructor reads the bounds.
        /// </summary>
        public void Init(BoundPositions newBounds)
        {
            if (bounds == null)
            {
                CreateGridState();
            }
            bounds = newBounds;
        }

        private void CreateGridState()
        {
            // The toggle decides the drawer type. In dynamic mode the input field text gives the
            // seconds between lines.
            if (staticGridToggle.isOn)
            {
                verticalLineDrawer = new StaticLineDrawer(this);
                onGridTypeCreated(true);
            }
            else
            {
                verticalLineDrawer = new DynamicLineDrawer(this, gridInputField.text);
                onGridTypeCreated(false);
            }
        }

        public void SubscribeOnGridTypeChange(Action<bool> changeDropdownInteractivity)
        {
            onGridTypeCreated += changeDropdownInteractivity;
        }

        /// <summary>
        /// Lets the dynamic drawer detach its handlers from the time holder's events.
        /// </summary>
        private void OnDestroy()
        {
            verticalLineDrawer?.OnDestroy();
        }

        /// <summary>
        /// The dynamic drawer subscribes to this holder and builds its lines here. The static
        /// drawer only stores the holder.
        /// </summary>
        public void InitTimeHolder(GraphTimeWindowHolder timeWindowHolder)
        {
            this.timeWindowHolder = timeWindowHolder;
            verticalLineDrawer.Init(timeWindowHolder);
        }

        /// <summary>
        /// Same rebinding as InitTimeHolder, for a holder that has been replaced.
        /// </summary>
        public void OnTimeHolderRecreated(GraphTimeWindowHolder timeWindowHolder)
        {
            this.timeWindowHolder = timeWindowHolder;
            verticalLineDrawer.Init(timeWindowHolder);
        }

        #endregion Init

        #region UpdateCountOfLines

        /// <summary>
        /// Replaces any previous handlers rather than adding to them.
        /// </summary>
        public void InitActionsForLinesCountChanged(Action<int> onHorizontalLineCountChanged, Action<int> onVerticalLineCountChanged)
        {
            onHorizontalLineCountChangedAction = onHorizontalLineCountChanged;
            onVerticalLineCountChangedAction = onVerticalLineCountChanged;
        }

        /// <summary>
        /// In packet mode the static grid is forced on and the toggle is locked.
        /// SetIsOnWithoutNotify means the toggle's own listeners do not run here, so no drawer is
        /// swapped by this call.
        /// </summary>
        public void OnFunctionalityEnabled(bool isPacketMode)
        {
            if (isPacketMode)
            {
                if (!staticGridToggle.isOn)
                {
                    staticGridToggle.SetIsOnWithoutNotify(true);
                }
                staticGridToggle.interactable = false;
            }
            else
            {
                staticGridToggle.interactable = true;
            }
        }

        /// <summary>
        /// Returns false without changes when the requested state is already active.
        /// CreateGridState reads the toggle, not isStatic, so the toggle must already show the
        /// requested state before this call.
        /// </summary>
        public bool TryChangeGridState(bool isStatic)
        {
            if (isStatic == verticalLineDrawer.IsStatic)
            {
                Debug.LogError("tried to change the grid state to the same one");
                return false;
            }

            // Destroys the old drawer's meshes and detaches dynamic handlers before the
            // replacement drawer is built.
            verticalLineDrawer.Dispose();
            CreateGridState();
            // The dynamic drawer builds its lines inside Init. The static drawer has no meshes
            // until SetCount, so it needs the explicit rebuild below.
            verticalLineDrawer.Init(timeWindowHolder);

            if (verticalLineDrawer.IsStatic)
            {
                SetCountOfHorizontalLines(HorizontalLineCount, true);
                verticalLineDrawer.ForceRedraw();
            }

            return true;
        }

        /// <summary>
        /// Only the dynamic drawer acts on this. The static drawer just logs.
        /// </summary>
        public void TryUpdateDynamicGridFreq(int freq)
        {
            verticalLineDrawer.TryUpdateDynamicGridFreq(freq);
        }

        /// <summary>
        /// Rebuilds every line silently, keeping the current counts.
        /// </summary>
        public void ForceRedraw()
        {
            SetCountOfHorizontalLines(HorizontalLineCount, true);
            verticalLineDrawer.ForceRedraw();
        }

        /// <summary>
        /// A count of zero or less falls back to DEFAULT_MARK_COUNT, so 0 gives 10 lines. When not
        /// silent, listeners receive the count actually applied.
        /// </summary>
        public void SetCountOfHorizontalLines(int horizontalLinesCount, bool isSilent)
        {
            if (horizontalLinesCount > 0)
            {
                SetHorizontalLines(horizontalLinesCount);
                if (!isSilent)
                {
                    onHorizontalLineCountChangedAction(HorizontalLineCount);
                }
            }
            else
            {
                SetDefaultCountOfLinesHorizontalToDash(isSilent);
            }
        }

        private void SetDefaultCountOfLinesHorizontalToDash(bool isSilent)
        {
            SetHorizontalLines(DEFAULT_MARK_COUNT);
            if (!isSilent)
            {
                onHorizontalLineCountChangedAction(HorizontalLineCount);
            }
        }

        /// <summary>
        /// Full rebuild: destroy the old meshes, reallocate the arrays, recompute positions from
        /// the current bounds, then create new meshes. Bounds must already be set.
        /// </summary>
        private void SetHorizontalLines(int horizontalLinesAmount)
        {
            TryClearMeshArray(horizontalLines);
            HorizontalLineCount = horizontalLinesAmount;
            horizontalLines = new MeshLine[HorizontalLineCount];
            horizontalPositionsForHorizontals = new List<float>();
            verticalPositionsForHorizontals = new List<float>();
            InitHorizontalPositionsForHorizontals();
            InitVerticalPositionsForHorizontals();

            CreateHorizontalLines();
        }

        /// <summary>
        /// Destroys each line's object, then nulls every slot. Returns false and does nothing when
        /// the array was never created.
        /// </summary>
        private bool TryClearMeshArray(MeshLine[] linesArray)
        {
            if (linesArray != null)
            {
                foreach (var line in linesArray)
                {
                    line.DestroyMeshLineObj();
                }
                Array.Clear(linesArray, 0, linesArray.Length);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Needs both horizontalLines and the drawer's verticalLines to be built.
        /// </summary>
        public void SetScale(float scale)
        {
            foreach (var line in horizontalLines)
            {
                line.SetScale(scale);
            }
            verticalLineDrawer.SetScale(scale);
        }

        #endregion UpdateCountOfLines

        #region Redraw

        /// <summary>
        /// Only the Right and Top edges are compared, so a change confined to Left or Bottom
        /// triggers no recomputation. Init is called with bounds already set, so it only stores the
        /// new bounds before positions are recomputed.
        /// </summary>
        public void OnBoundsChanged(BoundPositions newBounds)
        {
            bool isChangedHorizontally = false;
            bool isChangedVertically = false;
            if (Mathf.Abs(newBounds.Right - bounds.Right) > TOLERANCE)
            {
                isChangedHorizontally = true;
            }
            if (Mathf.Abs(newBounds.Top - bounds.Top) > TOLERANCE)
            {
                isChangedVertically = true;
            }
            if (isChangedHorizontally)
            {
                Init(newBounds);
                InitHorizontalPositionsForHorizontals();
            }
            if (isChangedVertically)
            {
                Init(newBounds);
                InitVerticalPositionsForHorizontals();
            }

            // Always called, but the drawer only recomputes the axes flagged here. Actual drawing
            // happens in RedrawLines.
            verticalLineDrawer.RescaleOnBoundsChanged(isChangedHorizontally, isChangedVertically);

            if (isChangedHorizontally || isChangedVertically)
            {
                RedrawLines();
            }
        }

        /// <summary>
        /// Updates existing meshes in place. Line counts and thickness stay as they are.
        /// </summary>
        private void RedrawLines()
        {
            RedrawHorizontalLines();
            verticalLineDrawer.RedrawVerticalLines();
        }

        #endregion Redraw

        #region HorizontalLines

        /// <summary>
        /// Example: Left 0, Right 2 → 20 dashes, period 0.1, width 0.035, giving 40 values (0,
        /// 0.035), (0.1, 0.135)… A width below about 0.05 rounds to zero dashes and leaves the list
        /// empty.
        /// </summary>
        private void InitHorizontalPositionsForHorizontals()
        {
            horizontalPositionsForHorizontals.Clear();
            var dashCount = Mathf.RoundToInt((bounds.Right - bounds.Left) * dashCountPerUnit);
            var dashPeriod = (bounds.Right - bounds.Left) / dashCount;
            var dashWidth = dashPeriod * dashRatio;
            for (int i = 0; i < dashCount; i++)
            {
                var posX = bounds.Left + dashPeriod * i;
                horizontalPositionsForHorizontals.Add(posX);
                horizontalPositionsForHorizontals.Add(posX + dashWidth);
            }
        }

        /// <summary>
        /// Spacing is height divided by count, measured from zero rather than from Bottom. Example:
        /// height 5 and 10 lines give y = 0.5, 1.0 … 5.0, so the last line sits at the full height
        /// and none sits at zero.
        /// </summary>
        private void InitVerticalPositionsForHorizontals()
        {
            verticalPositionsForHorizontals.Clear();
            var yForVerticalScaleFactor = (bounds.Top - bounds.Bottom) / HorizontalLineCount;
            for (int i = 0; i < HorizontalLineCount; i++)
            {
                verticalPositionsForHorizontals.Add(yForVerticalScaleFactor * (i + 1));
            }
        }

        /// <summary>
        /// One mesh per y value, each made of every shared dash x pair at that y. Thickness is
        /// multiplied by the canvas scale when the mesh is created.
        /// </summary>
        private void CreateHorizontalLines()
        {
            var points = new List<NullableTimedValue>();
            var canvasScale = CanvasCL.Instance.CanvasScale;

            for (int i = 0; i < HorizontalLineCount; i++)
            {
                for (int k = 0; k < horizontalPositionsForHorizontals.Count; k++)
                {
                    points.Add(new NullableTimedValue(horizontalPositionsForHorizontals[k], verticalPositionsForHorizontals[i]));
                }

                var line = new MeshLine("HorizontalDashedLine", points, thickness * canvasScale, transform, color, true);
                line.Draw(true);
                horizontalLines[i] = line;
                points.Clear();
            }
        }

        /// <summary>
        /// Relies on horizontalLines having HorizontalLineCount entries, which SetHorizontalLines
        /// guarantees. Only points and color are refreshed here.
        /// </summary>
        private void RedrawHorizontalLines()
        {
            var points = new List<NullableTimedValue>();

            for (int i = 0; i < HorizontalLineCount; i++)
            {
                for (int k = 0; k < horizontalPositionsForHorizontals.Count; k++)
                {
                    points.Add(new NullableTimedValue(horizontalPositionsForHorizontals[k], verticalPositionsForHorizontals[i]));
                }
                horizontalLines[i].UpdatePoints(points);
                horizontalLines[i].SetupMeshData(color);
                horizontalLines[i].Draw(true);
                points.Clear();
            }
        }

        #endregion HorizontalLines

        #region ChangeLinesSize

        /// <summary>
        /// Assigned directly instead of with +=, so only one handler is held at a time.
        /// </summary>
        private event Action<float> OnDashedLinesThicknessUpdated = delegate { };

        public void InitActionForDashedLinesThickness(Action<float> onDashThicknessUpdated)
        {
            OnDashedLinesThicknessUpdated = onDashThicknessUpdated;
        }

        /// <summary>
        /// Installs a no-op so invoking the event needs no null check.
        /// </summary>
        public void UnsubFromThicknessUpdates()
        {
            OnDashedLinesThicknessUpdated = dashedLineSize => { };
        }

        /// <summary>
        /// A percent outside the range accepted by GraphBlockLinesThickness is replaced by 0
        /// percent. When not silent, listeners receive the percent actually applied.
        /// </summary>
        public void SetThicknessOfLines(float thicknessPercent, bool isSilent)
        {
            if (GraphBlockLinesThickness.IsInPercentRange(thicknessPercent))
            {
                SetThickness(thicknessPercent, isSilent);
                if (!isSilent)
                {
                    OnDashedLinesThicknessUpdated(thicknessPercent);
                }
            }
            else
            {
                SetDefaultThicknessOfLines(isSilent);
            }
        }

        private void SetDefaultThicknessOfLines(bool isSilent)
        {
            SetThickness(0, isSilent);
            if (!isSilent)
            {
                OnDashedLinesThicknessUpdated(0);
            }
        }

        private const float MIN_THICKNESS = 1;
        private const float MAX_THICKNESS = 3;

        /// <summary>
        /// Thickness is stored first because both rebuilds read it when they create new meshes. The
        /// horizontal rebuild can also fire the horizontal count callback when not silent.
        /// </summary>
        private void SetThickness(float newThicknessPercent, bool isSilent)
        {
            thickness = GetThicknessByPercent(newThicknessPercent);
            verticalLineDrawer.ForceRedraw();
            SetCountOfHorizontalLines(HorizontalLineCount, isSilent);
        }

        private float GetThicknessByPercent(float thicknessPercent)
        {
            return GraphBlockLinesThickness.GetThicknessByPercent(MIN_THICKNESS, MAX_THICKNESS, thicknessPercent);
        }
        #endregion ChangeLinesSize

        #region OnEnableDisable

        /// <summary>
        /// Marks a pending rebuild only if the grid was initialised, so disabling the component
        /// before the first Init causes no redraw later.
        /// </summary>
        private void OnDisable()
        {
            if (bounds != null)
            {
                redrawOnEnable = true;
            }
        }
        private bool redrawOnEnable = false;

        /// <summary>
        /// Rebuilds both line sets silently once after a disable/enable cycle.
        /// </summary>
        private void OnEnable()
        {
            if (!redrawOnEnable)
            {
                return;
            }
            redrawOnEnable = false;
            SetCountOfHorizontalLines(HorizontalLineCount, true);
            verticalLineDrawer.ForceRedraw();
        }

        #endregion OnEnableDisable

        #region TimeLines

        /// <summary>
        /// In static mode there are count + 1 axis values: for example 10 lines at 1/10…10/10 of
        /// the width plus the left edge give 11 labels. In dynamic mode the drawer's positions and
        /// times are used as they are.
        /// </summary>
        public void FillHorizontalAxis(HorizontalAxis horizontalAxis, bool isWindowOnStart)
        {
            if (verticalLineDrawer.IsStatic)
            {
                var count = verticalLineDrawer.GetVerticalLineCount() + 1;
                var times = timeWindowHolder.GetTimesForAxis(count);
                horizontalAxis.SetAxisValuesFromArrays(times, count, isWindowOnStart);
            }
            else // dynamic
            {
                var (horizontalsPositions, horizontalsTimes) = verticalLineDrawer.GetHorizontalPositionsAndTimes();
                // The dynamic drawer never places a line exactly at the window start. When the
                // window starts at relative time 0, a 0 position and time are prepended so the
                // axis still gets a label there.
                if (timeWindowHolder.RelTimesEdges.start == 0)
                {
                    // Copies are made so the drawer's own lists, which it reuses, are not
                    // modified.
                    var horizontalsPositionsWithStartingPoint = new List<float>(horizontalsPositions);
                    horizontalsPositionsWithStartingPoint.Insert(0, 0);
                    var horizontalsTimesWithStartingPoint = new List<long>(horizontalsTimes);
                    horizontalsTimesWithStartingPoint.Insert(0, 0);
                    horizontalAxis.SetAxisValuesAndPositions(horizontalsTimesWithStartingPoint, horizontalsPositionsWithStartingPoint, isWindowOnStart);
                }
                else
                {
                    horizontalAxis.SetAxisValuesAndPositions(horizontalsTimes, horizontalsPositions, isWindowOnStart);
                }
            }
        }

        #endregion TimeLines
        /// <summary>
        /// Static mode forwards the count. Dynamic mode accepts a count only during initialization
        /// and turns it into seconds between lines: 60000 ms with 10 lines gives 6, and 5000 ms
        /// with 10 lines gives 0, which is raised to 1. Outside initialization it throws.
        /// </summary>
        public void SetCountOfVerticalsLines(int verticalLinesCount, bool silently, bool isItInitialization)
        {
            if (verticalLineDrawer.IsStatic)
            {
                verticalLineDrawer.SetCount(verticalLinesCount, silently);
            }
            else
            {
                if (isItInitialization)
                {
                    int period = timeWindowHolder.MsOnScreen / (verticalLinesCount * 1000);
                    if (period < 1)
                        period = 1;
                    TryUpdateDynamicGridFreq(period);
                    // Keeps the input field in step with the period, since a later CreateGridState
                    // reads the field.
                    gridInputField.text = period.ToString();
                    Debug.Log($"msOnScreen: {timeWindowHolder.MsOnScreen}, verticalLineCount requested {verticalLinesCount}, periodBetweenLines calculated: {period}");
                }
                else
                {
                    throw new Exception("cannot set count of vertical lines in dynamic mode");
                }
            }
        }

        /// <summary>
        /// Valid only for the static drawer. Callers must check the mode first.
        /// </summary>
        public int GetVerticalLineCount()
        {
            if (verticalLineDrawer.IsStatic)
            {
                return verticalLineDrawer.GetVerticalLineCount();
            }
            else
            {
                throw new Exception("cannot get count of vertical lines in dynamic mode");
            }
        }

        /// <summary>
        /// Base for the vertical-line strategies. It holds the mesh array, the position lists and
        /// the time holder, and shares the dash y computation and disposal with both subclasses.
        /// </summary>
        private abstract class VerticalLineDrawer
        {
            protected GraphWindowBackground bg;

            /// <summary>
            /// Null until a subclass builds lines. SetScale and Dispose depend on that having
            /// happened.
            /// </summary>
            protected MeshLine[] verticalLines;

            protected GraphTimeWindowHolder timeHolder;

            public abstract bool IsStatic { get; }
            public abstract void ForceRedraw();
            public abstract void SetCount(int verticalLinesAmount, bool isSilent);
            protected List<float> horizontalPositionsForVerticals;
            protected List<float> verticalPositionsForVerticals;
            protected abstract void InitHorizontalPositionsForVerticals();
            public abstract int GetVerticalLineCount();
            public abstract (List<float> horizontalsPositions, List<long> horizontalsTimes) GetHorizontalPositionsAndTimes();
            protected abstract void CreateVerticalLines();
            public abstract void RedrawVerticalLines();
            public abstract void TryUpdateDynamicGridFreq(int freq);

            public virtual void OnDestroy()
            {

            }

            public VerticalLineDrawer(GraphWindowBackground bg)
            {
                this.bg = bg;
            }

            public virtual void Init(GraphTimeWindowHolder timeWindowHolder)
            {
                timeHolder = timeWindowHolder;
            }

            /// <summary>
            /// Fails if called before the lines have been built.
            /// </summary>
            public void SetScale(float scale)
            {
                foreach (var line in verticalLines)
                {
                    line.SetScale(scale);
                }
            }

            /// <summary>
            /// Same dash computation as InitHorizontalPositionsForHorizontals, but along Bottom→Top
            /// and offset from Bottom.
            /// </summary>
            protected void InitVerticalPositionsForVerticals()
            {
                verticalPositionsForVerticals.Clear();
                var dashCount = Mathf.RoundToInt((bg.bounds.Top - bg.bounds.Bottom) * bg.dashCountPerUnit);
                var dashPeriod = (bg.bounds.Top - bg.bounds.Bottom) / dashCount;
                var dashWidth = dashPeriod * bg.dashRatio;
                for (int i = 0; i < dashCount; i++)
                {
                    var posY = bg.bounds.Bottom + dashPeriod * i;
                    verticalPositionsForVerticals.Add(posY);
                    verticalPositionsForVerticals.Add(posY + dashWidth);
                }
            }

            /// <summary>
            /// Recomputes only the position lists. Meshes change only when RedrawVerticalLines runs
            /// afterwards.
            /// </summary>
            public void RescaleOnBoundsChanged(bool changedHorizontally, bool changedVertically)
            {
                if (changedHorizontally)
                {
                    InitHorizontalPositionsForVerticals();
                }
                if (changedVertically)
                {
                    InitVerticalPositionsForVerticals();
                }
            }

            /// <summary>
            /// The dynamic subclass also detaches its time holder handlers here.
            /// </summary>
            public virtual void Dispose()
            {
                bg.TryClearMeshArray(verticalLines);
            }
        }

        private class StaticLineDrawer : VerticalLineDrawer
        {
            public override bool IsStatic => true;

            public StaticLineDrawer(GraphWindowBackground bg) : base(bg)
            {
            }

            /// <summary>
            /// Starts at 10 until SetCount changes it.
            /// </summary>
            private int verticalLineCount = 10;

            public override int GetVerticalLineCount()
            {
                return verticalLineCount;
            }

            /// <summary>
            /// Never reached through FillHorizontalAxis, which checks IsStatic first.
            /// </summary>
            public override (List<float> horizontalsPositions, List<long> horizontalsTimes) GetHorizontalPositionsAndTimes()
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// One mesh per x position. Each uses the shared dash y list at that x.
            /// </summary>
            protected override void CreateVerticalLines()
            {
                var points = new List<NullableTimedValue>();
                var canvasScale = CanvasCL.Instance.CanvasScale;
                for (int i = 0; i < horizontalPositionsForVerticals.Count; i++)
                {
                    for (int k = 0; k < verticalPositionsForVerticals.Count; k++)
                    {
                        points.Add(new NullableTimedValue(horizontalPositionsForVerticals[i], verticalPositionsForVerticals[k]));
                    }

                    var line = new MeshLine("VerticalDashedLine", points, bg.thickness * canvasScale, bg.transform, bg.color, true);
                    line.Draw(true);
                    verticalLines[i] = line;
                    points.Clear();
                }
            }

            /// <summary>
            /// Rebuilds silently with the current count, using the current thickness and bounds.
            /// </summary>
            public override void ForceRedraw()
            {
                SetCount(verticalLineCount, true);
            }

            /// <summary>
            /// Zero or less falls back to DEFAULT_MARK_COUNT. When not silent, the callback gets
            /// the count actually applied.
            /// </summary>
            public override void SetCount(int verticalLinesAmount, bool isSilent)
            {
                if (verticalLinesAmount > 0)
                {
                    SetVerticalLines(verticalLinesAmount);
                    if (!isSilent)
                    {
                        bg.onVerticalLineCountChangedAction(verticalLineCount);
                    }
                }
                else
                {
                    SetDefaultAmountOfLinesVerticalToDash(isSilent);
                }
            }

            private void SetDefaultAmountOfLinesVerticalToDash(bool isSilent)
            {
                SetVerticalLines(DEFAULT_MARK_COUNT);
                if (!isSilent)
                {
                    bg.onVerticalLineCountChangedAction(verticalLineCount);
                }
            }

            private void SetVerticalLines(int verticalLinesAmount)
            {
                bg.TryClearMeshArray(verticalLines);
                verticalLineCount = verticalLinesAmount;
                verticalLines = new MeshLine[verticalLineCount];
                horizontalPositionsForVerticals = new List<float>();
                verticalPositionsForVerticals = new List<float>();
                InitHorizontalPositionsForVerticals();
                InitVerticalPositionsForVerticals();

                CreateVerticalLines();
            }
            /// <summary>
            /// Lines sit at width / count * i for i = 1…count, measured from zero. Width 4 with 10
            /// lines gives 0.4 … 4.0, so the last line is on the right edge.
            /// </summary>
            protected override void InitHorizontalPositionsForVerticals()
            {
                horizontalPositionsForVerticals.Clear();
                var xForVerticalScaleFactor = (bg.bounds.Right - bg.bounds.Left) / verticalLineCount;
                for (int i = 1; i <= verticalLineCount; i++)
                {
                    horizontalPositionsForVerticals.Add(xForVerticalScaleFactor * i);
                }
            }

            /// <summary>
            /// Updates existing meshes in place. Relies on the position count still matching
            /// verticalLines.
            /// </summary>
            public override void RedrawVerticalLines()
            {
                Debug.Log("RedrawVerticalLines");
                var points = new List<NullableTimedValue>();

                for (int i = 0; i < horizontalPositionsForVerticals.Count; i++)
                {
                    for (int k = 0; k < verticalPositionsForVerticals.Count; k++)
                    {
                        points.Add(new NullableTimedValue(horizontalPositionsForVerticals[i], verticalPositionsForVerticals[k]));
                    }
                    verticalLines[i].UpdatePoints(points);
                    verticalLines[i].SetupMeshData(bg.color);
                    verticalLines[i].Draw(true);
                    points.Clear();
                }
            }

            public override void TryUpdateDynamicGridFreq(int freq)
            {
                Debug.Log($"TryUpdateDynamicGridFreq in StaticLineDrawer");
            }
        }

        /// <summary>
        /// Places a line at each multiple of the period that falls inside the visible time window.
        /// Every mesh is built at x = 0 and then moved with RectTransform anchors to its fraction
        /// of the width, so window scrolls only move lines and never rebuild them.
        /// </summary>
        private class DynamicLineDrawer : VerticalLineDrawer
        {
            public override bool IsStatic => false;

            /// <summary>
            /// Always at least 1, enforced by GetCurrentGridPeriod and TryUpdateDynamicGridFreq.
            /// </summary>
            private int secondsBetweenLines;

            public const int DEFAULT_PERIOD = 2;

            /// <summary>
            /// Fraction of the width for each visible line, parallel to currentHorizontalTimesMS.
            /// </summary>
            private List<float> currentHorizontalPositions = new List<float>();

            /// <summary>
            /// Time in ms of each visible line. Both lists are returned by reference and cleared on
            /// every recompute.
            /// </summary>
            private List<long> currentHorizontalTimesMS = new List<long>();

            public DynamicLineDrawer(GraphWindowBackground bg, string secondsBetweenLinesAsStr) : base(bg)
            {
                secondsBetweenLines = GetCurrentGridPeriod(secondsBetweenLinesAsStr);
            }

            /// <summary>
            /// "5" gives 5, "0" or a negative gives 1, and unparsable text gives DEFAULT_PERIOD
            /// (2).
            /// </summary>
            private int GetCurrentGridPeriod(string secondsBetweenLinesAsStr)
            {
                if (int.TryParse(secondsBetweenLinesAsStr, out int result))
                {
                    if (result < 1)
                    {
                        return 1;
                    }
                    else
                    {
                        return result;
                    }
                }
                else
                {
                    return DEFAULT_PERIOD;
                }
            }

            public override void Init(GraphTimeWindowHolder timeWindowHolder)
            {
                base.Init(timeWindowHolder);
                // Removing before adding keeps repeated Init calls with the same holder from
                // subscribing twice.
                timeWindowHolder.OnTimeRangeUpdated -= OnTimeRangeUpdated;
                timeWindowHolder.OnTimeRangeUpdated += OnTimeRangeUpdated;
                timeWindowHolder.OnTimeWindowUpdated -= OnTimeWindowUpdated;
                timeWindowHolder.OnTimeWindowUpdated += OnTimeWindowUpdated;
                SetupLines();
            }

            public override void Dispose()
            {
                base.Dispose();
                if (timeHolder != null)
                {
                    timeHolder.OnTimeRangeUpdated -= OnTimeRangeUpdated;
                    timeHolder.OnTimeWindowUpdated -= OnTimeWindowUpdated;
                }
            }


            public override (List<float> horizontalsPositions, List<long> horizontalsTimes) GetHorizontalPositionsAndTimes()
            {
                return (currentHorizontalPositions, currentHorizontalTimesMS);
            }

            public override void OnDestroy()
            {
                if (timeHolder != null)
                {
                    timeHolder.OnTimeRangeUpdated -= OnTimeRangeUpdated;
                    timeHolder.OnTimeWindowUpdated -= OnTimeWindowUpdated;
                }
            }

            /// <summary>
            /// The visible span changed, so the number of lines may change and a full rebuild is
            /// needed.
            /// </summary>
            private void OnTimeRangeUpdated(int newMsOnScreen)
            {
                SetupLines();
            }

            /// <summary>
            /// The window only moved, so the same meshes are repositioned without being rebuilt.
            /// </summary>
            private void OnTimeWindowUpdated()
            {
                InitHorizontalPositionsForVerticals();
                SwitchAndMoveLines();
            }

            /// <summary>
            /// Destroys the old meshes and builds enough new ones for the current span. Lines not
            /// needed are hidden by SwitchAndMoveLines.
            /// </summary>
            private void SetupLines()
            {
                bg.TryClearMeshArray(verticalLines);
                // Ceiling of span / period. 10000 ms at 3 s gives 9999 / 3000 + 1 = 4, and 9000 ms
                // gives 2 + 1 = 3.
                int linesCount = (timeHolder.MsOnScreen - 1) / (secondsBetweenLines * 1000) + 1;
                verticalLines = new MeshLine[linesCount];
                horizontalPositionsForVerticals = new List<float>();
                verticalPositionsForVerticals = new List<float>();
                InitHorizontalPositionsForVerticals();
                InitVerticalPositionsForVerticals();

                CreateVerticalLines();
                SwitchAndMoveLines();
            }

            public override void RedrawVerticalLines()
            {
                SetupLines();
            }

            /// <summary>
            /// Meshes past the computed positions are hidden. The rest are shown and anchored at
            /// their width fraction with anchorMin equal to anchorMax, so each line's position
            /// follows that fraction of the parent rect.
            /// </summary>
            private void SwitchAndMoveLines()
            {
                for (int i = 0; i < verticalLines.Length; i++)
                {
                    var lineRT = verticalLines[i].GetRectTransform();
                    if (i >= horizontalPositionsForVerticals.Count)
                    {
                        verticalLines[i].Hide();
                    }
                    else
                    {
                        verticalLines[i].Reveal(bg.color);
                        lineRT.anchorMin = new Vector2(currentHorizontalPositions[i], 0f);
                        lineRT.anchorMax = new Vector2(currentHorizontalPositions[i], 0f);
                    }
                }
            }

            /// <summary>
            /// Every point has x = 0. Horizontal placement comes only from the anchors set in
            /// SwitchAndMoveLines.
            /// </summary>
            protected override void CreateVerticalLines()
            {
                var points = new List<NullableTimedValue>();
                var canvasScale = CanvasCL.Instance.CanvasScale;
                for (int i = 0; i < verticalLines.Length; i++)
                {
                    for (int k = 0; k < verticalPositionsForVerticals.Count; k++)
                    {
                        points.Add(new NullableTimedValue(0, verticalPositionsForVerticals[k]));
                    }

                    var line = new MeshLine("VerticalDashedLine", points, bg.thickness * canvasScale, bg.transform, bg.color, true);
                    line.Draw(true);
                    verticalLines[i] = line;
                    points.Clear();
                }
            }

            /// <summary>
            /// Example: period 2 s, 10000 ms on screen, width 5, start 3000. The first multiple is
            /// 4000, at x = 0.5, and each line after it is 1 unit further, giving times 4000 …
            /// 12000 at x = 0.5 … 4.5. When the start is itself a multiple, such as 4000, that line
            /// is skipped and counting begins at 6000.
            /// </summary>
            protected override void InitHorizontalPositionsForVerticals()
            {
                horizontalPositionsForVerticals.Clear();
                var msBetweenLines = secondsBetweenLines * 1000;
                var boundsDistance = (bg.bounds.Right - bg.bounds.Left);

                var posPerscentChangeValue = msBetweenLines / (float)timeHolder.MsOnScreen;
                var positionDistance = boundsDistance * posPerscentChangeValue;

                currentHorizontalPositions.Clear();
                currentHorizontalTimesMS.Clear();

                var timesStart = timeHolder.RelTimesEdges.start;
                var currentVerticalTimeMS = timesStart;
                var firstDividedByPSB = GetClosestDividend(currentVerticalTimeMS, msBetweenLines);
                if (firstDividedByPSB == currentVerticalTimeMS)
                {
                    firstDividedByPSB += msBetweenLines;
                    currentVerticalTimeMS += msBetweenLines;
                }

                // Distance from the left edge, measured from zero rather than from bounds.Left.
                var currentHorizontalPos = (firstDividedByPSB - timesStart) / (float)timeHolder.MsOnScreen * boundsDistance;

                // The small negative tolerance keeps a line that lands exactly on the right edge
                // despite float error.
                while ((boundsDistance - currentHorizontalPos) > -0.0001f)
                {
                    var nextDividedByPSBTimesMS = GetClosestDividend(currentVerticalTimeMS, msBetweenLines);
                    currentHorizontalTimesMS.Add(nextDividedByPSBTimesMS);
                    horizontalPositionsForVerticals.Add(currentHorizontalPos);
                    var nextHorizontalPosPercent = currentHorizontalPos / boundsDistance;
                    currentHorizontalPositions.Add(nextHorizontalPosPercent);
                    currentVerticalTimeMS += msBetweenLines;
                    currentHorizontalPos += positionDistance;
                }
            }

            /// <summary>
            /// Rounds up to the next multiple of divisor. For example, (3000, 2000) gives 4000 and
            /// (4000, 2000) gives 4000.
            /// </summary>
            private long GetClosestDividend(long currentPoint, long divisor)
            {
                return (currentPoint + divisor - 1) / divisor * divisor;
            }

            /// <summary>
            /// Values below 1 are raised to 1, then the lines are rebuilt. The time holder must
            /// already be set.
            /// </summary>
            public override void TryUpdateDynamicGridFreq(int freq)
            {
                int newFreq = freq;
                if (newFreq < 1)
                {
                    newFreq = 1;
                }
                secondsBetweenLines = newFreq;
                SetupLines();
            }

            public override void ForceRedraw()
            {
                SetupLines();
            }

            /// <summary>
            /// Counts are derived from the period in dynamic mode, so callers must check IsStatic
            /// first.
            /// </summary>
            public override void SetCount(int verticalLinesAmount, bool isSilent)
            {
                throw new NotSupportedException();
            }

            public override int GetVerticalLineCount()
            {
                throw new NotSupportedException();
            }
        }
    }
}
