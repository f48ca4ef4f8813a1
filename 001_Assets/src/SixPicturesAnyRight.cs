/*
 * Six-picture any-right test that reuses ForPicturesAnyRight unchanged.
 */
using UnityEngine;
using UnityEngine.UI;

public class SixPicturesAnyRight : ForPicturesAnyRight
{

}
