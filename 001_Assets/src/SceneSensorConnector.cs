/*
 * Connects a scene to one sensor type: StartSensor makes that type the actual one before the base
 * start runs. State-change events for the actual type switch CurrentValue between the connected
 * sensor's reading and 0. The value is 0 until a connect event arrives, and the subscription made
 * in Start is removed on destroy.
 */
using Assets.Scripts.CL;
using System;
using UnityEngine;

public class SceneSensorConnector : BaseSensorConnector
{
	[SerializeField] protected SensorType sensorType;

	public static SceneSensorConnector instance;

	public bool IsManualControl { get; protected set; } = false;
	public void SetManualControl(bool state) => IsManualControl = state;

	public SensorType SensorType
	{
		get { return sensorType; }
		protected set { sensorType = value; }
	}

	protected override void Awake()
	{
		// The static field holds the most recently awakened connector and is set before
		// base.Awake.
		instance = this;
		base.Awake();
	}

	protected virtual void Start()
	{
		SensorsController.Instance.OnSensorStateChanged += OnSensorChangedState;
	}

	public void UnSubscribeSensor()
	{
		SensorsController.Instance.OnSensorStateChanged -= OnSensorChangedState;
	}

	protected virtual void OnSensorChangedState(ISensor sensor, bool state)
	{
		// Events for any other sensor type are ignored.
		if (sensor.Type == SensorsController.TypedInstance.ActualSensorType)
		{
			if (state)
				OnCurrentSensorConnected();
			else
				OnCurrentSensorDisconnected();
		}
	}

	protected virtual void OnDestroy()
	{
		UnSubscribeSensor();
	}

	public override void StartSensor()
	{
		SensorsController.TypedInstance.SetActualSensorType(sensorType);
		base.StartSensor();
	}

	public void ChangeScene()
	{
		SensorsController.ManagedInstance.HardStopReading();
	}

	private void OnCurrentSensorConnected() => currentValueGetter = CurrentValueWhenSensorConnected;

	private void OnCurrentSensorDisconnected() => currentValueGetter = CurrentValueWhenSensorDisconnected;

	private float CurrentValueWhenSensorDisconnected() => 0;

	private float CurrentValueWhenSensorConnected() => SensorsController.TypedInstance.CurrentSensor.CurrentValue;

	/// <summary>
	/// Swapping the delegate makes each CurrentValue read a single call with no connection check.
	/// </summary>
	private Func<float> currentValueGetter = () => 0;
	public float CurrentValue => currentValueGetter();
}
