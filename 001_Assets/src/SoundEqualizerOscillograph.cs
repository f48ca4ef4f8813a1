/*
 * Draws the sound sensor's processed values as a line, refreshing every 0.2 seconds while it is
 * on, active and the sensor is connected. Each refresh copies the next window of up to bufferSize
 * values into the line's points. It resumes where the previous window stopped and starts over from
 * 0 once the list is used up.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

/*
	Class for Sound Equalizer
	Uses currentProcessed of the current sound sensor - List<double> of values to draw.
*/

public class SoundEqualizerOscillograph : Oscillograph
{
	private const float UPDATE_OSC_DELAY = 0.2f;

	public int lastBufferPointIndx = 0;

	protected float currentTime = 0.0f;

	void Start()
	{
		points = new Vector3[bufferSize];
		lineRender.positionCount = bufferSize;
	}

	private void Update()
	{
		if (!isTurnOff && isActive && SensorsController.TypedInstance.IsCurrentSensorConnected())
		{
			currentTime += Time.deltaTime;
			if (currentTime >= UPDATE_OSC_DELAY)
			{
				currentTime = 0.0f;
				AddValues(SensorsController.TypedInstance.CurrentSoundSensor.currentProcessed);
			}
		}
	}

	public override bool isTurnOff
	{
		get => base.isTurnOff;
		set
		{
			Reset();
			base.isTurnOff = value;
		}
	}

	protected override void AddValues(List<double> p)
	{
		int listCount = p.Count;

		// Check if need to erease
		if (lastBufferPointIndx >= listCount)
		{
			lastBufferPointIndx = 0;
		}

		// Get points count to add
		int updatedBuffersize = lastBufferPointIndx + bufferSize;

		// Example: with bufferSize 100 and 250 values the windows are 0–99, 100–199 and 200–249;
		// the last fills only 50 points and leaves the rest from the previous window, and the next
		// call restarts at 0.
		if (updatedBuffersize > listCount)
		{
			updatedBuffersize = listCount;
		}

		int listIndx = lastBufferPointIndx;
		int bufferIndx = 0;

		while (listIndx < updatedBuffersize)
		{
			// Heights above maxY are capped, and x grows by lineXscale per point.
			float posY = Mathf.Min(maxY, (float)p[listIndx] * lineYscale);
			points[bufferIndx] = new Vector3(bufferIndx * lineXscale, posY, 0);
			listIndx++;
			bufferIndx++;
		}

		lastBufferPointIndx = updatedBuffersize;

		// Update Line
		lineRender.SetPositions(points);
	}

	private void Reset()
	{
		lineRender.positionCount = 0;
		lineRender.positionCount = bufferSize;
	}
}
