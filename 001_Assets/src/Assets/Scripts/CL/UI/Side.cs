/*
 * Names the four edges and the four corners they form.
 */
namespace Assets.Scripts.CL.UI
{
    public enum Side { Left, Right, Top, Bottom, LeftTop, LeftBottom, RightTop, RightBottom }
}
