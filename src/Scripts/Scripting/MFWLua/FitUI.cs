/*
 * Resizes its RectTransform every frame to the parent's rect minus m_margin on each side; a
 * 400x300 parent with margin 10 gives 380x280. sizeDelta equals the rect size only when the
 * anchors meet at one point.
 */
using UnityEngine;

public class FitUI : MonoBehaviour 
{
    private RectTransform m_transform;
    private RectTransform m_parentTransform;
    public float m_margin = 10.0f;
    public bool m_fitHeight = true;

    // Use this for initialization
    void Start () 
    {
        m_transform = GetComponent<RectTransform>();
        m_parentTransform = m_transform.parent.gameObject.GetComponent<RectTransform>();
    }

    // Update is called once per frame
    void Update()
    {
        if (m_fitHeight)
        {
            m_transform.sizeDelta = new Vector2(m_parentTransform.rect.width - (m_margin * 2), m_parentTransform.rect.height - (m_margin * 2));
        }
        else
        {
            // Only the width is fitted; the current height is written back unchanged.
            m_transform.sizeDelta = new Vector2(m_parentTransform.rect.width - (m_margin * 2), m_transform.rect.height);
        }
    }
}
