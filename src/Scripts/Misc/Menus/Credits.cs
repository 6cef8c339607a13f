/*
 * Plays the end credits as a flight along a procedural path. The player root is moved along
 * GetPath while each localized credit line is rendered to a texture, turned into a position
 * texture, and shown as a particle cloud placed ahead on the path. Two effects alternate, so one
 * can be built while the other is on screen. CreditAnimator fades each cloud in, plays its audio,
 * triggers the particle motion and then fades it out. A row of hex meshes is drawn along the path
 * every frame. After the last line, the next game is flagged as new and the scene changes.
 */
using System.Collections;
using UnityEngine;

public class Credits : MonoBehaviour
{
    [System.Serializable]
    public class CreditsEffect
    {
        public bool ready = false;
        public CreditsParticles creditsParticles;
        public AudioSource audioSource;
        public RenderTexture renderTexture;
    }

    CreditsEffect[] creditsEffects;

    public float time;
    float prevTime;

    public Material fontMaterial;
    public TypogenicFont font;

    Camera textureCamera;
    TypogenicText text;

    string[] credits;

    public Transform playerRootTransform;

    public int hexAmount = 50;
    public Mesh hexMesh;
    public Material hexMaterial;
    public float hexScale = 1.0f;
    public float hexSpacing = 1.0f;

    public Vector3 startOffset = Vector3.zero;

    bool started;

    void Start()
    {
        credits = new string[] {
                "credits_design",
                "credits_techlead",
                "credits_leadprogrammer",
                "credits_gameplayprogrammer",
                "credits_seniorprogrammer",
                "credits_artdirector",
                "credits_leadartist",
                "credits_artists",
                "credits_producer",
                "credits_soundmusic",
                "credits_additionalmusic",
                "credits_audioprogrammer",
                "credits_qa",
                "credits_scriptwriting",
                "credits_additionalscriptwriting",
                "credits_additionaldesign",
                "credits_marketingpr",
                "credits_voiceacting",
                "credits_playervoices",
                "credits_accidentdistrict",
                "credits_testing1",
                "credits_testing2",
                "credits_testing3",
                "credits_testing4",
                "credits_testing5",
                "credits_testing6",
                "credits_testing7",
                "credits_specialthanks",
                "credits_specialthanks_companies",
                "credits_specialthanks_funding",
                "credits_specialthanks_unity",
                "credits_greets_friend1",
                "credits_greets_friend2",
                "credits_greets_friend3",
                "credits_greets_friend4",
                "credits_greets_friend5",
                "credits_greets_friend6",
                "credits_greets_friend7",
                "credits_greets_friend8",
                "credits_greets_common",
               
        };

        for (int i = 0; i < credits.Length; i++)
        {
            // Each entry is replaced in place by its translation, so the array then holds display
            // text.
            credits[i] = I2.Loc.LocalizationManager.GetTermTranslation(credits[i]);
        }

        if (fontMaterial == null || font == null)
        {
            Debug.LogError("Credits font is null. Unable to display credits.");
            enabled = false;
            return;
        }

        // Two effects are used. The slot that shows a line is chosen by currTime % 2, so
        // successive lines alternate between them.
        creditsEffects = new CreditsEffect[2];
        for (int i = 0; i < creditsEffects.Length; i++)
        {
            GameObject creditsParticlePrefab = Resources.Load("FX/Credits Particles") as GameObject;
            if (creditsParticlePrefab != null)
            {
                GameObject go = Instantiate(creditsParticlePrefab);
                Utils.SetParent(go.transform, transform);
                creditsEffects[i] = new CreditsEffect();
                creditsEffects[i].ready = false;
                creditsEffects[i].creditsParticles = go.GetComponent<CreditsParticles>();
                creditsEffects[i].renderTexture = new RenderTexture(1024, 1024, 0);
                creditsEffects[i].renderTexture.Create();
                creditsEffects[i].audioSource = go.GetComponent<AudioSource>();
            }
        }

        GameObject spaceDustPrefab = Resources.Load("Prefabs/Effects/Space Dust") as GameObject;
        if (spaceDustPrefab != null)
        {
            GameObject ps = Instantiate(spaceDustPrefab) as GameObject;
            Utils.SetParent(ps.transform, playerRootTransform);
        }

        // OnEnable runs before Start on first activation, so it restarts the credits only once
        // this flag shows setup has finished.
        started = true;
        StopAllCoroutines();
        StartCredits();
    }

