/*
 * Lets keypad keys adjust this object's material and its viewing setup at runtime. Start takes the
 * renderer's material, reads its current _MyTime and claims nine keypad keys through
 * DebugInputManager. Update then checks those same keys every frame to drift _MyTime, move the
 * object up or down, change the camera's field of view, change the depth-of-field blur size and
 * switch the high-resolution renderer on or off.
 */
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
public class MengerKeyAnimator : MonoBehaviour {
    public Camera renderCam;
    public DepthOfFieldScatter dof;
    public HighresRender highres;

    Material mat;
    float val;

    void Start() {
        // Reading .material gives this renderer its own material instance, so the _MyTime changes
        // below affect only this object.
        mat = GetComponent<Renderer>().material;
        val = mat.GetFloat("_MyTime");

        DebugInputManager.RequestKeyCode(KeyCode.KeypadMinus, this);
        DebugInputManager.RequestKeyCode(KeyCode.KeypadPlus, this);
        DebugInputManager.RequestKeyCode(KeyCode.Keypad8, this);
        DebugInputManager.RequestKeyCode(KeyCode.Keypad2, this);
        DebugInputManager.RequestKeyCode(KeyCode.Keypad4, this);
        DebugInputManager.RequestKeyCode(KeyCode.Keypad6, this);
        DebugInputManager.RequestKeyCode(KeyCode.Keypad7, this);
        DebugInputManager.RequestKeyCode(KeyCode.Keypad9, this);
        DebugInputManager.RequestKeyCode(KeyCode.Keypad5, this);
    }

    void Update() {
        float dir = 0f;
        if (DebugInputManager.GetKey(KeyCode.KeypadMinus, this)) {
            dir += 0.5f;
        }
        if (DebugInputManager.GetKey(KeyCode.KeypadPlus, this)) {
            dir -= 0.5f;
        }
        // Minus raises and plus lowers the value at 0.5 per second, independent of frame rate:
        // holding minus for 2 seconds adds 1.0, and holding both keys cancels out.
        val += dir * Time.deltaTime;

        mat.SetFloat("_MyTime", val);

        if (DebugInputManager.GetKey(KeyCode.Keypad8, this)) {
            transform.position += Vector3.up * Time.deltaTime;
        }
        if (DebugInputManager.GetKey(KeyCode.Keypad2, this)) {
            transform.position -= Vector3.up * Time.deltaTime;
        }

        // Field of view and blur size each change at 5 units per second while their key is held.
        if (DebugInputManager.GetKey(KeyCode.Keypad4, this)) {
            renderCam.fieldOfView += 5f * Time.deltaTime;
        }
        if (DebugInputManager.GetKey(KeyCode.Keypad6, this)) {
            renderCam.fieldOfView -= 5f * Time.deltaTime;
        }

        if (DebugInputManager.GetKey(KeyCode.Keypad7, this)) {
            dof.maxBlurSize -= 5f * Time.deltaTime;
        }
        if (DebugInputManager.GetKey(KeyCode.Keypad9, this)) {
            dof.maxBlurSize += 5f * Time.deltaTime;
        }

        if (DebugInputManager.GetKey(KeyCode.Keypad5, this)) {
            highres.enabled = !highres.enabled;
        }
    }
}
