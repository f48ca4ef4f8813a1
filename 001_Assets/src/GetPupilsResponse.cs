/*
 * Response type that carries a public list of PupilInClassData as data.
 */
using System.Collections.Generic;

[System.Serializable]
public class GetPupilsResponse : BaseResponse
{
    public List<PupilInClassData> data;
}
