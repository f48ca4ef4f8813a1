/*
 * School login payload with a master flag, built through its static factory.
 */
using System;

[Serializable]
public class SchoolLoginRequest : LoginRequest
{
    public bool master;

    /// <summary>
    /// Always builds a SchoolTeacherLoginRequest, marked as a teacher exactly when a non-empty
    /// password is given; hardware and master come from the running build.
    /// </summary>
    public static SchoolLoginRequest GetSchoolLoginRequest(string key, string product, string password)
    {
        return new SchoolTeacherLoginRequest
        {
            username = key,
            password = password,
            product = product,
            hardware = SerializeSystemInfo.SystemHardware,
            master = VersionController.Instance.IsMasterNaurasha,
            isTeacher = !string.IsNullOrEmpty(password)
        };
    }
}