    void OnEnable()
    {
        if (started)
            StartCredits();
    }

    void OnDisable()
    {
        // Stopping every coroutine here means a later re-enable restarts Animator from the
        // beginning.
        StopAllCoroutines();
    }

    void StartCredits()
    {
        StartCoroutine(Animator());
    }

    IEnumerator Animator()
    {
        yield return null;

        if (playerRootTransform != null)
            startOffset = playerRootTransform.transform.position;

        StatsTracker.theEnd = true;

        Quaternion origTransform = playerRootTransform != null ? playerRootTransform.rotation : Quaternion.identity;
        {
            // For 2 seconds, the player is held at the path start while turning smoothly from its
            // original rotation to face along the path.
            for (float t = 0.0f; t < 2.0f; t += Time.deltaTime)
            {
                float p = t / 2.0f;
                Vector3 pos = GetPath(0.0f);

                if (playerRootTransform != null)
                {
                    playerRootTransform.position = pos;

                    Quaternion org = Quaternion.LookRotation(GetPath(0.2f) - GetPath(0.0f));
                    playerRootTransform.rotation = Quaternion.Slerp(origTransform, org, Mathf.SmoothStep(0.0f, 1.0f, p));
                }

                yield return null;
            }
        }

        {
            float time = -0.000001f;
            // Starting at −1 makes the first slot, 0, count as a change, so the first line is
            // shown at once.
            int prevTime = -1;

            while (time < 500.0f)
            {
                {
                    Vector3 pos = GetPath(time);

                    if (playerRootTransform != null)
                    {
                        playerRootTransform.position = pos;
                        playerRootTransform.rotation = Quaternion.LookRotation((GetPath(time + 0.2f) - GetPath(time)).normalized);
                    }

                    yield return null;
                }

                time += Time.deltaTime;

                // Each credit line owns a 5-second slot.
                int currTime = Mathf.Max((int)(time / 5.0f), 0);

                if (currTime >= credits.Length)
                {
                    // With 40 lines, slot 40 (from 200 s) gives p = 0, and slot 41 (from 205 s)
                    // gives p = 1. At that point the view is desaturated and TheRoom loads.
                    float p = Mathf.Clamp01(2.0f * (currTime % creditsEffects.Length));

                    if (Player.instance != null && Player.instance.cameraEffects != null)
                        Player.instance.cameraEffects.SetDesaturate(p, p);

                    if (p >= 1.0f)
                    {
                        SaveManager.isNewGame = true;
                        SceneLoader.LoadScene("TheRoom", 3.0f, string.Empty, 3.0f);
                        yield break;
                    }
                }
                else if (currTime - prevTime != 0)
                {
                    int index = creditsEffects.Length;
                    int effectIndex = currTime % index;
                    UpdateParticleTexture(creditsEffects[effectIndex], credits[currTime % credits.Length]);
                    // Places the cloud at the path point one slot plus 0.75 s ahead of the current
                    // whole second. For example, time 10.01 gives posTime 15.75, so the player
                    // reaches it after the cloud has formed.
                    float posTime = (int)time + 5.0f + 0.75f;

                    creditsEffects[effectIndex].creditsParticles.transform.position = GetPath(posTime) + 5.0f * Random.insideUnitSphere;
                    creditsEffects[effectIndex].creditsParticles.transform.rotation = Quaternion.Slerp(Quaternion.identity, Random.rotation, 0.65f);
                    // The delay falls between 3.25 and 4.75 seconds. CreditAnimator uses it as the
                    // deadline for finishing the fade-in and turn.
                    StartCoroutine(CreditAnimator(creditsEffects[effectIndex], 5.0f * (0.65f + 0.3f * Random.value), posTime));
                    prevTime = currTime;
                }

                DrawHex(time);
            }
        }
    }

