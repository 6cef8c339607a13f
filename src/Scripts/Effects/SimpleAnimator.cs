/*
 * Turns elapsed time into a 0 to 1 phase and hands it, with anticipation and end-bounce offsets,
 * to the virtual UpdateAnimation that subclasses override to move or change things. The
 * StartAnimating overloads, ContinueAnimating and SetPhase set the shared timer, reverse and
 * animating state. UpdateFunction, run from Update or FixedUpdate depending on fixedUpdate, then
 * advances the timer. It folds the timer for PING_PONG, mirrors it when reversed and applies
 * easing. When it finishes, it calls FinishAnimation, which fires the SendMessage callbacks and
 * the done delegate.
 */
using UnityEngine;
using System.Collections;

public class SimpleAnimator : RoomBehaviour {
	public enum AnimationType { NORMAL, PING_PONG }
	public AnimationType type;
	public bool playOnStart = false;
	public float duration = 1;
	public float startDelay;
	public float randomStartDelay;
	public bool smooth;
	public enum SmoothMode { QUADRATIC, CUBIC, SINUSOIDAL, NO_SMOOTHING }
	public SmoothMode startSmoothMode;
	public SmoothMode endSmoothMode;
	public bool useCustomCurve;
	public AnimationCurve customCurve;
	public float delayBetweenPingPong;
	public bool loop;
	public bool fixedUpdate;
	public bool destroyWhenDone = false;

	public float anticipationDuration;
	public float anticipationMultiplier;

	public float endBounceDuration;
	public float endBounceMultiplier;

	public string sound;
	public string reverseSound;
	
	private float timer;
	private float delayTimer = 0;
	private bool animating = false;
	protected bool reverse = false;

	public delegate void AnimationDone(SimpleAnimator animator);
	private AnimationDone done;

	public delegate void AnimationLoopAtMax(SimpleAnimator animator);
	private AnimationLoopAtMax loopAtMax;
	public Transform startCallbackTarget;
	public string startCallback;
	public Transform endCallbackTarget;
	public string endCallback;


	private float animationPhase;

	protected override void Start()
	{
		if(playOnStart)
		{
			if (startDelay > 0 || randomStartDelay > 0) {
				StartCoroutine(WaitAndStartAnimation());
			} 
			else {
				StartAnimating();
			}
		}
	}

	public float GetTimeUntilCompletion()
	{
		return duration-timer;
	}
	
	public IEnumerator WaitAndStartAnimation() {
		// The wait is startDelay plus a random share of randomStartDelay; for example, startDelay
		// 1 and randomStartDelay 2 with Random.value 0.5 give 2 seconds.
		yield return new WaitForSeconds (startDelay + randomStartDelay * Random.value);
		StartAnimating ();
	}

	public void StartAnimating()
	{
		StartAnimating (false);
	}
	
	public void StartAnimatingWithDelays() {
		StartCoroutine (WaitAndStartAnimation ());
	}
	
	public void StartAnimatingReverse() {
		StartAnimating (true);
	}
	
	/// <summary>
	/// This only acts when idle or when the requested direction differs from the running one, so
	/// repeated calls in the same direction do not restart a running animation.
	/// </summary>
	public void StartAnimating(bool reverse) {
		if (!animating || (reverse != this.reverse && animating == true)) {

			if (animating == true && reverse != this.reverse) {
				//set 'timer' value to be the equivalent of the reverse animation (we're
				//animating from the same spot in the animation, but going the opposite way)
				if(type == AnimationType.PING_PONG)
				{
					// For PING_PONG, each half is mirrored around the midpoint: with duration 2,
					// timer 0.4 becomes 0.6, and timer 1.2 becomes 1.8.
					if(timer < duration * 0.5f)
					{
						timer = duration*0.5f - timer;
					}
					else
					{
						timer = duration*0.5f + (duration-timer);
					}
				}
				else
				{
					// For NORMAL, the timer mirrors over the whole run, so timer 0.5 of 2 becomes
					// 1.5 and the motion continues from the same spot.
					timer = duration - timer;
				}
			}
			else {
				timer = 0;
			}

			animating = true;
			this.reverse = reverse;
            if (reverse && reverseSound != null && reverseSound.Length > 0) {
				Sound.PlaySound(reverseSound, gameObject);
			}
			else if(!reverse && sound != null && sound.Length > 0)
			{
				Sound.PlaySound(sound, gameObject);
			}
            // Seeds the phase with the start value so GetAnimationPhase is right before the first
            // update runs.
            animationPhase = (reverse == false) ? 0 : 1;
		}
	}
	
	public void StopAnimating() {
		animating = false;
	}
	
	/// <summary>
	/// Unlike StartAnimating, this plays no sound and always mirrors with duration minus timer,
	/// even for PING_PONG.
	/// </summary>
	public void ContinueAnimating(bool reverse = false) {
		//we want to reverse if we're animating the opposite way
		if (this.reverse != reverse) {
			timer = duration - timer;
			this.reverse = reverse;
		}
		animating = true;
	}
	
	public bool IsAnimating() {
		return animating;
	}
	
	public float GetAnimationPhase() {
		return animationPhase;
	}
	
	public bool IsReverse() {
		return reverse;
	}
	
	void Update() {
		if (!fixedUpdate)
			UpdateFunction (Time.deltaTime);
	}

	void FixedUpdate() {
		if (fixedUpdate)
			UpdateFunction (Time.fixedDeltaTime);
	}

