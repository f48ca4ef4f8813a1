/*
 * Plain holder of four public fields set once by the constructor. GetEmpty builds the not-found
 * state: zero ratio, IndexChanged false, index -1 and Found false.
 */
namespace Assets.Scripts.CL
{
    public class SpecialPointSearchResult
    {
        public float XRatio;
        public bool IndexChanged;
        public int NewPointIndex;
        public bool Found;

        public SpecialPointSearchResult(float xRatio, bool indexChanged, int newPointIndex, bool found)
        {
            XRatio = xRatio;
            IndexChanged = indexChanged;
            NewPointIndex = newPointIndex;
            Found = found;
        }

        public static SpecialPointSearchResult GetEmpty()
        {
            return new SpecialPointSearchResult(0f, false, -1, false);
        }
    }
}
