/*
 * Turns eye-tracker gaze samples into a world-space point that other code reads through
 * LookAtPosition. Start sets up an optional debug object, fills a 20-slot buffer of screen-space
 * samples and initializes eye tracking. After that, on each frame where gaze is tracked, Update
 * dispatches on m_valueMode to a raw, mean or median calculation. The mean and median modes write
 * each new sample into the buffer at a wrapping index and derive the point from the whole buffer.
 * Every mode projects the screen point to world space at twice the active camera's near clip
 * distance.
 */
using System;
using UnityEngine;
using Tobii.EyeTracking;

/// <summary>
/// Pairs a screen-space gaze position with the real time it was recorded; the time is stored but
/// not read in this code.
/// </summary>
public struct GazePointData
{
	private Vector2 m_point;
	private float m_time;

	public GazePointData(Vector2 p, float t)
	{
		m_point =  p;
		m_time = t;
	}

	public Vector2 Point
	{
		get { return m_point; }
	}

	public float StartTime
	{
		get { return m_time; }
	}
}

public static class BubbleSortGazePointDataList
{
	/// <summary>
	/// Sorts the array in place, swapping any later element smaller on the chosen axis into
	/// position i, and returns that same array.
	/// </summary>
	public static GazePointData[] Sort(GazePointData[] lst, SortAxis sa)
	{
		for (int i = 0; i < lst.Length; i++)
		{
			for (int j = i + 1; j < lst.Length; j++)
			{
				bool swap = false;
				if (sa == SortAxis.X)
				{
					if (lst[j].Point.x < lst[i].Point.x)
					{
						swap = true;
					}
				}
				if (sa == SortAxis.Y)
				{
					if (lst[j].Point.y < lst[i].Point.y)
					{
						swap = true;
					}
				}
				if (swap)
				{
					GazePointData temp = lst[j];
					lst[j] = lst[i];
					lst[i] = temp;
				}
			}
		}
		return lst;
	}
}

public class TobiiInterface : Singleton<TobiiInterface>
{
	private static TobiiInterface m_instance;
	private const int MAXPOINTS = 20;
	private int m_pointCount = 0;
	private GazePointData[] m_gazePoints;
	private Vector3 m_point = Vector3.zero;
	private PointValueMode m_valueMode = PointValueMode.Mean;

	void Start()
	{
		// find debug object
		GameObject go = GameObject.Find("TobiiDebugObject");
		if (go == null)
		{
			UnityEngine.Object o = Resources.Load("Prefabs/TobiiDebugObject");
			if (o != null)
			{
				go = Instantiate(o) as GameObject;
			}
		}
		if (go != null)
		{
			// The setting decides whether the debug object is shown and handed to the player;
			// otherwise it is hidden and the player's reference cleared.
			if (Settings.GetBool("pollen_tobii_debug_object"))
			{
				go.SetActive(true);
				Player.instance.m_tobiiDebugObject = go;
			}
			else
			{
				go.SetActive(false);
				Player.instance.m_tobiiDebugObject = null;
			}
		}
		// Every slot starts at the screen origin, so mean and median include these zeros until 20
		// real samples have arrived.
		m_gazePoints = new GazePointData[MAXPOINTS];
		m_pointCount = 0; 
		for (int i = 0; i < MAXPOINTS; i++)
		{
			m_gazePoints[i] = new GazePointData(Vector2.zero, Time.realtimeSinceStartup);
		}
		EyeTracking.Initialize();
	}

	// Update is called once per frame
	void Update()
	{
		// LookAtPosition keeps its last value on frames where gaze is not tracked.
		if (EyeTracking.GetGazeTrackingStatus().IsTrackingEyeGaze)
		{
			GetPoint();
		}
	}

	void GetPoint()
	{
		switch (m_valueMode)
		{
			case PointValueMode.Raw:
				RawPoint();
				break;
			case PointValueMode.Mean:
				MeanPoint();
				break;
			case PointValueMode.Median:
				MedianPoint();
				break;
		}
	}

