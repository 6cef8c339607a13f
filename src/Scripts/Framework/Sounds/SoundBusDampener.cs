using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Lowers a bus's volume while the listener is inside any of the boxes and blends it back over
/// transitionDistance.
/// </summary>
public class SoundBusDampener : MonoBehaviour {
  public BoxCollider[] colliders;

  /// <summary>
  /// To be dampened from outside
  /// </summary>
  public string busName;

  /// <summary>
  /// Factor applied to the bus volume inside the box
  /// </summary>
  public float busDampening = 0.5f;

  /// <summary>
  /// Distance to the box for the fadeout
  /// </summary>
  public float transitionDistance = 1f;

  /// <summary>
  /// Won't take control when this far away from box 
  /// </summary>
  public float ignoreAfterDistance = 20f;

  float originalDampening;
  float originalVolume;
  
  float targetDampening;
  int set = -1;
  Coroutine fadeRoutine;

  bool hasBus = false;

	void Start () {
    // Read once at start, as the bus's default volume.
    originalVolume = Sound.GetBusVolume(busName);
    originalDampening = busDampening;
  }

  public float Distance(Vector3 point) {
    // Gives the nearest distance over all boxes, or -1 when there are none.
    float distance = -1;
    for (int i = 0; i < colliders.Length; i++) {
      var c = colliders[i];
      var d = Vector3.Distance(point, c.ClosestPointOnBounds(point));
      distance = distance < 0 ? d : Mathf.Min(d, distance);
    }

    return distance;
  }

  public bool IsInside(Vector3 point) {
    for (int i = 0; i < colliders.Length; i++) {
      var c = colliders[i];
      if (c.bounds.Contains(point)) {
        return true;
      }
    }
    return false;
  }

  void Update() {
    var point = Player.instance.GetAudioListener().transform.position;

    // player too far away, give up control and release
    if (Vector3.Distance(transform.position, point) > ignoreAfterDistance) {

      if(hasBus) {
        Sound.ReleaseBusControl(busName, this);
        hasBus = false;
      }
      return;
    }

    if(!hasBus) {
      // The request uses the default priority of 1.
      hasBus = Sound.RequestBusControl(busName, this);
    }

    // control is not persistent, there may be a menu bus volume control or so, so have to reapply all the time
    if(hasBus) {
      // player is inside
      if(IsInside(point)) {
        // quick fix bugfix
        if (set != 0) {
          Sound.SetBusVolume(busName, originalVolume * busDampening, this);
          set = 0;
        }
      }
      else {
        var d = Distance(point);
        if(d < transitionDistance) {
          // For example, volume 1, dampening 0.5, transitionDistance 1 and d 0.4 give 0.7.
          Sound.SetBusVolume(busName, Mathf.Lerp(originalVolume * busDampening, originalVolume, d / transitionDistance), this);
          set = -1;
        }
        else {
          // quick fix bugfix
          if (set != 1) {
            Sound.SetBusVolume(busName, originalVolume, this);
            set = 1;
          }
        }
      }
    }
  }

  public void SetDampeningTo(float dampening, float fadeTime = 0f) {
    // The running fade is stopped so two fades never write busDampening at once.
    if (fadeRoutine != null) StopCoroutine(fadeRoutine);
    fadeRoutine = StartCoroutine(FadeDampening(dampening, fadeTime));
  }

  public void SetDampeningToOriginal(float fadeTime = 0f) {
    if (fadeRoutine != null) StopCoroutine(fadeRoutine);
    fadeRoutine = StartCoroutine(FadeDampening(originalDampening, fadeTime));
  }

  /// <summary>
  /// A duration of 0 or less skips the loop and sets the value at once.
  /// </summary>
  IEnumerator FadeDampening(float to, float duration) {
    float t = 0f;
    float from = busDampening;

    // fade volume
    while (t < duration) {

      t += Time.deltaTime;
      if (t < duration) {
        busDampening = Mathf.Lerp(from, to, t / duration);
      }
      else {
        busDampening = to;
      }

      // Resetting set makes Update resend the inside or outside volume with the new dampening.
      set = -1;
      yield return null;
    }

    busDampening = to;
    set = -1;
  }

}
