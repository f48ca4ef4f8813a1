/*
 * Exposes a read-only text label for any type that carries one.
 */
using UnityEngine;

namespace Assets.Scripts.CL
{
  public interface IContainLabel
  {
    string Label { get; }
  }
}
