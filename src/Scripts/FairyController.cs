/*
 * Drives a fairy carrying a box through a small state machine. It flies in from a random top
 * corner, loops on an ellipse while idle, and on tap drops the box, which falls to the ground,
 * opens and then reports to FairyUI. Hide or HideFairy send the fairy back the way it came, where
 * it is deactivated. While the box is not falling it follows the fairy at offsetBox. proc starts
 * as InFairy because that is the enum's zero value.
 */
using UnityEngine;
using System.Collections;
using System;

public class FairyController : MonoBehaviour
{
	enum Proc
	{
		InFairy,
		IdleFairy,
		TapFairy,
		ReturnFairy
	}

	public Vector3 offsetBox;
	private readonly Vector3 startPosLeft = new Vector3(-470, 720, 0);
	private readonly Vector3 startPosRight = new Vector3(470, 720, 0);
	private readonly Vector3 IdlePosition = new Vector3(0f, 350f, 0f);
	public GameObject fairy;
	public GameObject box;

	/// <summary>
	/// Start-to-idle step, for example (470, -370, 0) from the left corner. Leaving reuses it
	/// reversed.
	/// </summary>
	private Vector3 toIdlePosDistance;
	private bool isBoxOpend = false;

	private float groundY;
	private Proc proc;
	private bool isRight;

	public float loopSpeed = 1.5f;
	public float loopRadiusX = 1.0f;
	public float loopRadiusY = 0.7f;
	/// <summary>
	/// Current loop angle in degrees. Starting at 90 puts the first loop point at the top of the
	/// ellipse.
	/// </summary>
	private float nDegree = 90.0f;
	private Vector3 loopOffset = Vector3.zero;


	void Awake ()
	{
		groundY = UIUtil.GetCoinGroindY (5f);

		var anim = fairy.GetComponentInChildren<Animation> ();
		anim.Play ("Box");

		// The int overload of Range excludes 2, so each side is chosen about half the time.
		var startPos = UnityEngine.Random.Range (0, 2) != 0 ? startPosRight : startPosLeft;
		fairy.transform.localPosition = startPos;
		toIdlePosDistance = IdlePosition - startPos;

		fairy.tag = "fairy";
	}

	void Start ()
	{

	}

	void Update ()
	{
		if (proc == Proc.InFairy) 
		{
			// Half the vector per second, so the fairy reaches the idle height in about two
			// seconds and is then snapped exactly to it.
			fairy.transform.localPosition += toIdlePosDistance * Time.deltaTime * 0.5f;
			if (fairy.transform.localPosition.y <= IdlePosition.y) {
				fairy.transform.localPosition = IdlePosition;

				var pos = GetLoopPos ();
				// Stores the gap between the loop point and the current world position, so looping
				// starts without a jump.
				loopOffset = fairy.transform.position - pos;

				proc = Proc.IdleFairy;
			}
		}
		else if (proc == Proc.IdleFairy) 
		{
			var pos = GetLoopPos ();
			fairy.transform.position = pos + loopOffset;
			// The angle advances a fixed step per frame, not per second.
			nDegree += loopSpeed;
		} 
		else if (proc == Proc.TapFairy || proc == Proc.ReturnFairy) 
		{
			// The fairy moves back along the entry path at twice the entry speed, both after a tap
			// and while returning.
			fairy.transform.localPosition -= toIdlePosDistance * Time.deltaTime * 1f;

			if (proc == Proc.ReturnFairy)
			{
				var posY = fairy.transform.localPosition.y;
				// Once it rises above the start height of 720 the fairy is switched off.
				if (posY > this.startPosLeft.y)
				{
					fairy.SetActive (false);
				}	
			}
		}
		
		if (proc != Proc.TapFairy) 
		{	
			box.transform.localPosition = fairy.transform.localPosition + offsetBox;
		} 
		else
		{
			var posBox = box.transform.localPosition;
			// The box falls at 350 units per second until it reaches groundY. The isBoxOpend flag
			// lets the open animation and the CheckOpend coroutine start only once.
			posBox.y -= 350f * Time.deltaTime;
			if (groundY >= posBox.y) 
			{
				posBox.y = groundY;
				if (!isBoxOpend) 
				{
					isBoxOpend = true;
					
					Animation boxAnim = box.GetComponentInChildren<Animation> ();
					boxAnim.Play ("open");
					
					StartCoroutine ("CheckOpend");
				}
			}
			box.transform.localPosition = posBox;
		}
	}

