/*
 * Oscillates the Animator float "SensorCurrentValue" between minValue and maxValue at
 * changeValueSpeed units per second, re-reading it from the Animator every frame.
 */
using UnityEngine;

[RequireComponent (typeof (Animator))]
public class AnimationsIdler : MonoBehaviour {
	[SerializeField]
	private float changeValueSpeed;
	[SerializeField]
	private float minValue;
	[SerializeField]
	private float maxValue;

	private Animator animator;
	private float currentValue;
	private bool isIncreasing = true;

	// Use this for initialization
	void Start () {
		animator = GetComponent<Animator>();
	}
	
	// Update is called once per frame
	void Update () {
		currentValue = animator.GetFloat("SensorCurrentValue");
		// Direction flips only after a bound is crossed, so the value may overshoot by one frame's
		// step before turning.
		if (currentValue < minValue){
			isIncreasing = true;
		}
		if (currentValue > maxValue){
			isIncreasing = false;
		}
		if (isIncreasing){
			currentValue += changeValueSpeed * Time.deltaTime;
			animator.SetFloat("SensorCurrentValue",currentValue);
		}
		else{
			currentValue -= changeValueSpeed * Time.deltaTime;
			animator.SetFloat("SensorCurrentValue",currentValue);
		}
		
	}
}
