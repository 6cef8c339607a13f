/*
 * Steers the player's active camera toward the earth for a landing transition. It also fixes the
 * player's body facing in screen-camera mode and drives two lights and a rift material. The global
 * pre-cull and post-render hooks form a pair. Before the active camera culls, its field of view
 * and rotation are saved and then blended toward the target by transitionTime. After it renders,
 * the saved values are restored, so the blend is never written back permanently.
 */
using UnityEngine;

public class SlitscanLandingPodCamera : MonoBehaviour
{
    public Transform earthTransform;

    [Range(0, 1)]
    public float transitionTime;
    public float fov = 4f;
    public Vector3 localEulerAngles = Vector3.zero;

    float origFov;
    Quaternion origRotation;

    public float lightIntensity = 1f;

    public Light light1;
    public Light light2;

    public MeshRenderer riftCubeRenderer;
    Material riftMaterial;
    public float riftBrightness = 1.5f;
    public float riftCValue = 0.85f;

    void OnEnable()
    {
        Camera.onPreCull += PreCull;
        Camera.onPostRender += PostRender;
    }

    void OnDisable()
    {
        Camera.onPreCull -= PreCull;
        Camera.onPostRender -= PostRender;

        // Gives body-rotation input back when the component is disabled.
        Player.instance.SetBodyRotatorIgnoreInput(false);
    }

    void Update()
    {
        if (Player.instance.GetCameraMode() != Player.CameraMode.SCREEN_CAMERA)
        {
            Player.instance.SetBodyRotatorIgnoreInput(false);
            return;
        }
        Player.instance.SetBodyDirection(Vector3.forward);
        Player.instance.SetBodyRotatorIgnoreInput(true);
    }

    void LateUpdate()
    {
        if (light1 != null)
        {
            light1.intensity = lightIntensity * 1.5f;
        }

        if (light2 != null)
        {
            light2.intensity = lightIntensity * 1.5f;
        }

        if (riftCubeRenderer != null)
        {
            if (riftMaterial == null)
            {
                riftMaterial = riftCubeRenderer.material;
            }

            if (riftMaterial != null)
            {
                riftMaterial.SetFloat("_Brightness", riftBrightness);
                riftMaterial.SetFloat("_C", riftCValue);
            }
        }
    }

    void PreCull(Camera cam)
    {
        // The blend only applies when transitionTime is above zero, the player is not in
        // screen-camera mode, and the camera is the player's active camera.
        if (Player.instance != null && transitionTime > 0 && Player.instance.GetCameraMode() != Player.CameraMode.SCREEN_CAMERA)
        {
            var activeCamera = Player.instance.GetActiveCamera();
            if (cam != activeCamera)
                return;

            cam.ResetProjectionMatrix();
            origFov = cam.fieldOfView;
            origRotation = cam.transform.rotation;

            // The field of view moves linearly with transitionTime, while the rotation uses its
            // square. At 0.5, the field of view is halfway but the rotation is only a quarter of
            // the way to the earth.
            cam.fieldOfView = Mathf.Lerp(origFov, fov, transitionTime);
            cam.transform.rotation = Quaternion.Slerp(cam.transform.rotation, Quaternion.LookRotation(earthTransform.position - cam.transform.position, Vector3.up), transitionTime * transitionTime);
        }
    }

    void PostRender(Camera cam)
    {
        if (Player.instance != null && transitionTime > 0 && Player.instance.GetCameraMode() != Player.CameraMode.SCREEN_CAMERA)
        {
            var activeCamera = Player.instance.GetActiveCamera();
            if (cam != activeCamera)
                return;

            // Restores the values saved in PreCull.
            cam.fieldOfView = origFov;
            cam.transform.rotation = origRotation;
        }
    }

}
