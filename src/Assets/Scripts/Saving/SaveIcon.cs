using UnityEngine;
using System.Collections;

public class SaveIcon : Singleton<SaveIcon> {
	private GameObject icon;
	public string resource = "Prefabs/Sprites/SaveIcon";
	private Vector3 normalScale;
	private Vector3 vrScale;

	/// <summary>
	/// Shows the save icon for duration seconds, then hides it. The prefab is loaded from Resources
	/// on first use, and both scales are cached then, the VR one at 1.5 times the prefab scale.
	/// Later calls reactivate the same instance.
	/// </summary>
	public void Show(float duration) {
		// Cancels any pending hide, so a repeat call restarts the timer instead of hiding early.
		StopAllCoroutines();
		if (icon == null) {
			icon = Instantiate(Resources.Load(resource)) as GameObject;
			normalScale = icon.transform.localScale;
			vrScale = icon.transform.localScale * 1.5f;
		}
		else {
			icon.gameObject.SetActive(true);
		}

		if (Player.instance.GetCameraMode() == Player.CameraMode.SCREEN_CAMERA) {
			icon.transform.parent = Camera.main.transform;
			// The ray passes through the point 90% across and 90% up the screen, near the upper
			// right corner. The icon sits 0.5 units along it and is turned 180 degrees about its
			// parent's up axis.
			Ray ray = Camera.main.ScreenPointToRay(new Vector3(Screen.width * 0.9f, Screen.height * 0.9f, 0));
			icon.transform.localEulerAngles = Vector3.up * 180;
			Vector3 pos = Camera.main.transform.position + ray.direction * 0.5f;
			icon.transform.position = pos;
			icon.transform.localScale = normalScale;
			Utils.ChangeLayerForObjectAndChildren(icon, "UI");
		}
		else {
			icon.transform.parent = Player.instance.transform;
			// In VR the icon sits 0.2 units above the subtitles and 0.16 to the player's right.
			// Its forward points opposite to the player's forward.
			icon.transform.position = 
				Player.instance.GetCurrentSubtitles().transform.position + Vector3.up * 0.2f + Player.instance.transform.right * 0.16f;
			icon.transform.forward = -Player.instance.transform.forward;
			icon.transform.localScale = vrScale;
			Utils.ChangeLayerForObjectAndChildren(icon, "VRUI");
		}

		StartCoroutine(WaitAndHide(duration));
	}

	private IEnumerator WaitAndHide(float duration) {
		yield return new WaitForSeconds(duration);
		icon.gameObject.SetActive(false);
	}
}