	private IEnumerator CheckOpend()
	{
		Animation boxAnim = box.GetComponentInChildren<Animation> ();
		// Polls each frame until the open clip ends, then notifies FairyUI.
		while (boxAnim.IsPlaying ("open")) 
		{ 
			yield return null;
		}

		FairyUI fairyUI = GetComponentInParent<FairyUI> ();
		fairyUI.OnBoxOpend ();
	}

	private Vector3 GetLoopPos()
	{
		var degToRad = Mathf.PI / 180.0f;
		var cx = 0.0f;
		var cy = 0.0f;
		var cz = 0.0f;
		// Normalizes the angle into 0–360, including negatives: -30 gives 330 and 450 gives 90.
		nDegree = (nDegree % 360) + 360;
		nDegree = nDegree % 360;
		var fRadiX = nDegree * degToRad;

		return new Vector3(cx + Mathf.Cos(fRadiX) * loopRadiusX, cy + Mathf.Sin(fRadiX) * loopRadiusY, 0);
	}

	public void Hide()
	{
		// After a tap the object is only destroyed once the box has opened. In any other state the
		// fairy starts leaving.
		if(proc == Proc.TapFairy)
		{
			if(isBoxOpend)
			{
				Destroy(gameObject);
			}
		}
		else
		{
			_HideFairy();
		}
	}

	public void HideFairy()
	{
		_HideFairy();
	}

	public void HideTreasureBox()
	{
		box.SetActive(false);
	}

	public void OnFairyClicked()
	{
		// Disabling the collider stops a second tap from starting another drop.
		fairy.GetComponent<BoxCollider>().enabled = false;
		StartCoroutine (RotateBox ());

		var fairyAnim = fairy.GetComponentInChildren<Animation> ();
		fairyAnim.Play ("Box_Idel");
		SE.Play ("se_fairy_tap");

		FairyUI fairyUI = GetComponentInParent<FairyUI> ();
		fairyUI.OnFairyClicked ();
	}

	public void _HideFairy()
	{
		fairy.GetComponent<BoxCollider>().enabled = false;
		proc = Proc.ReturnFairy;
	}

	private IEnumerator RotateBox()
	{
		yield return new WaitForSeconds (0.2f);

		box.gameObject.SetActive(true);

		// Switching to TapFairy is what starts the box falling in Update.
		proc = Proc.TapFairy;

		var angle = 15f;
		var speed = 5f;
		// Rocks the box about Z at 75° per second until it opens. eulerAngles reports z in the
		// range 0 to 360.
		while (box != null && !isBoxOpend) 
		{
			var r = box.transform.rotation.eulerAngles;

			if(isRight)
			{
				r.z -= angle * Time.deltaTime * speed;
				// Swinging clockwise, z wraps from 0 to 359 and flips once it drops below 345,
				// i.e. -15°. The other branch flips above 15°.
				if(r.z < 360f - angle && r.z > angle)
				{
					isRight = false;
				}
			}
			else
			{

				r.z += angle * Time.deltaTime * speed;
				if(r.z > angle && r.z < 180f)
				{
					isRight = true;
				}
			}
			box.transform.rotation = Quaternion.Euler(r);

			yield return null;
		}
		box.transform.rotation = Quaternion.Euler(Vector3.zero);

		yield return new WaitForSeconds (0.4f);

		SE.Play ("se_treasure_open", 0.2f);
	}
}
