/*
 * Takes a stereo pair of snapshots and prints them as a physical photo object. TakePicture renders
 * one texture from each lens through a temporary camera, with a date and time stamp added to the
 * scene. It then spawns a photo prefab, hands it both textures and a sequence number, and starts
 * the PrintPicture coroutine. The coroutine moves the print from printStart to printEnd and then
 * releases it to physics. The static counter and the isPrinting flag gate new shots.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
public class Polaroid : MonoBehaviour, IPersistent
{
    public const int SIZE = 512; //Width and height of the texture in pixels.
    public Transform lensLeft;
    public Transform lensRight;
    public Texture2D pictureLeft;
    public Texture2D pictureRight;

    private const int MAX_PICTURES = 200;
    /// <summary>
    /// Static, so every Polaroid instance shares one count. Together with MAX_PICTURES it caps the
    /// total number of prints at 200.
    /// </summary>
    public static int picturesTaken = 0;
    /// <summary>
    /// Stays null unless InitPersistent finds a Collectable on this object.
    /// </summary>
    private string saveId = null;

    public LayerMask photoLayers;

    public float cameraFov = 60f;

    public bool takePicture;
    private bool isPrinting;
    public Transform printStart;
    public Transform printEnd;

    public Font font;
    public Material fontMaterial;
    /// <summary>
    /// Given in viewport space: x and y from 0 to 1 across the picture, and z as the distance in
    /// front of the camera in world units.
    /// </summary>
    public Vector3 polaroidDatePosition = Vector3.zero;
    public TextAnchor polaroidDateAnchor = TextAnchor.LowerRight;
    public TextAlignment polaroidDateAlignment = TextAlignment.Right;
    public float polaroidFontSize = 0.01f;

    /// <summary>
    /// Each speed is progress per second toward 1, so preparing takes about 1/1.2 ≈ 0.83 s and
    /// moving takes about 1/1.5 ≈ 0.67 s.
    /// </summary>
    private float prepareSpeed = 1.2f;
    private float printingSpeed = 1.5f;
    private float printPushForce = 2f;

    public enum TakePictureResult
    {
        TOOK_PICTURE,
        PICTURE_IN_PROGRESS,
        MAX_PICTURES_TAKEN
    }

    #region Persistence
    public string GetUniqueID() {
        return saveId;
    }

    public Dictionary<string, string> GetSaveData()
    {
        Dictionary<string, string> saveData = new Dictionary<string, string>();
        
        return saveData;
    }

    public void Load(Dictionary<string, string> data)
    {
    }

    public MonoBehaviour GetMonoBehaviour()
    {
        return this;
    }
    #endregion

    public void InitPersistent()
    {
        // The save id is derived from the Collectable's id. Without a Collectable this object is
        // never registered with SaveManager.
        Collectable collectable = GetComponent<Collectable>();
        if (collectable != null) {
            saveId = collectable.collectableId + "_polaroid";
            SaveManager.instance.AddPersistentObject(this);
        } else {
            Debug.LogError("No Collectable in " + Utils.GetFullPathToObject(this.gameObject, ".") + ". Saving disabled...");
        }
        DebugInputManager.RequestKeyCode(KeyCode.P, this, KeyCode.LeftShift, "Take a polaroid picture");
    }

    void OnDestroy()
    {
        SaveManager.RemovePersistentObject(this);
    }

    void Update()
    {
        // The Shift+P debug key and any code or inspector edit that sets takePicture all lead to
        // one attempt. The flag is cleared afterward whatever the result, so a refused shot is not
        // retried.
        if (DebugInputManager.GetKeyDown(KeyCode.P, this, KeyCode.LeftShift)) {
            takePicture = true;
        }

        if (takePicture) {
            TakePicture();
            takePicture = false;
        }
    }

    public TakePictureResult TakePicture()
    {
        if (isPrinting) {
            return TakePictureResult.PICTURE_IN_PROGRESS;
        }

        if (picturesTaken >= MAX_PICTURES) {
            return TakePictureResult.MAX_PICTURES_TAKEN;
        }

        // The count goes up before rendering, so the first photo is numbered 1.
        picturesTaken++;

        pictureLeft = RenderPivot(lensLeft);
        pictureRight = RenderPivot(lensRight);

        GameObject printedPicture = Instantiate(Resources.Load("Prefabs/Objects/Polaroid Photo")) as GameObject;
        PolaroidPhoto polaroidPhoto = printedPicture.GetComponent<PolaroidPhoto>();
        if (polaroidPhoto != null) {
            // With a count of 7, the format "000.##" gives "007". PolaroidPhoto uses this string
            // as its save id and in its PNG file names.
            polaroidPhoto.SetTexture(pictureLeft, pictureRight, picturesTaken.ToString("000.##"));
        }
        printedPicture.transform.position = printStart.position;
        printedPicture.GetComponent<Collectable>().SetDimension(DimensionManager.instance.currentDimension);

        // A coroutine runs up to its first yield inside StartCoroutine. This means isPrinting is
        // already true when this method returns, which blocks a second shot in the same frame.
        StartCoroutine("PrintPicture", printedPicture.transform);

        return TakePictureResult.TOOK_PICTURE;
    }

    private IEnumerator PrintPicture(Transform picture)
    {
        isPrinting = true;
        float printPrepared = 0f;
        float printMoved = 0f;
        Rigidbody pictureRb = picture.GetComponent<Rigidbody>();
        BoxCollider pictureCollider = picture.GetComponent<BoxCollider>();
        // Keeping the print kinematic and without a collider stops physics from fighting the
        // scripted movement.
        pictureRb.isKinematic = true;
        pictureCollider.enabled = false;

        while (printPrepared < 1) {
            printPrepared += prepareSpeed * Time.deltaTime;

            // While the print is being prepared, it is pinned to printStart every frame so it
            // follows a moving camera.
            picture.transform.position = printStart.position;
            picture.transform.rotation = printStart.rotation;
            yield return null;
        }

        while (printMoved < 1) {
            printMoved += printingSpeed * Time.deltaTime;

            // On the last step printMoved can go past 1. Vector3.Lerp and Quaternion.Lerp clamp t,
            // so the print ends exactly at printEnd.
            picture.transform.position = Vector3.Lerp(printStart.position, printEnd.position, printMoved);
            picture.transform.rotation = Quaternion.Lerp(printStart.rotation, printEnd.rotation, printMoved);
            yield return null;
        }

        pictureCollider.enabled = true;
        pictureRb.isKinematic = false;
        // Once the print is released, it gets a small push along the camera's forward axis.
        pictureRb.AddForce(transform.forward * printPushForce);

        isPrinting = false;
        yield return null;
    }

    private int ConvertTimeHour(float time)
    {
        // Takes seconds and returns the hour of the day. For example, 9000 s gives 9000/3600 =
        // 2.5, which truncates to 2.
        return (int)(time / 60f / 60f % 24f);
    }

    private int ConvertTimeMinute(float time)
    {
        // For example, 9000 s gives 150 minutes, and 150 % 60 = 30.
        return (int)(time / 60f % 60f);
    }

    /// <summary>
    /// The render goes to a 512×512 RenderTexture, is copied into a new mipmapped Texture2D, and
    /// then every temporary object is destroyed.
    /// </summary>
    private Texture2D RenderPivot(Transform pivot)
    {
        RenderTexture rt = new RenderTexture(SIZE, SIZE, 24, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Linear);
        rt.hideFlags = HideFlags.HideAndDontSave;        

        Camera cam = CreateCamera(pivot);
        cam.cullingMask = photoLayers;

        GameObject date = new GameObject();
        date.name = "PolaroidDateText";
        TextMesh dateText = date.AddComponent<TextMesh>();
        dateText.font = font;

        // The date and time come from DimensionManager's clock, not from the system clock.
        int displayHour = ConvertTimeHour(DimensionManager.instance.GetTime());
        int displayMinute = ConvertTimeMinute(DimensionManager.instance.GetTime());
        DateTime displayDate = DimensionManager.instance.GetDate();

        dateText.text = string.Format("{0:00}.{1:00}.{2:00} {3:00}:{4:00}", displayDate.Day, displayDate.Month, displayDate.Year % 100, displayHour, displayMinute);
        dateText.anchor = TextAnchor.LowerRight;
        dateText.alignment = TextAlignment.Right;
        dateText.characterSize = polaroidFontSize;

        Renderer dateRenderer = date.GetComponent<Renderer>();
        dateRenderer.sharedMaterial = fontMaterial;

        Vector3 offset = polaroidDatePosition;
        // The stamp is placed in world space at the chosen viewport point, facing the same way as
        // the camera, so it is rendered into the shot.
        date.transform.position = cam.ViewportToWorldPoint(offset);
        date.transform.rotation = cam.transform.rotation;

        cam.targetTexture = rt;
        cam.Render();

        // ReadPixels reads from RenderTexture.active. The previous active target is put back
        // afterward so other rendering is not disturbed.
        RenderTexture prevActive = RenderTexture.active;
        RenderTexture.active = rt;
        Texture2D pictureTexture = new Texture2D(SIZE, SIZE, TextureFormat.RGB24, true, true);
        pictureTexture.filterMode = FilterMode.Trilinear;
        pictureTexture.ReadPixels(new Rect(0,0,SIZE, SIZE), 0, 0);
        pictureTexture.Apply();
        RenderTexture.active = prevActive;

        rt.Release();
        // DestroyImmediate removes the camera and stamp within this call, so they are gone before
        // the right lens renders in the same frame.
        DestroyImmediate(rt);
        DestroyImmediate(cam.gameObject);
        DestroyImmediate(date);

        return pictureTexture;
    }

    /// <summary>
    /// The camera is parented to the lens pivot with an identity local transform, so it looks along
    /// the lens.
    /// </summary>
    private Camera CreateCamera(Transform pivot)
    {
        GameObject go = new GameObject("Temp Camera");
        go.transform.parent = pivot;
        go.transform.localPosition = Vector3.zero;
        go.transform.localRotation = Quaternion.identity;
        go.transform.localScale = Vector3.one;

        Camera cam = go.AddComponent<Camera>();

        cam.renderingPath = RenderingPath.DeferredShading;
        cam.nearClipPlane = 0.01f;
        cam.farClipPlane = 100f;
        cam.fieldOfView = cameraFov;
        cam.hdr = true;

        cam.clearFlags = CameraClearFlags.SolidColor;
        cam.backgroundColor = Color.black;

        return cam;
    }
}
