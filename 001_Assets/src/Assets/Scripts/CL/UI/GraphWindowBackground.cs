using CL;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.CL.UI
{
    /// <summary>
    /// Класс, описывающий бэкграунд канваса графика
    /// </summary>
    //Навык 2 уровня
    public class GraphWindowBackground : MonoBehaviour
    {
        [SerializeField]
        GameObject go;

        //границы канваса (отдельные значения)
        BoundPositions bounds;

        //Количество меток по умолчанию
        private const int DEFAULT_MARK_COUNT = 10;


        //горизонтальные линии
        Assets.Scripts.CL.GraphRendering.MeshLine[] horizontalLines;
        /// <summary>
        /// X values along each horizontal line, in pairs of dash start and dash end.
        /// </summary>
        List<float> horizontalPositionsForHorizontals;
        /// <summary>
        /// Y value of each horizontal line, one per line.
        /// </summary>
        List<float> verticalPositionsForHorizontals;

        //вертикальные линии
        Assets.Scripts.CL.GraphRendering.MeshLine[] verticalLines;
        /// <summary>
        /// X value of each vertical line, one per line.
        /// </summary>
        List<float> horizontalPositionsForVerticals;
        /// <summary>
        /// Y values along each vertical line, in pairs of dash start and dash end.
        /// </summary>
        List<float> verticalPositionsForVerticals;

        [SerializeField]
        private Color color = Color.white;
        [SerializeField]
        private float thickness = 1.2f;

        //толщина используемой точки (чем больше, тем больше ratio -> 0.1f - будет в 100 раз тоньше, если будет dashCountPerUnit = 10)
        private float dashRatio = 0.35f;
        //Сколько используемых точек будет на 1 юнит
        private int dashCountPerUnit = 10;

        /// <summary>
        /// Изменяемое пользователем количество горизонтальных линий
        /// </summary>
        public int HorizontalLineCount { get; private set; } = 10;
        /// <summary>
        /// Изменяемое пользователем количество вертикальных линий
        /// </summary>
        public int VerticalLineCount { get; private set; } = 10;

        /// <summary>
        /// Инициализация (установка границ канваса)
        /// </summary>
        /// <param name="bounds"></param>
        public void Init(BoundPositions bounds)
        {
            SetBounds(bounds);
        }

        /// <summary>
        /// Установка границ канваса
        /// </summary>
        /// <param name="bounds"></param>
        private void SetBounds(BoundPositions bounds)
        {
            this.bounds = bounds;
        }

        #region BackGround Update UI

        /// <summary>
        /// Инициализация элемента, вызывающего функции при изменении количества горизонтальных и вертикальных линий на канвасе (создание точек для линии можно выбрать и в тулзах, и на канвасе, в принципе)
        /// </summary>
        /// <param name="OnAmountOfHorizontalLinesChanged"></param>
        /// <param name="OnAmountOfVerticalLinesChanged"></param>
        public void InitActionsForLinesCountChanged(System.Action<int> OnAmountOfHorizontalLinesChanged, System.Action<int> OnAmountOfVerticalLinesChanged)
        {
            onAmountOfHorizontalLinesChanged = OnAmountOfHorizontalLinesChanged;
            onAmountOfVerticalLinesChanged = OnAmountOfVerticalLinesChanged;
        }

        /// <summary>
        /// Задает количество горизонтальных линий 
        /// </summary>
        /// <param name="horizontalLinesAmount"></param>
        public void SetAmountOfLinesHorizontalToDash(int horizontalLinesAmount, bool isSilent)
        {
            // Zero must never reach SetHorizontalLines, since the gap divides by the line count.
            if (horizontalLinesAmount > 0)
            {
                SetHorizontalLines(horizontalLinesAmount);
                if (!isSilent)
                    onAmountOfHorizontalLinesChanged(HorizontalLineCount);
            }
            else
            {
                SetDefaultAmountOfLinesHorizontalToDash(isSilent);
            }
        }

        /// <summary>
        /// Задает количество горизонтальных линий по умолчанию
        /// </summary>
        /// <param name="isSilent"></param>
        public void SetDefaultAmountOfLinesHorizontalToDash(bool isSilent)
        {
            SetHorizontalLines(DEFAULT_MARK_COUNT);
            if (!isSilent)
                onAmountOfHorizontalLinesChanged(HorizontalLineCount);
        }

        /// <summary>
        /// Создание горизонтальных линий для вывода на канвас (вывод на экран с помощью <see cref="Assets.Scripts.CL.GraphRendering.MeshLine"/>)
        /// </summary>
        /// <param name="horizontalLinesAmount"></param>
        private void SetHorizontalLines(int horizontalLinesAmount)
        {
            // Old line objects are destroyed before the array is replaced, so they do not stay in
            // the scene.
            TryClearMeshArray(horizontalLines);
            HorizontalLineCount = horizontalLinesAmount;
            horizontalLines = new Assets.Scripts.CL.GraphRendering.MeshLine[HorizontalLineCount];
            horizontalPositionsForHorizontals = new List<float>();
            verticalPositionsForHorizontals = new List<float>();
            // Positions are built before CreateHorizontalLines, which reads them.
            InitHorizontalPositionsForHorizontals();
            InitVerticalPositionsForHorizontals();
            CreateHorizontalLines();
        }

        /// <summary>
        /// Задает количество вертикальных линий
        /// </summary>
        /// <param name="verticalLinesAmount"></param>
        public void SetAmountOfLinesVerticalToDash(int verticalLinesAmount, bool isSilent)
        {
            if (verticalLinesAmount > 0)
            {
                SetVerticalLines(verticalLinesAmount);
                if (!isSilent)
                    onAmountOfVerticalLinesChanged(VerticalLineCount);
            }
            else
            {
                SetDefaultAmountOfLinesVerticalToDash(isSilent);
            }
        }

        /// <summary>
        /// Задает количество вертикальных линий по умолчанию
        /// </summary>
        /// <param name="isSilent"></param>
        public void SetDefaultAmountOfLinesVerticalToDash(bool isSilent)
        {
            SetVerticalLines(DEFAULT_MARK_COUNT);
            if (!isSilent)
                onAmountOfVerticalLinesChanged(VerticalLineCount);

        }

        System.Action<int> onAmountOfHorizontalLinesChanged = a => { };
        System.Action<int> onAmountOfVerticalLinesChanged = a => { };
        /// <summary>
        /// Создание вертикальных линий для вывода на канвас (вывод на экран с помощью <see cref="Assets.Scripts.CL.GraphRendering.MeshLine"/>)
        /// </summary>
        /// <param name="verticalLinesAmount"></param>
        private void SetVerticalLines(int verticalLinesAmount)
        {
            // Old vertical lines are destroyed first so repeated calls do not pile up objects.
            TryClearMeshArray(verticalLines);
            VerticalLineCount = verticalLinesAmount;
            verticalLines = new Assets.Scripts.CL.GraphRendering.MeshLine[VerticalLineCount];
            horizontalPositionsForVerticals = new List<float>();
            verticalPositionsForVerticals = new List<float>();
            // Positions must exist before CreateVerticalLines reads them.
            InitHorizontalPositionsForVerticals();
            InitVerticalPositionsForVerticals();
            CreateVerticalLines();
        }

        private void ResetPositionsAndInitNew()
        {
            horizontalPositionsForVerticals = new List<float>();
            verticalPositionsForVerticals = new List<float>();
            InitHorizontalPositionsForVerticals();
            InitVerticalPositionsForVerticals();
        }


        /// <summary>
        /// Попытка очистить массив <see cref="Assets.Scripts.CL.GraphRendering.MeshLine"/>
        /// </summary>
        /// <param name="linesArray">массив с линиями</param>
        /// <returns></returns>
        private bool TryClearMeshArray(Assets.Scripts.CL.GraphRendering.MeshLine[] linesArray)
        {
            // Null before the first build; returns false then and does nothing.
            if (linesArray != null)
            {
                foreach (var line in linesArray)
                {
                    line.DestroyMeshLineObj();
                }
                // The entries are set to null after destroying, and the caller then replaces the
                // array.
                System.Array.Clear(linesArray, 0, linesArray.Length);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Action, добавляемый в событие, вызываемое при изменении толщины линий фона
        /// </summary>
        private event System.Action<float> onDashedLinesThicknessUpdated = a => { };

        /// <summary>
        /// Инициализация элемента, вызывающего функции при изменении толщины линий фона (создание на тулзах или на канвасе окна с ползунком, чтобы изменять толщину вызывая какое-либо событие, можно например в тулзах, и на канвасе)
        /// </summary>
        /// <param name="OnDashedLinesThicknessUpdated"></param>
        public void InitActionForDashedLinesThickness(System.Action<float> OnDashedLinesThicknessUpdated)
        {
            onDashedLinesThicknessUpdated = OnDashedLinesThicknessUpdated;
        }

        /// <summary>
        /// Отписка от события изменения толщины линий фона
        /// </summary>
        public void UsnsubscribeFromAction()
        {
            // Resets to an empty action so the event can still be raised without a null check.
            onDashedLinesThicknessUpdated = a => { };
        }

        /// <summary>
        /// Устанавливает толщину линий для удобства пользователя в процентном соотношении
        /// </summary>
        /// <param name="thicknessPercent"></param>
        public void SetThicknessOfLines(float thicknessPercent, bool isSilent)
        {
            if (global::CL.UI.GraphBlockLinesThickness.IsInPercentRange(thicknessPercent))
            {
                // The silent flag is passed on, so the line count callbacks follow the same rule.
                SetThickness(thicknessPercent, isSilent);
                if (!isSilent)
                    onDashedLinesThicknessUpdated(thicknessPercent);
            }
            else
            {
                SetDefaultThicknessOfLines(isSilent);
                return;
            }
        }
        /// <summary>
        /// Задает толщину линий по умолчанию
        /// </summary>
        public void SetDefaultThicknessOfLines(bool isSilent)
        {
            // Zero percent maps to the lower end of the 1 to 3 range.
            SetThickness(0, isSilent);
            if (!isSilent)
                onDashedLinesThicknessUpdated(0);
        }

        /// <summary>
        /// Устанавливает толщину линий и изменяет линии в соответствии с их значениями
        /// </summary>
        /// <param name="newThicknessPercent"></param>
        private void SetThickness(float newThicknessPercent, bool isSilent)
        {
            // Every line is rebuilt because the mesh width is fixed when a line is made.
            thickness = GetThicknessByPercent(newThicknessPercent);
            SetAmountOfLinesVerticalToDash(VerticalLineCount, isSilent);
            SetAmountOfLinesHorizontalToDash(HorizontalLineCount, isSilent);
        }

        /// <summary>
        /// Получить толщину линий, представленную в "мировых параметрах", по их толщине, представленной в процентном соотношении к какому-либо значению в от 0 до 100%
        /// </summary>
        /// <param name="thicknessPercent"></param>
        /// <returns></returns>
        private float GetThicknessByPercent(float thicknessPercent)
        {
            // Maps a percent to a width between 1 and 3, matching MIN_THICKNESS and MAX_THICKNESS.
            var result = global::CL.UI.GraphBlockLinesThickness.GetThicknessByPercent(1, 3, thicknessPercent);
            return result;
        }

        #endregion

        /// <summary>
        /// пересчитывает позиции линий, если изменились границы
        /// </summary>
        /// <param name="bounds"></param>
        public void OnBoundsChanged(BoundPositions bounds)
        {
            var isRightBoundUpdated = false;
            var isTopBoundUpdated = false;
            // The tolerance stops tiny float differences from causing a redraw.
            if (Mathf.Abs(bounds.Right - this.bounds.Right) > TOLERANCE)
            {
                isRightBoundUpdated = true;
            }
            if (Mathf.Abs(bounds.Top - this.bounds.Top) > TOLERANCE)
            {
                isTopBoundUpdated = true;
            }

            // A new width moves the dash points of horizontal lines and the X values of vertical
            // lines.
            if (isRightBoundUpdated)
            {
                SetBounds(bounds);
                InitHorizontalPositionsForHorizontals();
                InitHorizontalPositionsForVerticals();
            }
            // A new height moves the Y values of horizontal lines and the dash points of vertical
            // lines.
            if (isTopBoundUpdated)
            {
                SetBounds(bounds);
                InitVerticalPositionsForHorizontals();
                InitVerticalPositionsForVerticals();
            }

            if (isRightBoundUpdated || isTopBoundUpdated)
            {
                // Existing meshes are updated in place; the line counts stay the same, so the
                // arrays still fit.
                RedrawLines();
            }
        }


        #region BackGround Init

        /// <summary>
        /// Инициализация точек горизонтальных линий по ширине
        /// <para> чтобы горизонтальная линия была пунктирной, необходим "разрыв" - горизонтальная линия существует лишь в определенных элементах "разрыва"</para>
        /// </summary>
        private void InitHorizontalPositionsForHorizontals()
        {
            horizontalPositionsForHorizontals.Clear();
            // Dash count is width times dashCountPerUnit, rounded; for a width of 2 this gives 20
            // dashes with a step of 0.1.
            var neededOffsetPointCount = Mathf.RoundToInt((bounds.Right - bounds.Left) * dashCountPerUnit);
            // A width under 0.05 rounds to zero dashes, and this division then gives infinity or
            // NaN while the loop adds nothing.
            var verticalOffset = (bounds.Right - bounds.Left) / neededOffsetPointCount;
            var dashOffset = verticalOffset * dashRatio;
            for (int i = 0; i < neededOffsetPointCount; i++)
            {
                var verticalPosition = bounds.Left + verticalOffset * i;
                horizontalPositionsForHorizontals.Add(verticalPosition);
                // Each dash adds two points, a start and an end, so the list always holds twice as
                // many points.
                horizontalPositionsForHorizontals.Add(verticalPosition + dashOffset);
            }
        }

        /// <summary>
        /// Инициализация горизонтальных линий (расстановка по высоте)
        /// </summary>
        private void InitVerticalPositionsForHorizontals()
        {
            verticalPositionsForHorizontals.Clear();
            // For a height of 5 and 10 lines the gap is 0.5, giving Y values 0.5, 1.0 up to 5.0.
            var gap = (bounds.Top - bounds.Bottom) / HorizontalLineCount;
            for (int i = 0; i < HorizontalLineCount; i++)
            {
                // Values count from zero, not from bounds.Bottom, and the last line lands on the
                // top edge when Bottom is zero.
                verticalPositionsForHorizontals.Add(gap * (i + 1));
            }
        }

        /// <summary>
        /// Создание и задание горизонтальных линий для вывода на канвас
        /// </summary>
        private void CreateHorizontalLines()
        {
            // One list is reused for each line and cleared after use, so the line must not keep
            // the list it was given.
            var points = new List<NullableTimedValue>();
            var canvasScale = CanvasCL.Instance.CanvasScale;
            for (int i = 0; i < HorizontalLineCount; i++)
            {
                for (int j = 0; j < horizontalPositionsForHorizontals.Count; j++)
                {
                    points.Add(new NullableTimedValue(horizontalPositionsForHorizontals[j], verticalPositionsForHorizontals[i]));
                }
                // The width is multiplied by the canvas scale so lines look the same at any canvas
                // size.
                var line = new Assets.Scripts.CL.GraphRendering.MeshLine("HorizontalDashedLine", points, thickness * canvasScale, transform, color, true);
                line.Draw(true);
                horizontalLines[i] = line;
                points.Clear();
            }
        }
        /// <summary>
        /// Инициализация вертикальных линий (расстановка по ширине)
        /// </summary>
        private void InitHorizontalPositionsForVerticals()
        {
            horizontalPositionsForVerticals.Clear();
            // Width divided by count; for a width of 4 and 10 lines the X values are 0.4, 0.8 up
            // to 4.0.
            var gap = (bounds.Right - bounds.Left) / VerticalLineCount;
            // Starts at 1 so no line is placed at zero; the last one lands on Right when Left is
            // zero.
            for (int i = 1; i <= VerticalLineCount; i++)
            {
                horizontalPositionsForVerticals.Add(gap * i);
            }
        }
        /// <summary>
        /// Инициализация точек вертикальных линий по высоте
        /// <para> чтобы вертикальная линия была пунктирной, необходим "разрыв" - вертикальная линия существует лишь в определенных элементах "разрыва"</para>
        /// </summary>
        private void InitVerticalPositionsForVerticals()
        {
            verticalPositionsForVerticals.Clear();
            // Dash count is height times dashCountPerUnit; a height of 3 gives 30 dashes with a
            // step of 0.1.
            var neededOffsetPointCount = Mathf.RoundToInt((bounds.Top - bounds.Bottom) * dashCountPerUnit);
            var horizontalOffset = (bounds.Top - bounds.Bottom) / neededOffsetPointCount;
            var dashOffset = horizontalOffset * dashRatio;
            for (int i = 0; i < neededOffsetPointCount; i++)
            {
                var horizontalPosition = bounds.Bottom + horizontalOffset * i;
                verticalPositionsForVerticals.Add(horizontalPosition);
                // Start and end of each dash are stored together as a pair.
                verticalPositionsForVerticals.Add(horizontalPosition + dashOffset);
            }
        }
        /// <summary>
        /// Создание и задание вертикальных линий для вывода на канвас
        /// </summary>
        private void CreateVerticalLines()
        {
            var points = new List<NullableTimedValue>();
            var canvasScale = CanvasCL.Instance.CanvasScale;
            for (int i = 0; i < VerticalLineCount; i++)
            {
                for (int j = 0; j < verticalPositionsForVerticals.Count; j++)
                {
                    // The X value stays the same for every point on one vertical line.
                    points.Add(new NullableTimedValue(horizontalPositionsForVerticals[i], verticalPositionsForVerticals[j]));
                }
                var line = new Assets.Scripts.CL.GraphRendering.MeshLine("VerticalDashedLine", points, thickness * canvasScale, transform, color, true);
                line.Draw(true);
                verticalLines[i] = line;
                points.Clear();
            }
        }

        private const float TOLERANCE = 0.00001f;

        private const float MIN_THICKNESS = 1;
        private const float MAX_THICKNESS = 3;

        /// <summary>
        /// Обновление линий
        /// </summary>
        private void RedrawLines()
        {
            // Expects both line arrays to be filled already, so it only follows a build with the
            // same counts.
            var points = new List<NullableTimedValue>();
            for (int i = 0; i < HorizontalLineCount; i++)
            {
                for (int j = 0; j < horizontalPositionsForHorizontals.Count; j++)
                {
                    points.Add(new NullableTimedValue(horizontalPositionsForHorizontals[j], verticalPositionsForHorizontals[i]));
                }
                // One list is shared by all lines and cleared after each, as in the create
                // methods.
                horizontalLines[i].UpdatePoints(points);
                horizontalLines[i].SetupMeshData(color);
                horizontalLines[i].Draw(true);
                points.Clear();
            }
            for (int i = 0; i < VerticalLineCount; i++)
            {
                for (int j = 0; j < verticalPositionsForVerticals.Count; j++)
                {
                    points.Add(new NullableTimedValue(horizontalPositionsForVerticals[i], verticalPositionsForVerticals[j]));
                }
                verticalLines[i].UpdatePoints(points);
                verticalLines[i].SetupMeshData(color);
                verticalLines[i].Draw(true);
                points.Clear();
            }
        }
        /// <summary>
        /// Установка масштаба
        /// </summary>
        /// <param name="scale"></param>
        public void SetScale(float scale)
        {
            // Throws if either set of lines has not been built yet.
            foreach (var line in horizontalLines)
            {
                line.SetScale(scale);
            }
            foreach (var line in verticalLines)
            {
                line.SetScale(scale);
            }
        }

        bool redrawOnEnable = false;
        /// <summary>
        /// Only after bounds are set is there something to redraw when the component is enabled
        /// again.
        /// </summary>
        private void OnDisable()
        {
            //проблемка с linerendererом - не отображается, если выключен, в rectTransform становится ширина = 0, высота = 0, позиция вершин меняется
            if (this.bounds != null)
                redrawOnEnable = true;
        }

        /// <summary>
        /// Rebuilds silently, so no count callbacks run on enable.
        /// </summary>
        private void OnEnable()
        {
            if (!redrawOnEnable)
                return;
            redrawOnEnable = false;
            SetAmountOfLinesHorizontalToDash(HorizontalLineCount, true);
            SetAmountOfLinesVerticalToDash(VerticalLineCount, true);
        }

        /// <summary>
        /// Rebuilds both sets with their current counts, without calling the callbacks.
        /// </summary>
        public void ForceRedraw()
        {
            SetAmountOfLinesHorizontalToDash(HorizontalLineCount, true);
            SetAmountOfLinesVerticalToDash(VerticalLineCount, true);
        }
    }
    #endregion

    /// <summary>
    /// Класс для работы с границами экрана (вычисление границ + удобное хранение).
    /// </summary>
    //Навык 2 уровня
    public class BoundPositions
    {
        /// <summary>
        /// Верхняя часть экрана в мировых координатах
        /// </summary>
        public float Top { get; private set; }
        /// <summary>
        /// Правая часть экрана в мировых координатах
        /// </summary>
        public float Right { get; private set; }
        /// <summary>
        /// Нижняя часть экрана в мировых координатах
        /// </summary>
        public float Bottom { get; private set; }
        /// <summary>
        /// Левая часть экрана в мировых координатах
        /// </summary>
        public float Left { get; private set; }

        /// <summary>
        /// Конструктор для создания границ
        /// </summary>
        /// <param name="top">Верхняя часть экрана в мировых координатах</param>
        /// <param name="right">Правая часть экрана в мировых координатах</param>
        /// <param name="bottom">Нижняя часть экрана в мировых координатах</param>
        /// <param name="left">Левая часть экрана в мировых координатах</param>
        public BoundPositions(float top, float right, float bottom, float left)
        {
            Top = top;
            Right = right;
            Bottom = bottom;
            Left = left;
        }

        /// <summary>
        /// Метод, добавляющий отступы в края границ
        /// </summary>
        /// <param name="graphOffset">Отступ для элементов графика</param>
        /// <param name="bottomOffsetPercent">Отступ в процентах для нижней границы в соотношении с размером канваса</param>
        /// <param name="leftOffsetPercent">Отступ в процентах для левой границы в соотношении с размером канваса</param>
        public void AddOffsets(float graphOffset, float bottomOffsetPercent, float leftOffsetPercent)
        {
            // Sizes are read before any edge changes, so every offset uses the original size.
            var canvasHeight = Top - Bottom;
            var canvasWidth = Right - Left;
            Top -= canvasHeight * graphOffset * 2;
            Right -= canvasWidth * graphOffset;
            Bottom += canvasHeight * bottomOffsetPercent;
            Left += canvasWidth * leftOffsetPercent;
        }

        public override string ToString()
        {
            return string.Format("T {0}, R {1}, B {2}, L {3} ", Top, Right, Bottom, Left);
        }
    }
}
