/*
 * Records a Rigidbody's peak speed every frame and, once a second, a running average of its last
 * ten speed samples; both are exposed as public fields.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TrackMaxSpeed : MonoBehaviour
{
    public float maxSpeed;

    public float avgSpeed;

    private Rigidbody rb;

    private List<float> avgSamples = new List<float>();

    void Start()
    {
        rb = GetComponent<Rigidbody>();
        if (rb == null)
        {
            Destroy(this);
        }
        else
        {
            StartCoroutine(TrackAVG());
        }
    }

    void Update()
    {
        this.maxSpeed = Mathf.Max(this.maxSpeed, this.rb.velocity.magnitude);
    }

    private IEnumerator TrackAVG()
    {
        while (true)
        {
            // Dropping the oldest sample once more than nine are held caps the window at ten.
            // Earlier averages use fewer samples, so the first value is just the starting speed.
            if (avgSamples.Count > 9)
            {
                avgSamples.RemoveAt(0);
            }

            avgSamples.Add(rb.velocity.magnitude);

            float sum = 0f;
            foreach (float f in avgSamples)
            {
                sum += f;
            }

            this.avgSpeed = sum / avgSamples.Count;

            yield return new WaitForSeconds(1f);
        }
    }
}
