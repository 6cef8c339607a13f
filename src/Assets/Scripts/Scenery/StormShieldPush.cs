using UnityEngine;

public class StormShieldPush : MonoBehaviour
{
    public BoxCollider pushCollider;

    public SimpleAnimator rotationAnim;

    // Update is called once per frame
    private void Update()
    {
        pushCollider.enabled = rotationAnim.IsAnimating();
    }
}