    IEnumerator CreditAnimator(CreditsEffect ce, float initialDelay, float posTime)
    {
        float totalTime = 0.0f;

        // Hides the cloud until the position texture generated in UpdateParticleTexture has
        // arrived.
        ce.creditsParticles.m_particleMaterial.SetColor("_Color", new Color(1.0f, 1.0f, 1.0f, 0.0f));

        while (!ce.ready)
        {
            yield return null;
            totalTime += Time.deltaTime;
        }
        yield return null;
        totalTime += Time.deltaTime;

        {
            Quaternion startRot = ce.creditsParticles.transform.rotation;
            {
                Vector3 lookDir = (GetPath(posTime) - GetPath(posTime - 0.05f)).normalized;
                Quaternion endRot = Quaternion.LookRotation(lookDir, Vector3.up);
                {
                    // Time already spent waiting for the texture is subtracted. If it exceeds the
                    // delay, the turn loop is skipped.
                    float dur = initialDelay - totalTime;
                    {
                        float t = 0.0f;
                        while (t < dur)
                        {
                            t += Time.deltaTime;
                            float p = Mathf.Clamp01(t / 2.0f);
                            ce.creditsParticles.m_particleMaterial.SetColor("_Color", new Color(1.0f, 1.0f, 1.0f, p));
                            // Alpha reaches full after 2 seconds. The cloud turns from its random
                            // tilt to face along the path, using a cubic ease-out passed through
                            // SmoothStep.
                            ce.creditsParticles.transform.rotation = Quaternion.Slerp(startRot, endRot, Mathf.SmoothStep(0.0f, 1.0f, 1.0f - Mathf.Pow(1.0f - t / (float)dur, 3.0f)));
                            yield return null;
                        }
                    }
                }
            }
        }
        ce.creditsParticles.m_particleMaterial.SetColor("_Color", new Color(1.0f, 1.0f, 1.0f, 1.0f));

        if (ce.audioSource != null)
        {
            ce.audioSource.time = 0.0f;
            ce.audioSource.Play();
        }

        {
            float t = 0.0f;
            while (t < 0.5f)
            {
                t += Time.deltaTime;
                float p = Mathf.Clamp01(t / 0.5f);
                // Raises the simulation's _Amount from 0 to 1 over half a second.
                ce.creditsParticles.SetAmount(p);
                yield return null;
            }
            ce.creditsParticles.SetAmount(1.0f);
        }

        yield return new WaitForSeconds(1.0f);

        {
            float t = 0.0f;
            while (t < 4.0f)
            {
                t += Time.deltaTime;
                // Over 4 seconds, red and green follow a SmoothStep curve while blue falls
                // linearly, and alpha stays at 1. The colour ends clear.
                float p = 1.0f - t / 4.0f;
                {
                    float sp = Mathf.SmoothStep(0.0f, 1.0f, p);
                    ce.creditsParticles.m_particleMaterial.SetColor("_Color", new Color(sp, sp, p, 1.0f));
                    yield return null;
                }
            }
        }

        ce.creditsParticles.m_particleMaterial.SetColor("_Color", Color.clear);
    }

    void UpdateParticleTexture(CreditsEffect creditsEffect, string text)
    {
        CreateCreditsTexture(text, ref creditsEffect.renderTexture);

        // Reads the rendered text back into a CPU texture. RenderTexture.active is switched for
        // ReadPixels and then restored.
        Texture2D tex = new Texture2D(creditsEffect.renderTexture.width, creditsEffect.renderTexture.height, TextureFormat.RGB24, false);

        RenderTexture prevActive = RenderTexture.active;
        RenderTexture.active = creditsEffect.renderTexture;
        tex.ReadPixels(new Rect(0, 0, tex.width, tex.height), 0, 0);
        tex.Apply();
        RenderTexture.active = prevActive;

        creditsEffect.ready = false;
        // Generation is asynchronous. The callback resets speed and amount, loads the new
        // positions into both particle buffers, and only then sets ready, which CreditAnimator
        // waits for.
        StartCoroutine(PositionTexture.CreateTexture(tex, creditsEffect.creditsParticles.m_depth, creditsEffect.creditsParticles.m_depthDensity, creditsEffect.creditsParticles.m_scale, (positionsTexture, normalsTexture) =>
        {
            creditsEffect.creditsParticles.SetAmount(0.0f);            
            creditsEffect.creditsParticles.SetSpeed(0.0f);
            creditsEffect.creditsParticles.SetInitialTexture(positionsTexture);
            creditsEffect.creditsParticles.SetTexture(positionsTexture, normalsTexture);
            creditsEffect.ready = true;
        }));
    }

    Vector3 GetPath(float time)
    {
        // x and y stay within ±50, while z advances 50 units per time unit, so the path always
        // moves forward along +z.
        float x = 50.0f * Mathf.Sin(time * 0.2342f + Mathf.Sin(time * 0.15494f));
        float y = 50.0f * Mathf.Sin(time * 0.3234f + Mathf.Sin(time * 0.13929f));
        float z = 50.0f * time;

        return startOffset + new Vector3(x, y, z);
    }

