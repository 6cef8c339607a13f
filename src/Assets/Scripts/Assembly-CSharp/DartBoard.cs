/*
 * Keeps a running score for darts that stick in a board and saves it. OnCollisionEnter freezes an
 * active dart, marks it inactive and lets DartHit raycast back along the dart to find the hit
 * point, which GetScore turns into points from the sector table and ring distances. The dart keeps
 * its points, so OnCollisionExit can take them back through DartDrop when it leaves. The total is
 * shown in scoreText and saved under an ID built in InitPersistent.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DartBoard : MonoBehaviour, IPersistent
{
	public string GetUniqueID()
	{
		return this.saveId;
	}

	public Dictionary<string, string> GetSaveData()
	{
		Dictionary<string, string> dictionary = new Dictionary<string, string>();
		SaveManager.SavePersistentInt(this.totalScore, "totalScore", ref dictionary);
		return dictionary;
	}

	public void Load(Dictionary<string, string> data)
	{
		this.totalScore = SaveManager.LoadPersistentInt("totalScore", ref data);
		if (this.scoreText != null)
		{
			this.scoreText.text = this.totalScore.ToString();
		}
	}

	public MonoBehaviour GetMonoBehaviour()
	{
		return this;
	}

	public void InitPersistent()
	{
		this.saveId = "dartboard_" + SaveManager.CreateIDForStaticGameObject(base.gameObject);
		Singleton<SaveManager>.instance.AddPersistentObject(this);
	}

	private void OnDestroy()
	{
		// Unregisters so a destroyed board is no longer saved.
		SaveManager.RemovePersistentObject(this);
	}

	private void OnCollisionEnter(Collision collision)
	{
		Rigidbody rigidbody = collision.rigidbody;
		if (rigidbody && rigidbody.GetComponent<Dart>() != null)
		{
			Dart component = rigidbody.GetComponent<Dart>();
			// An inactive dart has already scored; ignoring it stops a second contact adding
			// points again.
			if (!component.active)
			{
				return;
			}
			component.active = false;
			rigidbody.velocity = Vector3.zero;
			rigidbody.angularVelocity = Vector3.zero;
			rigidbody.Sleep();
			this.DartHit(collision, component);
		}
	}

	private void OnCollisionExit(Collision collision)
	{
		Rigidbody rigidbody = collision.rigidbody;
		if (rigidbody && rigidbody.GetComponent<Dart>() != null)
		{
			Dart component = rigidbody.GetComponent<Dart>();
			// Only a dart that scored is reactivated and its points removed, so each hit is
			// refunded once.
			if (!component.active)
			{
				this.DartDrop(component);
			}
		}
	}

	private void DartHit(Collision collision, Dart dart)
	{
		Transform transform = collision.gameObject.transform;
		Collider component = base.gameObject.GetComponent<Collider>();
		RaycastHit raycastHit;
		// The ray starts at the dart and points opposite its forward axis, testing only this
		// board's collider within 100 units; on a miss the dart keeps its earlier myScore and the
		// total is only redisplayed.
		if (component != null && component.Raycast(new Ray(transform.position, -transform.forward), out raycastHit, 100f))
		{
			int score = this.GetScore(raycastHit.point);
			dart.myScore = score;
			this.totalScore += score;
		}
		if (this.scoreText != null)
		{
			this.scoreText.text = this.totalScore.ToString();
		}
	}

	public void DartDrop(Dart dart)
	{
		dart.active = true;
		this.totalScore -= dart.myScore;
		dart.myScore = 0;
		if (this.scoreText != null)
		{
			this.scoreText.text = this.totalScore.ToString();
		}
	}

	public int GetScore(Vector3 worldPos)
	{
		Vector3 boardCenter = (Vector3)(base.transform.worldToLocalMatrix * (Vector4)base.transform.position) + new Vector3(0f, -0.03f, 0f);
		Vector3 hitPos = base.transform.worldToLocalMatrix * worldPos;
		boardCenter.y = 0f;
		hitPos.y = 0f;
		float distance = Vector3.Distance(hitPos, boardCenter);
		float angle = 360f - (180f + Mathf.Atan2(hitPos.x - boardCenter.x, hitPos.z - boardCenter.z) * 180f / Mathf.PI);
		// The angle is shifted by 370, wrapped, and split into scores.Length equal sectors, 18
		// degrees each for 20 entries; e.g. a hit along local +z gives atan2 0, angle 180, 550 %
		// 360 = 190, 190 * 20 / 360 = 10.5, sector 10, score 20.
		int sector = (int)((angle + 370f) % 360f * this.scores.Length / 360f);
		int score = this.scores[sector];
		bool isTriple = distance > DartBoard.innerRadius && distance < DartBoard.innerRadius + DartBoard.thickness;
		bool isDouble = distance > DartBoard.outerRadius && distance < DartBoard.outerRadius + DartBoard.thickness;
		// Later checks override earlier ones: rings multiply, distance under 0.0162 gives 25,
		// under thickness 50, and from the outer ring's far edge outward 0.
		if (isDouble)
		{
			score *= 2;
		}
		if (isTriple)
		{
			score *= 3;
		}
		if (distance < 0.0162f)
		{
			score = 25;
		}
		if (distance < DartBoard.thickness)
		{
			score = 50;
		}
		if (distance >= DartBoard.outerRadius + DartBoard.thickness)
		{
			score = 0;
		}
		Debug.Log(string.Concat(new object[]
		{
			"score=",
			score,
			" double=",
			isDouble,
			" triple=",
			isTriple
		}));
		return score;
	}

	public Text scoreText;

	private int[] scores = new int[]
	{
		3,
		19,
		7,
		16,
		8,
		11,
		14,
		9,
		12,
		5,
		20,
		1,
		18,
		4,
		13,
		6,
		10,
		15,
		2,
		17
	};

	/// <summary>
	/// The triple ring spans innerRadius to innerRadius + thickness and the double ring outerRadius
	/// to outerRadius + thickness, in board-local units.
	/// </summary>
	private const float innerRadius = 0.109f;

	private const float outerRadius = 0.187f;

	private const float thickness = 0.0081f;

	/// <summary>
	/// Sum of points of darts currently on the board, saved as "totalScore".
	/// </summary>
	private int totalScore;

	private string saveId;
}
