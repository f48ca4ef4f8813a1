using UnityEngine;

/// <summary>
/// Pairs a school with a teacher string to form the QR code payload.
/// </summary>
public class SchoolQRCodeData
{
    public SchoolData school;
    public string teacher;

    public SchoolQRCodeData(SchoolData school, string teacher)
    {
        this.school = school;
        this.teacher = teacher;
    }
}
