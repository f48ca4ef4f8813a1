// Stand-in for the Unity engine: the UnityEngine.Assertions namespace, which scripts import; none of its checks are called.
namespace UnityEngine.Assertions
{
    public static class Assert
    {
    }
}
