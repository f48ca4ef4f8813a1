using UnityEngine;

/// <summary>
/// Position, rotation and scale of a TRS matrix, and its mirror image in a plane.
/// </summary>
public static class MatrixOperation
{
    public static Vector3 ExtractPosition(Matrix4x4 matrix)
    {
        return new Vector3(matrix.m03, matrix.m13, matrix.m23);
    }

    /// <summary>
    /// From the forward (z) and up (y) axes; a mirrored matrix keeps them and flips x (see
    /// ExtractScale).
    /// </summary>
    public static Quaternion ExtractRotation(Matrix4x4 matrix)
    {
        Vector3 forward = matrix.GetColumn(2);
        Vector3 upwards = matrix.GetColumn(1);
        return Quaternion.LookRotation(forward, upwards);
    }

    /// <summary>
    /// The lengths of the axes; with a mirrored (negative determinant) matrix the x scale is
    /// negative.
    /// </summary>
    public static Vector3 ExtractScale(Matrix4x4 matrix)
    {
        Vector3 x = matrix.GetColumn(0);
        Vector3 y = matrix.GetColumn(1);
        Vector3 z = matrix.GetColumn(2);
        float sign = Vector3.Dot(Vector3.Cross(x, y), z) < 0 ? -1f : 1f;
        return new Vector3(sign * x.magnitude, y.magnitude, z.magnitude);
    }

    /// <summary>
    /// The matrix mirrored in the plane through the origin with the given normal:
    /// (I - 2 n nᵀ) · matrix.
    /// </summary>
    public static Matrix4x4 HouseholderReflection(Matrix4x4 matrix, Vector3 planeNormal)
    {
        Vector3 n = planeNormal.normalized;
        Matrix4x4 reflection = Matrix4x4.identity;
        reflection.m00 = 1f - 2f * n.x * n.x;
        reflection.m01 = -2f * n.x * n.y;
        reflection.m02 = -2f * n.x * n.z;
        reflection.m10 = -2f * n.y * n.x;
        reflection.m11 = 1f - 2f * n.y * n.y;
        reflection.m12 = -2f * n.y * n.z;
        reflection.m20 = -2f * n.z * n.x;
        reflection.m21 = -2f * n.z * n.y;
        reflection.m22 = 1f - 2f * n.z * n.z;
        return reflection * matrix;
    }
}
