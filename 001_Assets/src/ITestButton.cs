/*
 * Contract for a test answer button: setup with sprite, id, position and callback, click handling,
 * and green or red highlighting.
 */
using System;
using UnityEngine;

public interface ITestButton
{
    void SetUp(Sprite sprite, string id, int positionInTest, Action<string> action);

    void OnClick();

    void GreenLight(); 
    void RedLight();
}
