/*
 * Maps a faucet handle's completion each frame to falling water, a rotation phase and a sound. It
 * also eases a sink surface effect toward a target taken from the flow. Update feeds SetPower, and
 * SetPower sets the sinkPowerTarget that Update then chases.
 */
using UnityEngine;

public class FaucetPower : MonoBehaviour 
{
	public GeneralInteraction faucet;
	private Sound sound;
	private float lastPower;
	public FallingWater faucetWater;
	AnimateLocalRotation faucetRotation;
	
	// Used to make water bubble in sink
	public MeshRenderer sinkWaterRenderer;
	float sinkPowerTarget;
	float sinkPower;
	
	void Awake()
	{
		// Starting at -1 makes the first SetPower call take effect unless it passes -1 itself.
		lastPower = -1.0f;
		sound = GetComponent<Sound>();
		faucetRotation = faucetWater.GetComponent <AnimateLocalRotation>();
		faucetWater.gameObject.SetActive(false);
	}
	
	public void SetPower(float power)
	{
		if (power != lastPower)
		{
			// Below 0.05 the water counts as off, and it is hidden only while the sound is
			// playing.
			if (power > 0.05f) 
			{ 
				faucetWater.gameObject.SetActive(true);
				faucetWater.power = power;
				faucetRotation.SetPhase (power);
				sound.SetVolume(power / 1.0f);
					if (!sound.IsPlaying())
						sound.Play();
			}
			else 
			{
				if (sound.IsPlaying())
				{
					faucetWater.gameObject.SetActive(false);
					sound.Stop();	
				}
			}
		}
		lastPower = power;

		// Example: power 0.25 gives a target of 0.125, so low flow builds a weaker sink effect.
		sinkPowerTarget = Mathf.Pow(power, 1.5f);
		
			
	}
	
	void Update()

	{
		SetPower(faucet.GetCompletionPercentage());
		
		if (sinkPower < sinkPowerTarget)
		{
			// The effect rises at 0.2 per second and falls at 0.1, so the sink settles slowly
			// after the tap closes; at 0 the renderer is hidden.
			sinkPower += 0.2f * Time.deltaTime;
		}
		else
		{
			sinkPower -= 0.1f * Time.deltaTime;
		}
		sinkPower = Mathf.Clamp01(sinkPower);

		if (sinkPower > 0)
		{
			sinkWaterRenderer.enabled = true;
			sinkWaterRenderer.material.SetColor("_SpecColor", Color.Lerp(Color.black, new Color(0.8f,0.8f,0.8f, 0.0f), sinkPower));
			sinkWaterRenderer.material.SetFloat("_Distortion", Mathf.Lerp(0, 10, sinkPower));
		}
		else
		{
			sinkWaterRenderer.enabled = false;
		}
	}
}