    RenderTexture CreateCreditsTexture(string credits, ref RenderTexture texture)
    {
        if (texture == null)
        {
            texture = new RenderTexture(1024, 1024, 0);
            texture.Create();

            RenderTexture prevActive = RenderTexture.active;
            {
                RenderTexture.active = texture;
                GL.Clear(true, true, Color.clear);
            }
            RenderTexture.active = prevActive;
        }

        if (textureCamera == null)
        {
            GameObject cameraGo = new GameObject("Texture Camera");
            Utils.SetParent(cameraGo.transform, transform);
            textureCamera = cameraGo.AddComponent<Camera>();
            textureCamera.enabled = false;
            textureCamera.orthographic = true;
            textureCamera.orthographicSize = 20.0f;
            // The camera is disabled and drawn manually with Render. It sees only the Terminal
            // layer, on which the text object is placed.
            textureCamera.cullingMask = 1 << LayerMask.NameToLayer("Terminal");
            textureCamera.clearFlags = CameraClearFlags.SolidColor;
            textureCamera.backgroundColor = Color.black;
        }

        if (text == null)
        {
            GameObject go = new GameObject("Credits Text");
            Utils.SetParent(go.transform, transform);
            go.layer = LayerMask.NameToLayer("Terminal");
            text = go.AddComponent<TypogenicText>();
            text.GenerateNormals = false;
            text.Font = font;
            text.Alignment = TTextAlignment.Center;
            MeshRenderer meshRenderer = go.GetComponent<MeshRenderer>();
            meshRenderer.material = fontMaterial;
        }

        // A literal backslash-n in a translated string becomes a real line break.
        text.Text = credits.ToUpper().Replace("\\n", "\n");
        text.RebuildMesh();

        float maxY = float.MinValue;

        for (int i = 0; i < text.Mesh.vertices.Length; i++)
        {
            Vector3 vtx = text.Mesh.vertices[i];

            maxY = Mathf.Max(
                maxY,
                vtx.y
                );
        }

        // Moves the text down by half its highest vertex, so for example a top at y = 6 moves to y
        // = −3. A z of 1 keeps it in front of the orthographic camera.
        text.transform.localPosition = new Vector3(0.0f, -maxY * 0.5f, 1.0f);

        textureCamera.targetTexture = texture;
        textureCamera.Render();

        return texture;
    }

    void DrawHex(float t)
    {
        if (hexMesh == null || hexMaterial == null)
            return;

        MaterialPropertyBlock materialProperties = new MaterialPropertyBlock();

        // Covers i from −hexAmount/2 to +hexAmount/2 inclusive, which is 51 hexes for the default
        // of 50.
        for (int i = -(hexAmount / 2); i < hexAmount / 2 + 1; i++)
        {
            // Subtracting t % hexSpacing snaps the hexes to fixed path times, so they stay in
            // place as the player passes. For example, with spacing 1 and t = 3.4, the base is
            // 3.0.
            float time = i * hexSpacing + t - t % hexSpacing;

            Vector3 position = GetPath(time);
            Quaternion rotation = Quaternion.LookRotation((GetPath(time) - GetPath(time - 0.05f)).normalized, Vector3.up);
            rotation *= Quaternion.Euler(new Vector3(0.0f, 0.0f, 360.0f * Mathf.Sin(Time.time * 0.05f + time * 0.0435f + Mathf.Sin(-Time.time * 0.33f + time * 0.232f))));
            
            rotation *= Quaternion.LookRotation(Vector3.up);
            Vector3 scale = hexScale * Vector3.one;

            // Brightness is 1 at the centre hex and 0 at the outermost. The squared factor fades
            // the whole row in over the first 4 seconds.
            float b = 1.0f - ((float)Mathf.Abs(i) / (hexAmount / 2));
            b *= Mathf.Pow(Mathf.Clamp01(t * 0.25f), 2.0f);

            materialProperties.Clear();
            materialProperties.SetFloat("_Brightness", b);

            Matrix4x4 matrix = Matrix4x4.TRS(position, rotation, scale);
            Graphics.DrawMesh(hexMesh, matrix, hexMaterial, 0, null, 0, materialProperties);
        }
    }
}
