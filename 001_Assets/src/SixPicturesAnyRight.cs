using UnityEngine;
using UnityEngine.UI;
using FullSerializer;

/// <summary>
/// Six-picture form of the any-right choice.
/// </summary>
public class SixPicturesAnyRight : ForPicturesAnyRight
{

}
