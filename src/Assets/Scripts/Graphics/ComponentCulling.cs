/*
 * Turns one assigned behaviour on or off as its bounding spheres enter or leave view, using a
 * CullingGroup whose camera is refreshed every LateUpdate. That camera is the player's active
 * camera or else the main camera, and visibility events are ignored until SetComponent has
 * supplied a behaviour.
 */
using UnityEngine;

public class ComponentCulling : MonoBehaviour {
  CullingGroup group;
  MonoBehaviour component;

  void Awake() {
    group = new CullingGroup();
    group.onStateChanged = StateChangedMethod;
  }

  void OnDestroy() {
    group.Dispose();
    group = null;
  }

  void LateUpdate() {
    if (Player.instance != null) {
      group.targetCamera = Player.instance.GetActiveCamera();
    } else {
      group.targetCamera = Camera.main;
    }
  }

  public void SetComponent(MonoBehaviour c, BoundingSphere sphere) {
    SetComponent(c, new BoundingSphere[] { sphere });
  }

  public void SetComponent(MonoBehaviour c, BoundingSphere[] spheres) {
    // A null array leaves the previous behaviour and spheres in place.
    if (spheres == null) return;
    component = c;
    group.SetBoundingSpheres(spheres);
    group.SetBoundingSphereCount(spheres.Length);
  }

  private void StateChangedMethod(CullingGroupEvent evt) {
    if (component == null) {
      Debug.LogWarning("Component in ComponentCulling is null: " + this, this);
      return;
    }
    if (evt.hasBecomeVisible) {
      component.enabled = true;
    } else if (evt.hasBecomeInvisible) {
      component.enabled = false;
    }
  }
}