	void RawPoint()
	{
		GazePoint gp = EyeTracking.GetGazePoint();
		Vector3 v = new Vector3(gp.Screen.x, gp.Screen.y, Player.instance.GetActiveCamera().nearClipPlane * 2f);
		m_point = Player.instance.GetActiveCamera().ScreenToWorldPoint(v);
	}

	void MedianPoint()
	{
		GazePoint gp = EyeTracking.GetGazePoint();
		m_gazePoints[m_pointCount] = new GazePointData(new Vector2(gp.Screen.x, gp.Screen.y), Time.realtimeSinceStartup);
		m_pointCount++;
		// The index wraps to 0 at 20, so each new sample overwrites the oldest slot.
		if (m_pointCount >= MAXPOINTS)
		{
			m_pointCount = 0;
		}
		Vector3 v1 = SortSingleAxis(SortAxis.X);
		Vector3 v2 = SortSingleAxis(SortAxis.Y);
		// X comes from the X-sorted median, Y from the Y-sorted one, and depth is their average.
		m_point = new Vector3(v1.x, v2.y, (v1.z + v2.z) / 2f);
	}

	Vector3 SortSingleAxis(SortAxis sa)
	{
		m_gazePoints = BubbleSortGazePointDataList.Sort(m_gazePoints, sa);
		Vector2 meanPoint = Vector2.zero;
		// With 20 slots halfIndex is 10 and the length is even, so the median averages sorted
		// entries 9 and 10.
		int halfIndex = Mathf.FloorToInt(m_gazePoints.Length) / 2;
		if (m_gazePoints.Length % 2 == 1)
		{
			meanPoint = m_gazePoints[halfIndex].Point;
			return Player.instance.GetActiveCamera().ScreenToWorldPoint(new Vector3(meanPoint.x, meanPoint.y, Player.instance.GetActiveCamera().nearClipPlane * 2f));
		}
		else
		{
			meanPoint = (m_gazePoints[halfIndex - 1].Point + m_gazePoints[halfIndex].Point) / 2f;
			return Player.instance.GetActiveCamera().ScreenToWorldPoint(new Vector3(meanPoint.x, meanPoint.y, Player.instance.GetActiveCamera().nearClipPlane * 2f));
		}
	}

	void MeanPoint()
	{
		GazePoint gp = EyeTracking.GetGazePoint();
		m_gazePoints[m_pointCount] = new GazePointData(new Vector2(gp.Screen.x, gp.Screen.y), Time.realtimeSinceStartup);
		m_pointCount++;
		if (m_pointCount >= MAXPOINTS)
		{
			m_pointCount = 0;
		}
		Vector2 meanPoint = Vector2.zero;
		int meanCount = 0;
		float maxDist = 0f;
		for (int i = 0; i < MAXPOINTS; i++)
		{
			meanCount++;
			meanPoint += m_gazePoints[i].Point;
			// Spread is measured as distance from slot 0, not from the mean.
			float d = Vector3.Distance(new Vector3(m_gazePoints[0].Point.x, m_gazePoints[0].Point.y, 0f), new Vector3(m_gazePoints[i].Point.x, m_gazePoints[i].Point.y, 0f));
			if (d > maxDist)
			{
				maxDist = d;
			}
		}
		if (meanCount == 0)
		{
			meanPoint = Vector2.zero;
		}
		else
		{
			meanPoint /= meanCount;
		}
		// Raises y by a quarter of the spread; a farthest sample 40 pixels from slot 0 lifts the
		// point by 10.
		Vector3 v = new Vector3(meanPoint.x, meanPoint.y + (maxDist * 0.25f), Player.instance.GetActiveCamera().nearClipPlane * 2f);
		m_point = Player.instance.GetActiveCamera().ScreenToWorldPoint(v);
	}

	public Vector3 LookAtPosition
	{
		get { return m_point; }
	}
}
