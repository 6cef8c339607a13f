/*
 * Shows a MonitorCamera's view on a pair of per-eye screen renderers while the monitor is powered,
 * seen and within 10 units of the player. On frames that meet those conditions, Update pulls
 * freshly rendered textures and pushes them into the screen materials with a tint and a zoom. The
 * other methods are interaction handlers that toggle power, flip colour channels or pick a zoom.
 * All except Toggle need an existing ControlRoom with electricity on; Toggle also proceeds when
 * there is no ControlRoom.
 */
using UnityEngine;

public class Monitor : MonoBehaviour
{
    public MonitorCamera monitorCamera;

    bool _powered;
    public bool powered
    {
        get
        {
            return _powered;
        }

        set
        {
            // The overlay is switched only in play mode; outside it the setter just stores the
            // flag.
            _powered = value;
            if (offlineOverlay != null && Application.isPlaying)
            {
                offlineOverlay.SetActive(!powered);
            }
        }
    }

	public MeshRenderer rightEye;
	public MeshRenderer leftEye;
	public GameObject offlineOverlay;
	public string materialNameID = "_EmissionMap";
	float maxUpdateDistance = 10.0f;
	[Tooltip("This is only required if you use advanced visibility check.")]
	public Collider boundsCollider;
	[Tooltip("Without advanced visibility you must make sure that only the player camera can point to this object.")]
	public bool advancedVisibilityCheck = true;
	
	float cR = 1.0f;
	float cG = 1.0f;
	float cB = 1.0f;
	float zoom = 1.0f;
	
	void Start()
    {
        // MonitorCamera disables itself in Awake when its cameras are missing, and Awake runs
        // before Start, so this check catches that case too.
        if (monitorCamera == null || !monitorCamera.enabled)
        {
            Debug.LogError("Monitor camera is not functional!", this);
            enabled = false;
            return;
        }        
    }
	
	void Update ()
    {
        if (powered)
        {
            if (Player.instance != null)
            {
                // In SCREEN_CAMERA mode the right-eye screen renderer is hidden, though its
                // texture is still rendered below.
                bool mustUpdateRightEye = !(Player.instance.GetCameraMode() == Player.CameraMode.SCREEN_CAMERA);
                rightEye.enabled = mustUpdateRightEye;
            }

            if (IsSeen() && Vector3.Distance(Player.instance.transform.position, transform.position) < maxUpdateDistance)
            {
                var baseColor = new Color(cR, cG, cB, 1.0f);
                // Zoom 2 gives tiling 0.5 and offset 0.25, so the screen samples the central half
                // of the image. Zoom 1 gives tiling 1 and offset 0, the full image.
                float scaleFix = 0.25f * (zoom - 1.0f);
                var uv2 = new Vector4(1.0f / zoom, 1.0f / zoom, scaleFix, scaleFix);

                // Each GetTexture call renders its camera on the spot, so that cost is paid only
                // on frames that pass the checks above.
                var leftEyeTexture = monitorCamera.GetTexture();
                if (leftEyeTexture != null)
                {
                    leftEye.material.SetTexture(materialNameID, leftEyeTexture);
                    leftEye.material.SetColor("_Color", baseColor);
                    leftEye.material.SetVector("_MainTex_ST", uv2);
                }

                var rightEyeTexture = monitorCamera.GetTexture(true);
                if (rightEyeTexture != null)
                {
                    rightEye.material.SetTexture(materialNameID, rightEyeTexture);
                    rightEye.material.SetColor("_Color", baseColor);
                    rightEye.material.SetVector("_MainTex_ST", uv2);
                }
            }
        }
	}
	
	bool IsSeen()
    {
        if (advancedVisibilityCheck)
        {
            return Utils.IsSeenByCamera(Player.instance.GetActiveCamera(), boundsCollider);
        } else
        {
            return leftEye.isVisible || rightEye.isVisible;
        }
	}
	
	void Toggle(NaturalInteraction ni)
	{
		if(ControlRoom.instance != null && !ControlRoom.instance.electricityOn) 
			return;
		
		powered = !powered;
	}
	
	bool ShouldTrigger()
	{
		return ControlRoom.instance != null && ControlRoom.instance.electricityOn;
	}
	
	void TriggerR()
	{
		if(ShouldTrigger())
		{
			// 1 - c flips the channel between 1 and 0, so the three triggers together select among
			// eight tints from white to black.
			cR = 1.0f - cR;
		}
	}
	void TriggerG()
	{
		if(ShouldTrigger())
		{
			cG = 1.0f - cG;
		}
	}
	
	void TriggerB()
	{
		if(ShouldTrigger())
		{
			cB = 1.0f - cB;
		}
	}
	
	void Toggle1()
	{
		if(ShouldTrigger())
		{
			zoom = 1.0f;
		}
	}
	
	void Toggle2()
	{
		if(ShouldTrigger())
		{
			zoom = 2.0f;
		}
	}
	
	void Toggle3()
	{
		if(ShouldTrigger())
		{
			zoom = 3.0f;
		}
	}
}
