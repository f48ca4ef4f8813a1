/*
 * A test type that adds nothing to ForPicturesOneRight's behaviour.
 */
using UnityEngine.SceneManagement;

public class TwoPicturesOneRight : ForPicturesOneRight
{
}
