/*
 * Drives a microfilm viewer: turning the page wheel scrolls a page texture vertically and a
 * film-strip texture horizontally, spins two reel transforms in opposite directions, and plays a
 * rolling sound whose loudness follows recent wheel motion. Update only handles the sound, while
 * ScrollPage applies the movement and refreshes the materials. The two scroll offsets and the LED
 * surface's on state are saved and restored through the SaveManager persistence interface.
 * InitPersistent assigns the save id and registers the object, and OnDestroy unregisters it.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The Microfilm Reader in Bertram's Biotech
/// Plays a sound whenever rotating the page wheel, forward and backward scrolling.
/// </summary>
public class MicrofilmReader : MonoBehaviour, IPersistent
{
    public Renderer pageRenderer;
    public WheelInteraction pageWheel;
    public Transform reelLarge, reelSmall;
    public Renderer reelFilm;
    public LedLight ledSurface;

    /// <summary>
    /// Vertical texture offset of the page; it decreases when the wheel turns in the positive
    /// direction.
    /// </summary>
    float scrollOffset;
    /// <summary>
    /// Horizontal texture offset of the film strip; it moves opposite in sign to scrollOffset for
    /// the same wheel turn.
    /// </summary>
    float reelOffset;

    /// <summary>
    /// Rates per unit of wheel change per second; for example change 2 at deltaTime 0.02 moves
    /// scrollOffset by 0.0032 and turns the large reel 8 degrees and the small reel -12 degrees.
    /// </summary>
    const float scrollSpeed = 0.08f;
    const float largeReelSpeed = 200f;
    const float smallReelSpeed = -300f;
    const float reelSpeed = 1.2f;

    Sound.SoundRef scrollSound;        
    /// <summary>
    /// Signed loudness in the range -1 to 1, whose sign follows scroll direction; it is squared
    /// before being applied.
    /// </summary>
    float scrollSoundVolume;

    string saveId;

    #region IPersistent interface implementation
    public string GetUniqueID()
    {
        return saveId;
    }

    public Dictionary<string, string> GetSaveData()
    {
        Dictionary<string, string> data = new Dictionary<string, string>();
        // These keys must match the ones read back in Load.
        SaveManager.SavePersistentFloat(scrollOffset, "scrollOffset", ref data);
        SaveManager.SavePersistentFloat(reelOffset, "reelOffset", ref data);
        SaveManager.SavePersistentBool(ledSurface.isOn, "isOn", ref data);
        return data;
    }

    public void Load(Dictionary<string, string> data)
    {
        scrollOffset = SaveManager.LoadPersistentFloat("scrollOffset", ref data);
        reelOffset = SaveManager.LoadPersistentFloat("reelOffset", ref data);
        // ScrollPage only refreshes materials when the wheel moved, so the unconditional
        // UpdateMaterials call is what shows the loaded offsets.
        ScrollPage();
        UpdateMaterials();
        if (SaveManager.LoadPersistentBool("isOn", ref data))
        {
            ledSurface.SetOn();
        } else
        {
            ledSurface.SetOff();
        }
    }

    public MonoBehaviour GetMonoBehaviour()
    {
        return this;
    }
    
    public void InitPersistent()
    {
        // The id combines a fixed prefix with an id derived from this GameObject, so several
        // readers get distinct save entries.
        saveId = "microfilm_" + SaveManager.CreateIDForStaticGameObject(gameObject);
        SaveManager.instance.AddPersistentObject(this);
    }
    #endregion

    #region Initialization and deinitialization
    void Start()
    {        
        UpdateIcons();
    }

    void OnDestroy()
    {
        SaveManager.RemovePersistentObject(this);
    }
    #endregion

    #region Update
    void Update()
    {
        float change = pageWheel.GetAngleChange();

        if (change != 0)
        {
            // Each unit of wheel change adds 0.05, so a change of 4 adds 0.2 before clamping.
            scrollSoundVolume += change * 0.05f;
            scrollSoundVolume = Mathf.Clamp(scrollSoundVolume, -1, 1);
        }

        // Fade out sound volume back to 0
        scrollSoundVolume = Mathf.MoveTowards(scrollSoundVolume, 0, Time.deltaTime * 3f);

        // MoveTowards at 3 per second brings a full volume of 1 to exactly 0 in about a third of a
        // second, which is what lets this equality test end the sound.
        if (scrollSoundVolume != 0)
        {
            // The sound is created lazily on first scroll and resumed if it is still held but
            // stopped.
            if (scrollSound == null)
                scrollSound = Sound.PlaySound("newsreader_roll_pages", gameObject);
            else if (!scrollSound.IsPlaying())
                scrollSound.Play();

            // Squaring makes backward scrolling as loud as forward, and a level of 0.5 becomes
            // volume 0.25.
            scrollSound.SetVolume(Mathf.Abs(scrollSoundVolume * scrollSoundVolume));
        }
        else
        {
            if (scrollSound != null && scrollSound.IsPlaying())
            {
                scrollSound.Stop();
                // Dropping the reference makes the next scroll start a fresh sound via PlaySound.
                scrollSound = null;
            }
        }
    }
    #endregion

    /// <summary>
    /// Change the page wheel icon based on camera mode.
    /// </summary>
    void UpdateIcons()
    {
        // The wheel shows a closed-hand icon only in screen camera mode and no icon otherwise.
        if (Player.instance.GetCameraMode() != Player.CameraMode.SCREEN_CAMERA)
            pageWheel.useIcon = Crosshair.HandIconType.empty;
        else
            pageWheel.useIcon = Crosshair.HandIconType.handClosed;
    }

    /// <summary>
    /// Scroll through the microfilm
    /// </summary>
    public void ScrollPage()
    {
        UpdateIcons();

        float change = pageWheel.GetAngleChange();

        // A dead zone of 0.01 ignores tiny wheel jitter.
        if (change > 0.01f || change < -0.01f)
        {
            // Clamping to ±2 caps how far one frame can scroll.
            change = Mathf.Clamp(change, -2, 2);

            scrollOffset -= scrollSpeed * change * Time.deltaTime;
            reelOffset += reelSpeed * change * Time.deltaTime;

            reelLarge.Rotate(Vector3.right, change * largeReelSpeed * Time.deltaTime, Space.Self);
            reelSmall.Rotate(Vector3.right, change * smallReelSpeed * Time.deltaTime, Space.Self);

            UpdateMaterials();
        }
    }

    // Set the offsets of the materials. This handles the actual scrolling through the microfilm
    void UpdateMaterials()
    {
        // The page slides along the texture's V axis and the film along its U axis.
        pageRenderer.material.SetTextureOffset("_MainTex", Vector2.up * scrollOffset);
        reelFilm.material.SetTextureOffset("_MainTex", Vector2.right * reelOffset);
    }    

    /// <summary>
    /// Turns the microfilm reader on or off
    /// </summary>
    public void ToggleLights()
    {
        // The LED surface's isOn flag is the reader's on state, and it is what GetSaveData stores.
        if (ledSurface.isOn)
        {            
            ledSurface.SetOff();
            Sound.PlaySound("newsreader_off", gameObject);
        }
        else
        {            
            ledSurface.SetOn();
            Sound.PlaySound("newsreader_on", gameObject);
        }
    }
}
