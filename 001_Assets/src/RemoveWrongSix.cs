/*
 * Behaves exactly as RemoveWrongFour, with nothing overridden.
 */
using UnityEngine;
using UnityEngine.UI;

public class RemoveWrongSix : RemoveWrongFour
{
}
