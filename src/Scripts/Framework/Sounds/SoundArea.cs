using UnityEngine;

/// <summary>
/// Drives a Sound's volume each frame from the listener's position relative to a box or sphere
/// collider.
/// </summary>
public class SoundArea : MonoBehaviour {

  /// <summary>
  /// Can be box or sphere
  /// </summary>
  public Collider areaCollider;

  public Sound sound;

  public float fadeDistance = 1f;

  /// <summary>
  /// If set, the sound source will start/stop playing when the player enters/leaves the box
  /// </summary>
  public bool playAndStop;

  public bool silentAbove;
  
  /// <summary>
  /// collider, if its a box
  /// </summary>
  BoxCollider box;

  /// <summary>
  /// collider, if its a sphere
  /// </summary>
  SphereCollider sphere;

  /// <summary>
  /// to allow access externally
  /// </summary>
  float currentVolume;

  /// <summary>
  /// volume before the distance factor is applied
  /// </summary>
  float volume;

  /// <summary>
  /// used to track play/stop status
  /// </summary>
  bool playing;

  void Start() {
    if(areaCollider == null) {
      Debug.LogError(GetType() + ": no collider found!");
      Destroy(this);
      return;
    } else if (areaCollider is BoxCollider) {
      box = areaCollider as BoxCollider;
    } else if (areaCollider is SphereCollider) {
      sphere = areaCollider as SphereCollider;
    } else {
      Debug.LogError(GetType() + " unsupported collider type!");
      Destroy(this);
      return;
    }

    if (sound != null) {
      // The base volume is read once because Update keeps writing to sound.volume through
      // SetVolume; reading it every frame would compound the fade.
      volume = sound.volume;
    } else {
      volume = 1;
    }
  }

  public float GetCurrentVolume() {
    return currentVolume;
  }

  void Update() {

    float targetVol = 0f;

    // note that this has a tendency to not track well if the playerspace is small
    // and you are outside of the box but close to it, since it computes distance to the collider.

    Vector3 playerPosition = Player.instance.GetAudioListener().transform.position;

    if (box != null) {
      float distFromBox = Vector3.Distance(playerPosition, areaCollider.transform.position + areaCollider.transform.TransformVector(box.center));

      // The ceiling is the top of the box's world bounds.
      if (silentAbove && playerPosition.y > box.bounds.center.y + box.bounds.extents.y) {
        targetVol = 0f;
      }
      else if (box.bounds.Contains(playerPosition)) {
        targetVol = 1f;
      }
      else if (distFromBox - fadeDistance < box.bounds.extents.magnitude) {
        float dist = Vector3.Distance(playerPosition, box.ClosestPointOnBounds(playerPosition));
        if (dist <= fadeDistance) {
          // For example, a fadeDistance of 2 at distance 0.5 gives 0.75.
          targetVol = Mathf.Clamp01(1 - (dist / fadeDistance));
        }
      }
    }
    else if (sphere != null) {
      float distFromSphere = Vector3.Distance(playerPosition, areaCollider.transform.position + areaCollider.transform.TransformVector(sphere.center));
      Vector3 scale = areaCollider.transform.lossyScale;
      // The radius uses the largest absolute axis of the lossy scale.
      float radius = sphere.radius * Mathf.Max(Mathf.Abs(scale.x), Mathf.Abs(scale.y), Mathf.Abs(scale.z));

      if (silentAbove && playerPosition.y > areaCollider.transform.position.y + areaCollider.transform.TransformVector(sphere.center).y + radius) {
        targetVol = 0f;
      }
      else if (distFromSphere <= radius) {
        targetVol = 1f;
      }
      else if (distFromSphere <= radius + fadeDistance) {
        // For example, radius 3, fade 1 and distance 3.5 give 0.5.
        targetVol = Mathf.Clamp01(1 - (distFromSphere - radius) / fadeDistance);
      }
    }

    if (targetVol > 0.0f) {
    
      if (!playing && playAndStop) {
        if (sound != null) {
          sound.Play();
        }
        playing = true;
      }

      currentVolume = volume * targetVol;
      if (sound != null) {
        sound.SetVolume(currentVolume);
      }
    }
    else {

      if (playing && playAndStop) {
        if (sound !=  null){
          sound.Stop();
        }
          
        // currentVolume keeps its last value for this frame and drops to 0 on the next one.
        playing = false;
      }
      else {
        // Without playAndStop the sound keeps playing at volume 0.
        currentVolume = 0f;
       
        if (sound != null){
          sound.SetVolume(0f);
        }
      }
    }
  }
}
