/*
 * Gives a widget's measurement file path, name and local-file flag, and stops the widget for a
 * report, taking a callback.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.CL
{
    public interface IReportableWidgetComponent
    {
        (string filePath, string fileName, bool isLocalFile) GetMeasurementFile();
        void StopOnGettingReport(Action callback);
    }
}
