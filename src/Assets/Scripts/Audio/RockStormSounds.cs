/*
 * While enabled, coroutines scatter storm sounds around the player. Visor and body impacts play
 * only when nothing lies within 10 units upwind, and rock sounds play on random terrain points 1
 * to 10 units away. The playing flag stops Start and OnEnable from starting the loops twice, and
 * disabling stops them all.
 */
using System.Collections;
using UnityEngine;

public class RockStormSounds : MonoBehaviour
{
    private bool playing = false;

    public Terrain terrain;

    public Vector3 windDirection = Vector3.left;

    public bool playSounds = true;

    private void Start()
    {
        // Normalized so that -windDirection offsets sounds about one unit upwind.
        windDirection.Normalize();
        StartSounds();
    }

    private void StartSounds()
    {
        if (playing)
            return;
        playing = true;
        StartCoroutine(PlayVisorImpacts());
        StartCoroutine(PlayBodyImpacts());
        if (terrain == null)
        {
            Debug.LogError("RockStormSounds: No Terrain found. Terrain sounds disabled.");
        }
        else
        {
            StartCoroutine(PlayTerrainSounds());
        }
    }

    private void StopSounds()
    {
        StopAllCoroutines();
        playing = false;
    }

    private void OnEnable()
    {
        StartSounds();
    }

    private void OnDisable()
    {
        StopSounds();
    }

    private IEnumerator PlayVisorImpacts()
    {
        while (true)
        {
            float r = Random.Range(0.8f, 3f);
            // Squaring makes short gaps more common with some long pauses: 0.8 to 3 gives 0.64 to
            // 9 seconds.
            yield return new WaitForSeconds(r * r);

            // A muted pass still waits, so the timing loop keeps running.
            if (!playSounds)
                continue;

            // Plays only if no non-player collider lies within 10 units upwind of the helmet.
            if (!Physics.Raycast(Helmet.instance.transform.position, -windDirection, 10f, Player.GetNonPlayerLayerMask()))
            {
                Vector3 offset = -windDirection + new Vector3(Random.value * 0.1f - 0.05f, Random.value * 0.1f - 0.05f, Random.value * 0.1f - 0.05f);
                Sound.PlaySound("rock_storm_visor_impact", Player.instance.GetAudioListener().transform.position + offset, 0.05f + Random.value * 0.25f);
            }
        }
    }

    private IEnumerator PlayBodyImpacts()
    {
        while (true)
        {
            float r = Random.Range(0.8f, 2.5f);
            yield return new WaitForSeconds(r * r);

            if (!playSounds)
                continue;

            if (!Physics.Raycast(Player.instance.transform.position, -windDirection, 10f, Player.GetNonPlayerLayerMask()))
            {
                Vector3 offset = -windDirection + new Vector3(Random.value * 0.1f - 0.05f, Random.value * 0.1f - 0.05f, Random.value * 0.1f - 0.05f);
                // The upwind offset is scaled by the player's horizontal radius, with up to 0.2 of
                // vertical jitter.
                Sound.PlaySound("rock_storm_body_impact",
                    Player.instance.transform.position + offset * Player.instance.GetHorizontalRadius() + Vector3.up * (Random.value * 0.4f - 0.2f),
                    0.75f + Random.value * 0.25f);
            }
        }
    }

    private IEnumerator PlayTerrainSounds()
    {
        while (true)
        {
            float r = Random.Range(0.8f, 3.3f);
            yield return new WaitForSeconds(r * r);

            if (!playSounds)
                continue;

            Vector2 dir = Random.insideUnitCircle;
            Vector3 pos = Player.instance.transform.position + new Vector3(dir.x, 0f, dir.y) * (1f + Random.value * 9f);
            // SampleHeight is relative to the terrain's origin, so the terrain's y is added to get
            // a world height.
            pos.y = terrain.SampleHeight(pos) + terrain.transform.position.y;

            Sound.PlaySound(Random.value < 0.5f ? "rock_storm_pebbles" : "rock_storm_rock_slide", pos, 1f);
        }
    }
}
