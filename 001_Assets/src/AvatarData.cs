/*
 * Holds references, set in the editor, to an Avatar and the Image that shows it.
 */
using UnityEngine;
using UnityEngine.UI;

public class AvatarData : MonoBehaviour
{
    [SerializeField] internal Avatar avatar;
    [SerializeField] internal Image thisAvatar;
}
