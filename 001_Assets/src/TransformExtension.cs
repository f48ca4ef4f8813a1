/*
 * Transform helpers for writing and reading local TRS matrices, mirroring a transform across a
 * plane, sizing UI rects to their text, and testing ancestry.
 */
using UnityEngine;
using UnityEngine.UI;

public static class TransformExtension {
    public const int WHITE_SPACE = 30;

    public static void ApplyLocalTRSMatrix(this Transform tr, Matrix4x4 trs) {
        tr.localPosition = MatrixOperation.ExtractPosition(trs);
        tr.localRotation = MatrixOperation.ExtractRotation(trs);
        tr.localScale = MatrixOperation.ExtractScale(trs);
    }

    public static Matrix4x4 ExtractLocalTRS(this Transform tr) {
        return Matrix4x4.TRS(tr.localPosition, tr.localRotation, tr.localScale);
    }

    public static void LocalReflect(this Transform tr, Vector3 planeNormal) {
        // Builds the mirrored local matrix through MatrixOperation and writes it back by
        // decomposing it into position, rotation and scale.
        Matrix4x4 localToMirrorSpaceMatrix = MatrixOperation.HouseholderReflection(tr.ExtractLocalTRS(), planeNormal);
        tr.ApplyLocalTRSMatrix(localToMirrorSpaceMatrix);
    }

    /// <summary>
    /// Width becomes the measured text length plus extraSpace plus the fixed padding of 30, and
    /// height is kept; the cast throws if the transform is not a RectTransform.
    /// </summary>
    public static void ChangeWidthGameObjByTextSize(this Transform tr, Text text, float extraSpace) {
        var rect = (RectTransform)tr;
        rect.sizeDelta = new Vector2(text.text.CalculateLengthOfText(text) + extraSpace + WHITE_SPACE, rect.sizeDelta.y);
    }

    /// <summary>
    /// Line count is the character count divided by maxX, rounded up, so 25 characters with maxX 10
    /// give 3 lines; width is measured length per line plus padding per line, height fontSize per
    /// line plus padding.
    /// </summary>
    public static void ChangeSizeGameObjByTextSize(this Transform tr, Text text, Vector2 extraSpace, int maxX) {
        var rect = (RectTransform)tr;
        int numberOfLines = 1;
        if (text.text.Length > maxX) {
            numberOfLines = text.text.Length / maxX;
            numberOfLines += text.text.Length % maxX > 0 ? 1 : 0;
        }
        int length = text.text.CalculateLengthOfText(text);
        length /= numberOfLines;
        rect.sizeDelta = new Vector2(length + extraSpace.x + numberOfLines * WHITE_SPACE, text.fontSize * numberOfLines + extraSpace.y + WHITE_SPACE);
    }

    /// <summary>
    /// Walks up from target through its parents, returning true if parent is target or any ancestor
    /// and false once the chain ends.
    /// </summary>
    public static bool IsNestedTransform(this Transform target, Transform parent) {
        if (target == null || parent == null)
            return false;

        if (parent == target)
            return true;

        return IsNestedTransform(target.parent, parent);
    }
}
