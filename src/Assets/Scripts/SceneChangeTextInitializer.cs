/*
 * Runs in the text scene shown between two scenes. Start puts the canvas on the right layer for VR
 * or screen and picks the loading caption by whether a new game is starting. It then freezes the
 * player and reveals SceneLoader.sceneChangeText letter by letter over 2.5 seconds. After that it
 * blinks an underscore after the text indefinitely. Update fills the loading bar from
 * SceneLoader.Progress and keeps the cursor hidden each frame.
 */
using UnityEngine;
using I2.Loc;
using UnityEngine.UI;
using System.Collections;
using System;

public class SceneChangeTextInitializer : MonoBehaviour {
    private Texture2D blackScreen;
    private Texture2D whiteScreen;

    public Text text;
    public Canvas canvas;

    public Image loadingBar;
    public Text loadingText;

    WaitForSeconds wfs = new WaitForSeconds(0.25f);

    void Awake() {
        blackScreen = new Texture2D(1, 1);
        blackScreen.SetPixel(0, 0, Color.black);
        blackScreen.filterMode = FilterMode.Point;
        blackScreen.Apply();

        whiteScreen = new Texture2D(1, 1);
        whiteScreen.SetPixel(0, 0, Color.white);
        whiteScreen.filterMode = FilterMode.Point;
        whiteScreen.Apply();
    }

    IEnumerator Start() {
        // VR only when a player exists and is not using the screen camera.
        bool isVr = (Player.instance == null || Player.instance.GetCameraMode() == Player.CameraMode.SCREEN_CAMERA) ? false : true;
        int layer = LayerMask.NameToLayer(isVr ? "Default" : "UI");
        // Applies the layer to every transform under the canvas: Default for VR and UI otherwise.
        Utils.TraverseHierarchy(this.canvas.transform, (Transform trans) => {
            trans.gameObject.layer = layer;
        });

        Debug.Log("Is new game: " + SaveManager.isNewGame);
        loadingText.text = SaveManager.isNewGame ? LocalizationManager.GetTermTranslation("loading_text")
                                                 : LocalizationManager.GetTermTranslation("Load_game_screen");

        // Freezes the player for the loading screen by switching off movement, gravity, mouse
        // look, breathing sound, the helmet, sound and the Player component itself.
        FirstPersonCharacter fpc = Player.instance.GetComponent<FirstPersonCharacter>();
        fpc.enabled = false;
        fpc.useGravity = false;

        Sound.SetMute(true);

        SimpleMouseRotator[] mouseRotators = Player.instance.GetComponentsInChildren<SimpleMouseRotator>();
        foreach (SimpleMouseRotator mr in mouseRotators) {
            mr.enabled = false;
        }

        Player.instance.GetComponent<BreathingSound>().enabled = false;

        Helmet.instance.gameObject.SetActive(false);

        Player.instance.enabled = false;
        
        // Falls back to "Changing scene" when no text was set.
        string origTxt = SceneLoader.sceneChangeText != null ? SceneLoader.sceneChangeText : "Changing scene";
        {
            float t = 0;
            while (t < 2.5f) {
                float v = t / 2.5f;

                string txt = origTxt;
                // Inserts a transparent-colour tag at the reveal point, so later characters are
                // hidden but still take space. For "Loading" (7 letters) at v=0.5 the tag goes at
                // index 3 and "Loa" shows.
                txt = txt.Insert((int)(v * txt.Length), "<color=#00000000>");
                text.text = txt + "</color>";

                yield return null;

                t += Time.deltaTime;
            }
        }
        // The loop may end with v just under 1, so the full text is set here.
        text.text = origTxt;

        int cnt = 0;
        // Never ends by itself; it runs until this component's coroutines stop, for example when
        // the object is destroyed. Every 0.25 seconds the underscore alternates, hidden on even
        // counts and shown on odd ones.
        while (true) {
            text.text = origTxt;
            if ((cnt & 1) == 0) {
                text.text += "<color=#00000000>";
            }
            text.text += "_";
            if ((cnt & 1) == 0) {
                text.text += "</color>";
            }
            yield return wfs;
            cnt++;
        }
    }

    IEnumerator CanvasUpdate() {
        UIBlit uiBlit = null;

        // Polls once per frame until the screen camera carries a UIBlit, then until it has a UI
        // camera. Only then does it switch those cameras off and point the canvas at the UI
        // camera.
        do {
            uiBlit = Player.instance.screenCamera.GetComponent<UIBlit>();
            if (uiBlit == null) {
                yield return null;
            }
        } while (uiBlit == null);
        if (uiBlit != null) {
            while (uiBlit.GetUICamera() == null) {
                yield return null;
            }
            uiBlit.SetCamerasEnabled(false);
            if (canvas != null) {
                canvas.worldCamera = uiBlit.GetUICamera();
            }
        }
    }

    void Update() {
        Player.instance.HandleDebugInput();
        if (this.loadingBar != null) {
            float progress = SceneLoader.Progress();
            // Progress already arrives eased in 0..1 and is divided by 0.89 again, so any value of
            // 0.89 or more fills the bar; 0.445 gives a half bar.
            progress = Mathf.Clamp01(progress / 0.89f) * 1.0f;
            loadingBar.fillAmount = progress;
        }

        // Reapplied every frame, as are the cursor lock and hiding below.
        Player.instance.m_useExtendedView = false;
        Utils.LockCursor(true);
        Utils.ShowCursor(false);
    }

}
