using UnityEngine;
using ParticlePlayground;

/// <summary>
/// Responsible for starting the rock and moon should eater timelines
/// when the player unlock the liftpod. This script should be added to
/// the liftpod itself.
/// </summary>
public class CaveLift : MonoBehaviour {
	public GeneralInteraction liftButton; // The liftpod button
	public GameObject fallKill; // Object that refers to the ondeath logic
	public Room lab;
	public GameObject liftPush; // Kids push from the lift
	public Vector3 rockParticleOffset = Vector3.zero;
	PlaygroundParticlesC rockParticles;
	GameObject caveCube; // Reference to the "cave" cube

	bool rockSoundsStopped;
	RandomSounds[] rockSounds;
	GameObject worldEaterAudio; // Reference to the world eater sound

	public void StartLift() {
		liftPush.SetActive(true);
		liftButton.disabled = true;
		fallKill.SetActive(false);

		// Spawn the "cave" cube that blink when it pops
		GameObject caveCubePref = Resources.Load("Prefabs/Effects/Cave World End Cube") as GameObject;
		if (caveCubePref != null) {
			caveCube = GameObject.Instantiate(caveCubePref);
			Utils.SetParent(caveCube.transform, transform, true, true);
		}

    Invoke("CloseLab",5.0f);
		// Load the particle effect
		Object particleEffect = Resources.Load("Prefabs/Effects/Cave Rock Particles");
		if(particleEffect != null) {
			// Instantiate the particle effect
			GameObject particleEffectGo = (GameObject)GameObject.Instantiate(particleEffect);
			particleEffectGo.transform.parent = this.transform.parent;
			particleEffectGo.transform.position = transform.position + rockParticleOffset;
			rockSounds = particleEffectGo.GetComponentsInChildren<RandomSounds>();
			// Try to get the particle object
			rockParticles = particleEffectGo.GetComponent<PlaygroundParticlesC>();
			// Disable the emit function of the rock particles and then
			// handle starting emition when the timeline start (Lab_crateliftmoving)
			if(rockParticles != null) {
				rockParticles.emit = false;
			}

			// Start the rock particles co-routine
			StartCoroutine(UpdateRockParticles());
		}

		// Spawn the world eater audio prefab (Ambient sound in lab causing this)
		Object worldEaterAudioPref = Resources.Load("Prefabs/Audio/WorldEaterAudio");
		if(worldEaterAudioPref != null) {
			worldEaterAudio = (GameObject)GameObject.Instantiate(worldEaterAudioPref);
			worldEaterAudio.transform.position = transform.position + Vector3.up * 5f;
			// Attach the world eater audio to the rock particles
			if(rockParticles != null) {
				worldEaterAudio.transform.parent = rockParticles.transform;
			}
		}
	}

  private void CloseLab()
  {
    Debug.Log("Close lab");
    lab.Activate(false);
  }

	// Co-routine that emit the rock particles when
	// the rock is animating, wait for four seconds to
	// make it so the door is shut before starting.
	System.Collections.IEnumerator UpdateRockParticles() {
		AnimateLocalPosition alp = GetComponent<AnimateLocalPosition>();
		if(alp == null) {
			yield break;
		}
		yield return new WaitForSeconds(4f);
		while(true) {
			if(rockParticles != null) {
				rockParticles.emit = alp.IsAnimating();
				rockParticles.transform.position = transform.position + rockParticleOffset;
				if(!alp.IsAnimating() && !rockSoundsStopped) {
					foreach(RandomSounds r in rockSounds) {
						r.enabled = false;
					}
					rockSoundsStopped = true;
				}
			}
			yield return null;
		}
	}
}
