/*
 * Builds the graphics options tab at startup and applies each setting to Unity quality settings,
 * shader keywords, terrain, lights and per-camera image effects. OnAwake first lets TabsMenu set
 * the parent transform and start position, and then CreateOptionsMenu adds one UI element per
 * setting through the ElementCreator singleton. Each creator call advances the shared
 * elementPosition by reference, so the order of the calls sets the layout. The element fields are
 * kept so UpdatePreset can later set them from a named preset. A small frame-rate accumulator at
 * the end is fed by Update and reset by a coroutine.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Singleton component that owns the graphics options UI, the handlers that apply each option, and
/// static helpers for walking the player's cameras.
/// </summary>
public class OptionsMenu : Singleton<OptionsMenu>
{
    /// <summary>
    /// Tab that the Preset selector returns to when navigating up, passed to
    /// ElementCreator.GoBackOnUp.
    /// </summary>
    public PlayerInteraction menuTab;
    /// <summary>
    /// Parent transform for the created elements, filled by TabsMenu.InitTabMenu through a ref
    /// argument.
    /// </summary>
    private Transform optionParent;
    /// <summary>
    /// Running layout cursor: InitTabMenu sets its start, and every Create call moves it on by
    /// reference.
    /// </summary>
    private Vector3 elementPosition = Vector3.zero;

    /// <summary>
    /// Last anisotropic mode applied by the toggle, re-applied by the realtime shadows handler.
    /// Until the toggle's handler runs it holds the enum default, AnisotropicFiltering.Disable.
    /// </summary>
    private AnisotropicFiltering anisoFilter;

    /// <summary>
    /// UI elements kept after creation so UpdatePreset can drive them.
    /// </summary>
    private OptionsMultiOption      textureQuality;
    private OptionsMultiOption      terrainQuality;
    private OptionsToggle           anisotropicTextures;
    private OptionsToggle           parallaxOcclusionMapping;

    private OptionsMultiOption      antialiasing;
    private OptionsMultiOption      ambientOcclusion;
    /// <summary>
    /// Only created when the stored pollen_p_show_ssrr flag is true, so it can stay null.
    /// UpdatePreset checks it before every use.
    /// </summary>
    private OptionsToggle           ssrr;
    private OptionsToggle           realtimeShadows;
    private OptionsMultiOption      lightShaftQuality;
    private OptionsMultiOption      fluidQuality;
    private OptionsToggle           tubeLights;

    /// <summary>
    /// Each light's shadow mode as first seen when realtime shadows were switched off. Entries are
    /// added once and never removed, so switching back on restores that first recorded mode.
    /// </summary>
    private Dictionary<Light, LightShadows> lightBackup = new Dictionary<Light, LightShadows>();

    /// <summary>
    /// Text element that the elements' tooltips are routed to.
    /// </summary>
    public Text tooltip;

    /// <summary>
    /// Preset names by index 0 to 4. They serve both as selector labels and as localization term
    /// keys in the confirmation popup.
    /// </summary>
    string[] graphicsPresets = {
        "Low",
        "Basic",
        "High",
        "Ultra",
        "VR"
    };

    /// <summary>
    /// Order matters: InitTabMenu must set optionParent and elementPosition before
    /// CreateOptionsMenu places elements with them.
    /// </summary>
    protected override void OnAwake()
    {
        Debug.Log("Initialize graphics settings...");

        TabsMenu.InitTabMenu(transform, ref optionParent, ref elementPosition);

        CreateOptionsMenu();
    }

    /// <summary>
    /// Sets every graphics element to the values of one preset. Out-of-range input is clamped, so 7
    /// becomes 4 (VR) and -1 becomes 0 (Low).
    /// </summary>
    public void UpdatePreset(int preset)
    {
        preset = Mathf.Clamp(preset, 0, graphicsPresets.Length - 1);

        Debug.Log("Using graphics preset: " + graphicsPresets[preset]);

        // Any scene whose name lacks "Main" counts as the menu level. Texture quality is only
        // changed there, because in the main scene its handler shows an information dialog instead
        // of applying the change.
        bool inMenuLevel = !SceneManager.GetActiveScene().name.Contains("Main");

        switch (preset)
        {
            case 0:     // Low
                if (inMenuLevel)
                    textureQuality.SetSelectedIndex(0);
                terrainQuality.SetSelectedIndex(0);
                anisotropicTextures.isOn        = false;
                parallaxOcclusionMapping.isOn   = false;
                // ssrr is null unless the SSR toggle was created, hence the check in every case.
                if (ssrr != null)
                    ssrr.isOn                   = false;

                antialiasing.SetSelectedIndex(0);
                ambientOcclusion.SetSelectedIndex(0);
                realtimeShadows.isOn    = false;
                lightShaftQuality.SetSelectedIndex(0);
                fluidQuality.SetSelectedIndex(0);
                // Area lights stay on in every preset except VR.
                tubeLights.isOn         = true;
                break;

            case 1:     // Balanced
                if (inMenuLevel)
                    textureQuality.SetSelectedIndex(1);
                terrainQuality.SetSelectedIndex(1);
                anisotropicTextures.isOn        = true;
                parallaxOcclusionMapping.isOn   = true;
                if (ssrr != null)
                    ssrr.isOn                   = false;

                antialiasing.SetSelectedIndex(0);
                ambientOcclusion.SetSelectedIndex(0);
                realtimeShadows.isOn    = false;
                lightShaftQuality.SetSelectedIndex(0);
                fluidQuality.SetSelectedIndex(1);
                tubeLights.isOn         = true;
                break;

            case 2:     // High
                if (inMenuLevel)
                    textureQuality.SetSelectedIndex(1);
                terrainQuality.SetSelectedIndex(1);
                anisotropicTextures.isOn        = true;
                parallaxOcclusionMapping.isOn   = true;
                antialiasing.SetSelectedIndex(0);
                if (ssrr != null)
                    ssrr.isOn = false;

                ambientOcclusion.SetSelectedIndex(1);
                realtimeShadows.isOn    = true;
                lightShaftQuality.SetSelectedIndex(1);
                fluidQuality.SetSelectedIndex(2);
                tubeLights.isOn         = true;
                break;

            case 3:     // Ultra
                if (inMenuLevel)
                    textureQuality.SetSelectedIndex(2);
                terrainQuality.SetSelectedIndex(2);
                anisotropicTextures.isOn        = true;
                parallaxOcclusionMapping.isOn   = true;

                antialiasing.SetSelectedIndex(3);
                if (ssrr != null)
                    ssrr.isOn = false;

                ambientOcclusion.SetSelectedIndex(2);
                realtimeShadows.isOn    = true;
                lightShaftQuality.SetSelectedIndex(2);
                fluidQuality.SetSelectedIndex(2);
                tubeLights.isOn         = true;
                break;

            // VR keeps textures at the highest index but drops terrain, antialiasing, ambient
            // occlusion, shadows, light shafts, fluids and area lights to their lowest settings.
            case 4:     // VR
                if (inMenuLevel)
                    textureQuality.SetSelectedIndex(2);
                terrainQuality.SetSelectedIndex(0);
                anisotropicTextures.isOn        = true;
                parallaxOcclusionMapping.isOn   = true;

                antialiasing.SetSelectedIndex(0);
                if (ssrr != null)
                    ssrr.isOn                   = false;

                ambientOcclusion.SetSelectedIndex(0);
                realtimeShadows.isOn    = false;
                lightShaftQuality.SetSelectedIndex(0);
                fluidQuality.SetSelectedIndex(0);
                tubeLights.isOn         = false;
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Creates every option element in display order, wiring each handler and tooltip. Elements
    /// before the reset at 177 are placed from the initial cursor, and the rest are placed from the
    /// reset position.
    /// </summary>
    void CreateOptionsMenu()
    {
        Singleton<ElementCreator>.instance.ResetMenu();

        // The preset selector's handler does nothing, so choosing an entry applies nothing until
        // the Use preset button is pressed.
        var preset = Singleton<ElementCreator>.instance.CreateMultiOption(  "Preset", optionParent, ref elementPosition, "pollen_graphicspreset", 1, graphicsPresets,
            (int v) => {
            });
        ElementCreator.GoBackOnUp(preset.gameObject, menuTab);
        ElementCreator.SetTooltip(preset.gameObject, tooltip, "Tooltip: Preset");

        // Hides the tabs, then asks for confirmation with %1 in the localized question replaced by
        // the translated preset name. Both answers show the tabs again, and only a yes applies the
        // preset.
        var bpreset = Singleton<ElementCreator>.instance.CreateButton("Use preset", optionParent, ref elementPosition, () => {
            Singleton<TabsMenu>.instance.Hide();

            // Reads the preset index stored under the selector's key, falling back to 0 (Low) when
            // none is stored.
            int newPreset = Settings.GetIntDefault("pollen_graphicspreset", 0);
            Singleton<ConfirmationDialog>.instance.ShowQuestion(        I2.Loc.LocalizationManager.GetTermTranslation("Popup: Use Preset").Replace("%1", I2.Loc.LocalizationManager.GetTermTranslation(graphicsPresets[newPreset])),
                                                                () => {
                                                                            UpdatePreset(newPreset);

                                                                            Singleton<TabsMenu>.instance.Show();
                                                                       },
                                                                () => {
                                                                            Singleton<TabsMenu>.instance.Show();
                                                                       });
        }, "none");
        ElementCreator.SetTooltip(bpreset.gameObject, tooltip, "Tooltip: Preset");
        // Moves the cursor back to the parent's local position, offset by one horizontal and one
        // vertical gap, as the start for the remaining elements.
        elementPosition = optionParent.localPosition + new Vector3(ElementCreator.elementGapHorizontal, ElementCreator.elementGapVertical, 0);

        // In the main scene this handler only shows an information dialog and changes nothing.
        // Elsewhere it applies the texture limit and refreshes the terrain.
        textureQuality = Singleton<ElementCreator>.instance.CreateMultiOption(  "Texture Quality", optionParent, ref elementPosition, "pollen_texquality", 1, new string[] { "Low", "High", "Ultra" },
            (int v) => {
                if (SceneManager.GetActiveScene().name.Contains("Main"))
                {
                    Singleton<TabsMenu>.instance.Hide();

                    Singleton<ConfirmationDialog>.instance.ShowInformation(         I2.Loc.LocalizationManager.GetTermTranslation("menu_dialog_changes_apply"),
                                                                            () => {
                                                                                        Singleton<TabsMenu>.instance.Show();
                                                                                   });
                }
                else
                {
                    // Maps the selection to Unity's mip skip count: Low (0) gives a limit of 2
                    // (quarter resolution), High (1) gives 1 (half), and Ultra (2) gives 0 (full).
                    QualitySettings.masterTextureLimit = 2 - v;
                    // Unloads assets left unreferenced after the texture limit change.
                    Resources.UnloadUnusedAssets();

                    GameObject terrain = GameObject.FindGameObjectWithTag("Terrain");
                    if (terrain != null)
                    {
                        ReliefTerrain rt = terrain.GetComponent<ReliefTerrain>();
                        if (rt != null)
                        {
                            // Refreshes terrain control maps and global settings after the limit
                            // change, only when a Terrain-tagged object with ReliefTerrain exists.
                            rt.RefreshControlMaps();
                            rt.globalSettingsHolder.RefreshAll();
                        }
                    }
                }
            }, true, 0.35f, "none");
        ElementCreator.SetTooltip(textureQuality.gameObject, tooltip, "Tooltip: TextureQuality");
        
        // Each lookup (Terrain tag, ReliefTerrain, _RTP_LODmanager object, RTP_LODmanager
        // component) bails out silently when missing, so the setting has no effect in scenes
        // without terrain.
        terrainQuality = Singleton<ElementCreator>.instance.CreateMultiOption(  "Terrain Quality", optionParent, ref elementPosition, "pollen_terrainquality", 1, new string[] { "Low", "Medium", "High" },
            (int v) => {
                GameObject terrain = GameObject.FindGameObjectWithTag("Terrain");
                if (terrain == null)
                {
                    return;
                }

                ReliefTerrain rt = terrain.GetComponent<ReliefTerrain>();
                if (rt != null)
                {
                    GameObject manager = GameObject.Find("_RTP_LODmanager");
                    if (manager == null)
                    {
                        return;
                    }
                    RTP_LODmanager grass = manager.GetComponent<RTP_LODmanager>();
                    if (grass == null)
                    {
                        return;
                    }
                                

                    // High enables tessellation with 35 subdivisions and 0.02 extrusion. Medium
                    // keeps the PM shader level without tessellation. Any other value, including
                    // Low, uses the SIMPLE level with 0.04 extrusion.
                    if (v == 2)
                    {
                        grass.RTP_TESSELLATION          = true;
                        grass.RTP_SOFT_SHADOWS          = false;
                        grass.RTP_LODlevel              = TerrainShaderLod.PM;
                        rt.globalSettingsHolder._TessSubdivisions   = 35f;
                        rt.globalSettingsHolder.ExtrudeHeight       = 0.02f;
                    }
                    else if (v == 1)
                    {
                        grass.RTP_TESSELLATION          = false;
                        grass.RTP_SOFT_SHADOWS          = false;
                        grass.RTP_LODlevel              = TerrainShaderLod.PM;
                        rt.globalSettingsHolder._TessSubdivisions   = 1f;
                        rt.globalSettingsHolder.ExtrudeHeight       = 0.01f;
                    }
                    else
                    {
                        grass.RTP_TESSELLATION          = false;
                        grass.RTP_SOFT_SHADOWS          = false;
                        rt.globalSettingsHolder._TessSubdivisions   = 1f;
                        rt.globalSettingsHolder.ExtrudeHeight       = 0.04f;
                        grass.RTP_LODlevel              = TerrainShaderLod.SIMPLE;
                    }

                    // The fields above only take effect once both the LOD manager and the global
                    // settings are refreshed.
                    grass.RefreshLODlevel();
                    rt.globalSettingsHolder.RefreshAll();
                }
            });
        ElementCreator.SetTooltip(terrainQuality.gameObject, tooltip, "Tooltip: TerrainQuality");

        Singleton<ElementCreator>.instance.CreateVerticalGap(ref elementPosition);

        anisotropicTextures = Singleton<ElementCreator>.instance.CreateToggle(  "Anisotropic Textures", optionParent, ref elementPosition, "pollen_texani", true,
            (bool v) => {
                // Also cached in anisoFilter so the realtime shadows handler can apply it again.
                QualitySettings.anisotropicFiltering = v ? AnisotropicFiltering.Enable : AnisotropicFiltering.Disable;
                anisoFilter = QualitySettings.anisotropicFiltering;
            });
        ElementCreator.SetTooltip(anisotropicTextures.gameObject, tooltip, "Tooltip: AnisotropicTextures");

        parallaxOcclusionMapping = Singleton<ElementCreator>.instance.CreateToggle(  "Parallax Occlusion Mapping", optionParent, ref elementPosition, "pollen_pom", true,
            (bool v) => {
                if (v)
                {
                    // Global shader keyword toggled for all materials that use it.
                    Shader.EnableKeyword("_POM_PARALLAX");
                }
                else
                {
                    Shader.DisableKeyword("_POM_PARALLAX");
                }
            });
        ElementCreator.SetTooltip(parallaxOcclusionMapping.gameObject, tooltip, "Tooltip: ParallaxOcclusionMapping");

        antialiasing = Singleton<ElementCreator>.instance.CreateMultiOption(    "Antialiasing", optionParent, ref elementPosition, "pollen_antialias", 0, new string[] { "Off", "FXAA", "SMAA", "TSMAA" },
            (int v) => {
                IteratePlayerCameras((Camera c) => {
                    // In any camera mode except SCREEN_CAMERA, TSMAA (3) is lowered to SMAA (2).
                    // Because v is the captured handler argument, the lowered value also holds for
                    // every later camera in the loop.
                    if (Player.instance.GetCameraMode() != Player.CameraMode.SCREEN_CAMERA && v >= 3)
                        v = 2;

                    // Trace: 1 enables only FXAA, 2 enables SMAA without its temporal part, 3
                    // enables both, and 0 disables everything.
                    AntialiasingAsPostEffect fxaa = c.GetComponent<AntialiasingAsPostEffect>();
                    if (fxaa != null)
                        fxaa.enabled = (v == 1);

                    // Searched in children including inactive ones, but only used when the
                    // component sits on the camera's own transform.
                    UnityStandardAssets.CinematicEffects.AntiAliasing smaa = c.GetComponentInChildren<UnityStandardAssets.CinematicEffects.AntiAliasing>(true);
                    if (smaa != null && smaa.transform == c.transform)
                    {
                        smaa.enabled = (v >= 2);
                        smaa.temporal.enabled = (v >= 3);
                    }
                });
            });
        ElementCreator.SetTooltip(antialiasing.gameObject, tooltip, "Tooltip: Antialiasing");

        Singleton<ElementCreator>.instance.CreateVerticalGap(ref elementPosition);

        realtimeShadows = Singleton<ElementCreator>.instance.CreateToggle(      "Realtime Shadows", optionParent, ref elementPosition, "pollen_rtshadows", false,
            (bool v) => {
                // Walks every game object and changes only those with a Light.
                Utils.TraverseAllGameObjects((Transform t) => {
                    Light l = t.GetComponent<Light>();
                    if (l != null)
                    {
                        if (v)
                        {
                            // Turning shadows on restores only lights with a recorded mode. Lights
                            // never seen while shadows were off are left as they are.
                            if (lightBackup.ContainsKey(l))
                            {
                                l.shadows = lightBackup[l];
                            }
                        }
                        else
                        {
                            // Records the mode only the first time, so repeated off switches don't
                            // overwrite it with None.
                            if (!lightBackup.ContainsKey(l))
                                lightBackup[l] = l.shadows;
                            l.shadows = LightShadows.None;
                        }
                    }
                });



                // Shadow distance is 100 when on and 0 when off. The cached anisotropic mode is
                // then applied again and HBAO is restarted.
                QualitySettings.shadowDistance = v ? 100 : 0;
                QualitySettings.anisotropicFiltering = anisoFilter;
                RebootHBAO();
            });
        ElementCreator.SetTooltip(realtimeShadows.gameObject, tooltip, "Tooltip: RealtimeShadows");

        // Backup on first launch
        if (!Settings.HasSetting("pollen_p_show_ssrr"))
        {
            Settings.SetBool("pollen_p_show_ssrr", false);
            Settings.Flush();
        }
        if (Settings.GetBool("pollen_p_show_ssrr"))
        {
            ssrr = Singleton<ElementCreator>.instance.CreateToggle(     "Screen Space Reflections", optionParent, ref elementPosition, "pollen_ssrr", false,
                (bool v) => {
                    // Enables or disables the screen space reflection effect on each player camera
                    // that has one.
                    IteratePlayerCameras((Camera c) => {
                        UnityStandardAssets.CinematicEffects.ScreenSpaceReflection s = c.GetComponent<UnityStandardAssets.CinematicEffects.ScreenSpaceReflection>();
                        if (s != null)
                            s.enabled = v;
                    });
                });
        }

        ambientOcclusion = Singleton<ElementCreator>.instance.CreateMultiOption(    "Ambient Occlusion", optionParent, ref elementPosition, "pollen_ao", 0, new string[] { "Off", "SSAO", "VAO" },
            (int v) => {
                // 0 disables both effects, 1 enables only SSAO, and 2 enables only VAO, on every
                // player camera that has them.
                bool isSSAO = v == 1;
                bool isVAO = v == 2;

                IteratePlayerCameras((Camera c) => {
                    SSAOPro ssao = c.GetComponent<SSAOPro>();
                    if (ssao != null)
                        ssao.enabled = isSSAO;

                    Wilberforce.VAOEffect vao = c.GetComponent<Wilberforce.VAOEffect>();
                    if (vao != null)
                        vao.enabled = isVAO;
                });
            });
        ElementCreator.SetTooltip(ambientOcclusion.gameObject, tooltip, "Tooltip: AmbientOcclusion");

        lightShaftQuality = Singleton<ElementCreator>.instance.CreateMultiOption(    "Light Shaft Quality", optionParent, ref elementPosition, "pollen_lightshafts", 1, new string[] { "Off", "Low", "High" },
            (int v) => {
                // Static quality level shared by all light shafts.
                LightShafts.quality = v;
            });
        ElementCreator.SetTooltip(lightShaftQuality.gameObject, tooltip, "Tooltip: LightShaftQuality");

        tubeLights = Singleton<ElementCreator>.instance.CreateToggle(               "Area Lights", optionParent, ref elementPosition, "pollen_tube_lights", true,
            (bool v) => {
                // Does nothing when no CustomLightRenderer singleton exists.
                if (Singleton<CustomLightRenderer>.instance != null)
                    Singleton<CustomLightRenderer>.instance.enabled = v;
            });
        ElementCreator.SetTooltip(tubeLights.gameObject, tooltip, "Tooltip: AreaLights");

        Singleton<ElementCreator>.instance.CreateVerticalGap(ref elementPosition);

        fluidQuality = Singleton<ElementCreator>.instance.CreateMultiOption(   "Fluid Quality", optionParent, ref elementPosition, "pollen_fluidquality", 1, new string[] { "Low", "Medium", "High" },
            (int v) => {
                // Skipped entirely when no Fluidity controller exists. Low also switches
                // simulations to low quality, while Medium and High both use high-quality
                // simulation.
                if (Fluidity.Auxilliary.Singleton<Fluidity.Controller>.instance != null)
                {
                    if (v == 0)
                    {
                        Fluidity.Controller.GlobalRenderQuality = Fluidity.Controller.QualitySettings.Low;
                        SetFluiditySimulationQuality(false);
                    }
                    else if (v == 1)
                    {
                        Fluidity.Controller.GlobalRenderQuality = Fluidity.Controller.QualitySettings.Medium;
                        SetFluiditySimulationQuality(true);
                    }
                    else
                    {
                        Fluidity.Controller.GlobalRenderQuality = Fluidity.Controller.QualitySettings.High;
                        SetFluiditySimulationQuality(true);
                    }
                }
            });
        ElementCreator.SetTooltip(fluidQuality.gameObject, tooltip, "Tooltip: FluidQuality");
    }

    /// <summary>
    /// Static, so the coroutine runs on the Player. Nothing starts when there is no player.
    /// </summary>
    public static void RebootHBAO()
    {
        if (Player.instance != null)
            Player.instance.StartCoroutine(HBAOAsync());
    }

    /// <summary>
    /// Yields two frames, then switches each player camera's HBAO off and on again. Disabled HBAO
    /// components stay disabled.
    /// </summary>
    static IEnumerator HBAOAsync()
    {
        yield return null;
        yield return null;

        IteratePlayerCameras((Camera c) => {
            HBAOPlus hbao = c.GetComponent<HBAOPlus>();
            if (hbao != null)
            {
                bool tmp = hbao.enabled;
                if (tmp)
                {
                    hbao.enabled = false;
                    hbao.enabled = true;
                }
            }
        });
    }

    /// <summary>
    /// Sets the flag on every registered simulation and skips null entries. Does nothing without a
    /// controller or a simulation list.
    /// </summary>
    void SetFluiditySimulationQuality(bool highQuality)
    {
        if (Fluidity.Auxilliary.Singleton<Fluidity.Controller>.instance != null && Fluidity.Controller.Simulations != null)
        {
            foreach (Fluidity.Physics.Simulation simulation in Fluidity.Controller.Simulations)
            {
                if (simulation != null)
                    simulation.isHighQuality = highQuality;
            }
        }
    }

    /// <summary>
    /// Calls the callback once per camera, in the order GetAllCameras returns them. Without a
    /// player it logs an error and calls nothing.
    /// </summary>
    public static void IteratePlayerCameras(System.Action<Camera> callback)
    {
        if (Player.instance == null)
        {
            Debug.LogError("Failed to iterate through player cameras because Player.instance == null.");
            return;
        }

        List<Camera> cameras = Player.instance.GetAllCameras();
        foreach (Camera cam in cameras)
        {
            callback(cam);
        }
    }

    #region FPS
    /// <summary>
    /// Averaging window in seconds for the FPS coroutine.
    /// </summary>
    public float frequency = 0.5f;
    public int nbDecimal = 1;
    float accum;
    int frames;

    /// <summary>
    /// Adds the instantaneous frame rate scaled by timeScale each frame. At 60 fps and timeScale 1,
    /// each frame adds 60, so after 0.5 s accum is about 1800 over 30 frames, an average of 60.
    /// </summary>
    void Update()
    {
        accum += Time.timeScale / Time.deltaTime;
        ++frames;
    }

    /// <summary>
    /// Clears the accumulator and frame count every frequency seconds, so each window starts from
    /// zero.
    /// </summary>
    IEnumerator FPS()
    {
        while (true)
        {
            accum = 0f;
            frames = 0;
            yield return new WaitForSeconds(frequency);
        }
    }
    #endregion
}