	void UpdateFunction(float delta) {
		if (animating) {
			// delayTimer is set at the ping-pong midpoint, so the animation holds there until
			// delayBetweenPingPong has passed.
			if (delayTimer > 0) {
				delayTimer -= delta;
				if (delayTimer > 0) {
					return;
				}
				else {
					delayTimer = 0;
				}
			}
			
			float oldTimer = timer;
			timer += Time.deltaTime;
			
			if (type == AnimationType.PING_PONG) {
				// Fires once per pass, on the step where the timer crosses the halfway point,
				// where the motion turns back.
				if (oldTimer < duration * 0.5f && timer >= duration * 0.5f) {
					if(delayBetweenPingPong > 0)
					{
						delayTimer = delayBetweenPingPong;
						if (reverse == false && reverseSound != null && reverseSound.Length > 0) {
							Sound.PlaySoundDelayed (reverseSound, delayBetweenPingPong, gameObject);	
						}
						else if(reverse == true && sound != null && sound.Length > 0) {
							Sound.PlaySoundDelayed (sound, delayBetweenPingPong, gameObject);
						}
					}
					else
					{
						if (reverse == false && reverseSound != null && reverseSound.Length > 0) {
							Sound.PlaySound (reverseSound, gameObject);	
						}
						else if(reverse == true && sound != null && sound.Length > 0) {
							Sound.PlaySound (sound, gameObject);
						}
					}
					if(loop && loopAtMax != null)
						loopAtMax(this);
				}
			}
			if (timer >= duration) {
				if (loop == false) {
                    // Gives the final resting phase: NORMAL forward ends at 1, NORMAL reversed at
                    // 0, PING_PONG forward at 0 and PING_PONG reversed at 1.
                    animationPhase = (reverse != (type == AnimationType.PING_PONG)) ? 0 : 1;
                    UpdateAnimation (animationPhase, 0, 0);
					FinishAnimation();
					return;
				} else {
					// Subtracting the duration instead of zeroing keeps the overshoot, so loops do
					// not drift.
					timer -= duration;
					if(sound != null && sound.Length > 0)
					{
						Sound.PlaySound (sound, gameObject);
					}
					if(type != AnimationType.PING_PONG && loopAtMax != null)
						loopAtMax(this);

				}
			}
			
			float phase = timer / duration;
			switch (type) {
			case AnimationType.NORMAL: // we don´t need to do anything here
				break;
			case AnimationType.PING_PONG:
				// Folds time into a rise and fall: phase 0.25 becomes 0.5, and 0.75 becomes 1 -
				// 0.25*2 = 0.5.
				phase = phase > 0.5f ? 1 - (phase - 0.5f) * 2 : phase * 2;
				break;
			}
			
			if (reverse) {
				phase = 1 - phase;
			}
			if (smooth) {
				if (useCustomCurve) {
					phase = customCurve.Evaluate(phase);
				} else {
					// The first half uses startSmoothMode and the second uses endSmoothMode;
					// QUADRATIC maps 0.25 to 0.125 and 0.75 to 0.875.
					switch((phase < 0.5f) ? startSmoothMode : endSmoothMode) {
					case SmoothMode.QUADRATIC:
						phase = (phase < 0.5f) ? phase * phase * 2: 1 - (1 - phase) * (1 - phase) * 2;
						break;
					case SmoothMode.CUBIC:
						phase = (phase < 0.5f) ? phase * phase * phase * 4: 1 - (1 - phase) * (1 - phase) * (1 - phase) * 4;
						break;
					case SmoothMode.SINUSOIDAL:
						phase = 0.5f * -(Mathf.Cos (phase * Mathf.PI) - 1.0f);
						break;
					case SmoothMode.NO_SMOOTHING:
						break;
					}
				}
				
			}
			
			float anticipation = 0;
			// Gives a sine hump from 0 up to anticipationMultiplier and back over the first
			// anticipationDuration seconds; with a zero duration the test fails, so there is no
			// division.
			if (timer < anticipationDuration) {
				anticipation = Mathf.Sin(timer / anticipationDuration * Mathf.PI) * anticipationMultiplier;
			}
			
			float endBounce = 0;
			// Gives the same hump over the last endBounceDuration seconds before duration.
			if (timer > duration - endBounceDuration) {
				endBounce = Mathf.Sin((timer - (duration - endBounceDuration)) / endBounceDuration * Mathf.PI)  * endBounceMultiplier;
			}

        animationPhase = phase;
			UpdateAnimation (animationPhase, anticipation, endBounce);
		}
	}

    void FinishAnimation() {
        animating = false;
        // Reversed or ping-pong runs end back at the start, so they notify startCallbackTarget;
        // forward NORMAL runs notify endCallbackTarget.
        if(reverse == true || type == AnimationType.PING_PONG)
        {
            if(startCallbackTarget != null)
                startCallbackTarget.SendMessage(startCallback);
        }
        else
        {
            if(endCallbackTarget != null)
                endCallbackTarget.SendMessage(endCallback);
        }
        if (done != null) {
            done(this);
        }		
      
        if(destroyWhenDone) {
            // Only this component is destroyed, not its GameObject.
            Destroy (this);
        }
    }
    
	public void SetAnimationDoneDelegate(AnimationDone done) {
		this.done = done;
	}
	
	public void SetAnimationLoopAtMaxDelegate(AnimationLoopAtMax loopAtMax) {
		this.loopAtMax = loopAtMax;
	}
	
	protected virtual void UpdateAnimation(float phase, float anticipation, float endBounce) {
	}

	public void SetPhase(float phase) {
		animationPhase = phase;
		// Turns the phase back into a timer, mirrored when reversed; for example, phase 0.25 of a
		// reversed 2-second run gives timer 1.5.
		timer = (!reverse ? animationPhase : 1f-animationPhase) * duration;
		UpdateAnimation(phase, 0, 0);
	}
}
