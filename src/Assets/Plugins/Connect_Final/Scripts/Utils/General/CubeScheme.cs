/*
 * Holds settings for up to 15 cubes: the elements a cube uses and, for each of four animation
 * states, minimum and maximum idle and active times in milliseconds. The random helpers turn these
 * into delays in seconds and an idle spike roll. InitCubeInfo must run for a cube id before
 * InitBehavior writes into that slot.
 */
using System;
using UnityEngine;


public class CubeInfo
{
	public struct Behavior
	{
		public int idleMinTime;
		public int idleMaxTime;
		public int activeMinTime;
		public int activeMaxTime;
	}

	public ELEMENT element;
	public ELEMENT pathElement;
	public int idleSpikeChance;

	public Behavior[] animBehavior = new Behavior[4];

	public CubeInfo()
	{
	}

	public void InitBehavior(ANIM_STATE animState, int idleMinTime, int idleMaxTime, int activeMinTime, int activeMaxTime)
	{
		int idx = (int)animState;
		animBehavior[idx].idleMinTime = idleMinTime;
		animBehavior[idx].idleMaxTime = idleMaxTime;
		animBehavior[idx].activeMinTime = activeMinTime;
		animBehavior[idx].activeMaxTime = activeMaxTime;
	}

	public bool IsIdleSpiked()
	{
		// A chance of N means 1 in N: for 4, Random.Range yields 0..3, so 0 comes up a quarter of
		// the time; zero or less never spikes.
		return (idleSpikeChance > 0) ? UnityEngine.Random.Range(0, idleSpikeChance) == 0 : false;
	}

	public float IdleRandomNextAnimTime(int animState)
	{
		// Milliseconds to seconds with an exclusive maximum: 500 to 1500 gives 0.5 to 1.499.
		return 0.001f * UnityEngine.Random.Range(animBehavior[animState].idleMinTime, animBehavior[animState].idleMaxTime);
	}

	public float ActiveRandomNextAnimTime(int animState)
	{
		return 0.001f * UnityEngine.Random.Range(animBehavior[animState].activeMinTime, animBehavior[animState].activeMaxTime);
	}
}

public class CubeScheme
{
	public static int CUBE_INFO_COUNT = 15;
	public CubeInfo[] cubeInfo = new CubeInfo[CUBE_INFO_COUNT];

	public CubeScheme()
	{
	}

	public void InitCubeInfo(int cubeId, ELEMENT element, ELEMENT pathElement, int idleSpikeChance)
	{
		cubeInfo[cubeId] = new CubeInfo();
		cubeInfo[cubeId].element = element;
		cubeInfo[cubeId].pathElement = pathElement;
		cubeInfo[cubeId].idleSpikeChance = idleSpikeChance;
	}

	public void InitBehavior(int cubeId, ANIM_STATE animState, int idleMinTime, int idleMaxTime, int activeMinTime, int activeMaxTime)
	{
		cubeInfo[cubeId].InitBehavior(animState, idleMinTime, idleMaxTime, activeMinTime, activeMaxTime);
	}

	public CubeInfo GetCubeInfo(ELEMENT element)
	{
		// Every slot is read, so a null slot before the match would throw.
		foreach (CubeInfo cube in cubeInfo)
		{
			if (cube.pathElement == element)
			{
				return cube;
			}
		}

		return null;
	}
}
