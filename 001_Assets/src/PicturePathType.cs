/*
 * A two-value enum, MainHdd or Temp, describing picture path kinds.
 */
using UnityEngine;
using UnityEngine.UI;

public enum PicturePathType { MainHdd, Temp }
