/*
 * Simulates a noisy barometric altitude sensor. It samples the object's height scaled by 100
 * relative to a ground reading, adds median-of-three noise, and feeds the samples at a fixed rate
 * into a rolling average that is low-pass filtered into height. Calibrate on Start sets the ground
 * reading and fills the average, and FixedUpdate then advances the simulation.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class Barometer : MonoBehaviour {

	#region API

	[Tooltip( "samples in average" )]
	public int samples = 21;

	[Tooltip( "time in seconds between updates" )]
	public float updateRate = 0.027f;

	[Tooltip( "low pass filter" )]
	public float lowPassFilter = 0.6f;

	[Tooltip( "barometer noise" )]
	public float noise = 1f;

	#endregion

	private RollingAverage average;
	private float updateTime = 0f;
	private float ground = 0f;

	public float height = 0f;
	private float altitude = 0f;

	void Awake()
	{
		average = new RollingAverage( samples );
	}

	void Start()
	{
		Calibrate( transform.position.y );
	}

	void FixedUpdate()
	{
		Simulate( Time.fixedDeltaTime, transform.position.y );
	}

	/// <summary>
	/// Taking the median of three uniform draws within ±noise favours values near zero more than a
	/// single draw would.
	/// </summary>
	private float MedianNoise3 ()
	{
		List<float> 	list = new List<float>();
		list.Add( Mathf.Lerp( -noise, noise, UnityEngine.Random.value ) );
		list.Add( Mathf.Lerp( -noise, noise, UnityEngine.Random.value ) );
		list.Add( Mathf.Lerp( -noise, noise, UnityEngine.Random.value ) );
		list.Sort();
		return list[1];
	}

	private float SampleSensor ()
	{
		float scale = 100.0f;
		return transform.position.y * scale + MedianNoise3 () - ground;
	}

	internal void Calibrate( float currentAltitude )
	{
		altitude = currentAltitude;
		height = 0f;
		ground = 0f;
		// ground is cleared first so this sample is the raw reading that every later sample
		// subtracts.
		ground = SampleSensor();
		average.Reset();
		updateTime = 0f;

		for( int i = 0; i < samples; i++ )
		{
			average.AddSample( SampleSensor() );
		}
	}

	internal void Simulate( float time, float currentAltitude )
	{
		altitude = currentAltitude;
		updateTime += time;
		// Samples are taken at updateRate regardless of the physics step. A 0.02 s step against
		// 0.027 s adds about three samples every four steps, carrying the remainder forward.
		while( updateTime > updateRate )
		{
			updateTime -= updateRate;
			average.AddSample( SampleSensor() );
		}
		// With lowPassFilter at 0.6, height keeps 60% of its previous value and takes 40% of the
		// new average.
		height = Mathf.Lerp( average.average, height, lowPassFilter );
	}
}
