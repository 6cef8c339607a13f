/*
 * Raises _MyTime on the shared material in steps: it holds for three seconds, then eases up by
 * 0.25 over about ten seconds with SmoothStep, and repeats forever. Because the material is
 * shared, every object using it changes.
 */
using UnityEngine;
using System.Collections;

public class MengerAnimator : MonoBehaviour {
    Material mat;

    void Start() {
        if (GetComponent<Renderer>() != null) {
            mat = GetComponent<Renderer>().sharedMaterial;
        }

        if (mat != null) { StartCoroutine(Animator()); }
    }

    IEnumerator Animator() {
        float time = 0f;

        while (true) {
            SetTime(time);

            yield return new WaitForSeconds(3f);

            float orgTime = time;
            for (float t = 0f; t < 10f; t += Time.deltaTime) {
                time = orgTime + Mathf.SmoothStep(0f, 0.25f, t / 10f);
                SetTime(time); 
                yield return null;
            }
        }
    }

    void SetTime(float t) {
        mat.SetFloat("_MyTime", t);
    }
}
