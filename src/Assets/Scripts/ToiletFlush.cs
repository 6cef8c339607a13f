/*
 * Plays a water flush effect. The water object is shown, and its specular colour and distortion
 * fade in over about a third of a second. They hold for 1.5 s, then fade out over about half a
 * second, and the object is hidden. isFlushing makes calls to Flush during a flush do nothing.
 */
using UnityEngine;
using System.Collections;

public class ToiletFlush : MonoBehaviour {
    public GameObject water;
    MeshRenderer waterRenderer;
    bool isFlushing = false;

    void Start() {
        waterRenderer = water.transform.GetComponent<MeshRenderer>();
        water.SetActive(false);
    }

    public void Flush() {
        if(!isFlushing) {
            StartCoroutine("FlushAnim");
        }
    }

    IEnumerator FlushAnim() {
        isFlushing = true;
        float flushTime = 1.5f;
        float time = 0;

        water.SetActive(true);

        float v = 0;

        // v runs from 0 to 1 at three per second; the fade out below uses two per second.
        while(v < 1) {
            waterRenderer.material.SetColor("_SpecColor", Color.Lerp(Color.black, new Color(0.8f, 0.8f, 0.8f, 0), v));
            waterRenderer.material.SetFloat("_Distortion", Mathf.Lerp(0, 10, v));
            v += Time.deltaTime * 3;
            yield return null;
        }

        while(time < flushTime) {
            time += Time.deltaTime;
            yield return null;
        }

        while(v > 0) {
            waterRenderer.material.SetColor("_SpecColor", Color.Lerp(Color.black, new Color(0.8f, 0.8f, 0.8f, 0), v));
            waterRenderer.material.SetFloat("_Distortion", Mathf.Lerp(0, 10, v));
            v -= Time.deltaTime * 2F;
            yield return null;
        }

        water.SetActive(false);
        isFlushing = false;
    }
}
