using UnityEngine;
using System.Collections;

public class HUDFPS : Singleton<HUDFPS> {

    public Rect startRect = new Rect(10,10, 75,50); 	// The rect the window is initially displayed at.
    public bool updateColor = true; 				// Do you want the color to change if the FPS gets low
    public bool allowDrag = true; 					// Do you want to allow the dragging of the FPS window
    public float frequency = 0.5F; 					// The update frequency of the fps
    public int nbDecimal = 1; 						// How many decimal do you want to display

    private float accum; // FPS accumulated over the interval
    private int frames;  // Frames drawn over the interval
    private Color color = Color.white; 				// The color of the GUI, depending of the FPS (R < 10, Y < 30, G >= 30)
    private string sFPS = string.Empty; 			// The fps formatted into a string.
    private string sMS = string.Empty; 				// The frame time formatted into a string.
    private GUIStyle style;

    public GameObject vrFps;
    public TypogenicText[] vrFpsCounters;

    private void Start() {
        OnDisable();

        enabled = false;
    }

    void OnEnable() {
        StartCoroutine(FPS());

        if (Player.instance.GetCameraMode() != Player.CameraMode.SCREEN_CAMERA) {
            vrFps.SetActive(true);
        }

        if (vrFps != null) {
            vrFps.SetActive(true);
        }
        for (int i = 0; i < vrFpsCounters.Length; i++) {
            vrFpsCounters[i].gameObject.SetActive(true);
        }
    }

    void OnDisable() {
        StopAllCoroutines();

        if (vrFps != null) {
            vrFps.SetActive(false);
        }
        for (int i = 0; i < vrFpsCounters.Length; i++) {
            if (vrFpsCounters[i] != null) {
                vrFpsCounters[i].gameObject.SetActive(false);
            }
        }
    }

    // Update the fps counters every frame.
    void Update() {
        // Update the FPS logic
        accum += Time.timeScale / Time.deltaTime;
        ++frames;
    }

    /// <summary>
    /// Returns a formatted string of the averaged fps of the last measurement.
    /// </summary>
    /// <returns>Averaged FPS.</returns>
    public string GetFormattedFPS() {
        return sFPS + "FPS\n" + sMS + " ms";
    }

    // Update the fps counters continuously
    IEnumerator FPS() {
        for (; ; ) {
            // Calculate the fps by dividing the accumulated fps value by the number of frames drawn
            float fps = accum / frames;

            // create the fps string and fit it into the set requirements
            sFPS = fps.ToString("f" + Mathf.Clamp(nbDecimal, 0, 10));
            sMS = "" + (int)(1000.0f / (Time.timeScale / Time.deltaTime));

            // Color the interface depending on the fps
            color = (fps >= 30) ? Color.green : ((fps > 10) ? Color.yellow : Color.red);

            // Reset the counting
            accum = 0.0F;
            frames = 0;

            string fpsText = sFPS + " FPS\n" + sMS + " ms";
            for (int i = 0; i < vrFpsCounters.Length; i++) {
                if (vrFpsCounters[i] != null) {
                    if (vrFpsCounters[i].Text != null) {
                        vrFpsCounters[i].Text = fpsText;
                    }
                }
            }
            yield return new WaitForSeconds(frequency);
        }
    }



    // -----------------------------------------------------------------------
    // GUI Methods
    // -----------------------------------------------------------------------
    void OnGUI() {
        // Copy the default label skin, change the color and the alignement
        if (style == null) {
            style = new GUIStyle(GUI.skin.label);
            style.normal.textColor = Color.white;
            style.alignment = TextAnchor.MiddleCenter;
        }

        // Update the label text each frame's OnGUI loop
        GUI.color = (updateColor ? color : Color.white);

        // Display the window and text
        startRect = GUI.Window(0, startRect, DoMyWindow, "");
    }

    // Make the window's contents - just a label in this case.
    void DoMyWindow(int windowID) {
        GUI.Label(new Rect(0, 0, startRect.width, startRect.height), sFPS + " FPS\n" + sMS + " ms", style);

        // Make the window draggable
        if (allowDrag)
            GUI.DragWindow(new Rect(0f, 0f, Screen.width, Screen.height));
    }

}
