using UnityEngine;
using System.Collections;

public class KinectMarcherAnimator : MonoBehaviour {
    public Texture2D[] animationTextures;
    public float frameRate = 30f;

    private int frameNumber;

    void Start() {
        //sort by name
        System.Array.Sort(animationTextures, (a, b) => a.name.CompareTo(b.name));
    }

    void OnEnable() {
        StopAllCoroutines();
        StartCoroutine(Animator());
    }

    IEnumerator Animator() {
        //this is not a delta animation as it doesnt change depending on the frame-rate
        //and always has a limit (aka its a loop)
        float t = 0f;

        while (true) {
            if (GetComponent<Renderer>() != null && GetComponent<Renderer>().material != null) {
                GetComponent<Renderer>().material.SetTexture("_DepthTexture", animationTextures[frameNumber]);
            }

            while (t < 1f / frameRate) {
                yield return null;
                t += Time.deltaTime;
            }
            while (t >= 1f / frameRate) {
                frameNumber++;

                if (frameNumber >= animationTextures.Length) { frameNumber = 0; }

                t -= (1f / frameRate);
            }
        }
    }
}
