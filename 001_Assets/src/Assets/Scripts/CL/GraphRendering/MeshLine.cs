/*
 * Owns one graph line on screen. It creates a child GameObject on the UI layer with a
 * zero-anchored RectTransform and a sloped or stepped MeshDrawer, keeps its own copy of the
 * points, thickness and color, and forwards drawing, coloring and update-toggling calls to that
 * drawer. The constructor copies the points first, because the drawer's arrays are sized from
 * them. After UpdatePoints changes the point count, ResetMeshSize resizes those arrays to match
 * the new list.
 */
using UnityEngine;

namespace Assets.Scripts.CL.GraphRendering
{
    public class MeshLine
    {
        private GameObject lineGameObject;
        private MeshDrawer meshDrawerComponent;
		
        protected System.Collections.Generic.List<NullableTimedValue> points;
        private Color32 color;
        private float thickness;//width;
        
        private RectTransform ownRect;
        private bool isHidden;
		
        /// <summary>
        /// Alpha zero. Hide uses it to make the line invisible without destroying its mesh.
        /// </summary>
        private static readonly Color32 fullyTransparent = new Color32(0, 0, 0, 0);

        public Color32 LineColor
        {
            get => color;
            // Storing the color and then pushing it to every vertex keeps the field and the mesh
            // colors in step.
            set
            {
                color = value;
                SetColor(value);
            }
        }

        public RectTransform GetRectTransform() => ownRect;

        ///> <summary>Конструктор - создание вспомогательного объекта для отрисовки</summary>
        public MeshLine(string name, System.Collections.Generic.List<NullableTimedValue> points, float thickness, Transform parentTransform, Color color,
            bool sloped)
        {
            // Points must be stored before SetupMeshData, which sizes the drawer arrays from
            // points.Count.
            UpdatePoints(points);
            this.thickness = thickness;
            
            lineGameObject = InitializeLineGameObject(name, parentTransform, "UI");
            InitializeTransform(lineGameObject);

            InitializeMeshDrawerComponent(lineGameObject, sloped, name);
            
            SetupMeshData(color);
        }

        public void Hide()
        {
            // Hide overwrites the stored color with the transparent one, which is why Reveal takes
            // the color to restore as an argument.
            if (isHidden)
            {
                return;
            }

            LineColor = fullyTransparent;
            isHidden = true;
        }
        public void Reveal(Color32 newColor)
        {
            // Acts only after a Hide call, so calling Reveal twice does nothing the second time.
            if (!isHidden)
            {
                return;
            }

            LineColor = newColor;
            isHidden = false;
        }

        //Создает необходимый объект
        private GameObject InitializeLineGameObject(string name, Transform parentTransform, string layerName)
        {
            GameObject editableGameObject = new GameObject(name);
            // Passing true keeps the object's world position when it is parented.
            editableGameObject.transform.SetParent(parentTransform, true);
            editableGameObject.layer = LayerMask.NameToLayer(layerName);
            return editableGameObject;
        }

        //Выбирается MeshDrawer (Скрипт рисующий линии для конкретных данных, присоединяющий его к созданному объекту и устанавливающий нужные ссылки и материал)
        private void InitializeMeshDrawerComponent(GameObject lineGameObject, bool sloped, string name)
        {
            if (sloped)
            {
                meshDrawerComponent = lineGameObject.AddComponent<MeshDrawerSloped>();
            }
            else
            {
                // Any value of sloped other than true gives the stepped drawer, which draws
                // horizontal-then-vertical steps.
                meshDrawerComponent = lineGameObject.AddComponent<MeshDrawerStepped>();
            }
            meshDrawerComponent.SetupMesh(name);
        }
        //Задается структура объекта
        private void InitializeTransform(GameObject lineGameObject)
        {
            // Anchors, offsets and pivot are all zero, so the rect's origin sits at the parent's
            // lower-left corner and mesh coordinates are measured from there.
            RectTransform ownRect = lineGameObject.AddComponent<RectTransform>();
            ownRect.offsetMin = Vector2.zero;
            ownRect.offsetMax = Vector2.zero;
            ownRect.anchorMin = Vector2.zero;
            ownRect.anchorMax = Vector2.zero;
            ownRect.pivot = Vector2.zero;
            ownRect.anchoredPosition3D = Vector3.zero;
            this.ownRect = ownRect;
        }
		
        public void SetupMeshData(Color color)
        {
            // The arrays are sized first because setting LineColor writes into the color array.
            meshDrawerComponent.SetupVertsAndColorsArrays(points.Count);
            LineColor = color;
        }
        /// <summary>
        /// Same as SetupMeshData but reapplies the stored color. After Hide, that stored color is
        /// the transparent one.
        /// </summary>
        public void ResetMeshSize()
        {
            meshDrawerComponent.SetupVertsAndColorsArrays(points.Count);
            LineColor = color;
        }//Когда мы добавляем в определенный меш вершин выделяется память

        //Нужно обратить внимание, что расчет идет от (pointsAdded-1), т.к. первоначально все равно никакие ребра не рисовались		
        public void Draw(bool splitPairs = false)
        {
            // Rebuilds every segment starting from the first point.
            meshDrawerComponent.CalculateVertices(0, points, thickness, splitPairs);
        }

        public void DrawOnlyNew(int pointsAdded)
        {
            // The points list must already hold the new points at its end. The drawer shifts the
            // old vertices left by pointsAdded and recomputes only the tail.
            meshDrawerComponent.ShiftAndCalculateNewVertices(pointsAdded, points, thickness);
        }

        private void SetColor(Color32 color)
        {
            meshDrawerComponent.SetColor(color, 0, points.Count);
        }
        public void UpdateThickness(float thickness)
        {
            this.thickness = thickness;
            // Thickness changes every quad's width, so the whole line is redrawn.
            Draw();
        }
        
        public void UpdatePoints(System.Collections.Generic.List<NullableTimedValue> points) {
            // Points are copied so that changes to the caller's list cannot reach the drawer. The
            // drawer's array size is not changed here.
            this.points = new System.Collections.Generic.List<NullableTimedValue>(points);//копируем точки, чтобы они не могли обновиться извне 
        }
        
        //С помощью перерисовки через вспомогательный объект можно сделать масштабирование графиков
        public void SetScale(float scale)
        {
            // Scales the rect uniformly, which scales the drawn mesh with it.
            ownRect.transform.localScale = new Vector3(scale, scale, scale);
        }
        
        // Использует Destroy вместо DestroyImmediate, 
        // т.к. уничтожение происходит в Update, 
        // а DestroyImmediate следует использовать только в [ExecuteInEditMode] и для Editor Functions
        public void DestroyMeshLineObj()
        {
            Object.Destroy(lineGameObject.gameObject);
        }


        public void SetLineUpdating(bool isUpdating)
        {
            // False makes the drawer skip geometry uploads until this is set back to true.
            meshDrawerComponent.SetCanUpdate(isUpdating);
        }
    
    }


}
