using UnityEngine;

public class ContinuingSound : MonoBehaviour, Triggerable, Scalable {
	public string startSound;
	public string duringSound;
	public string endSound;
	public bool isPlaying = false;
	public bool scales = false;
	public float easeTime = 0;

	// For "scales"
	private AudioSource duringSource = null;
	// For "ease"
	private float easeTimer=0;
	private float targetVolume = 0.0f;
	private float previousVolume = 0.0f;

	void Start () {
		// A sound marked playing in the Inspector is cleared first, so ToggleSound starts it
		// instead of stopping it.
		if (isPlaying) {
			isPlaying = false;
			ToggleSound ();
		}
	}

	void Update () {
		// Easing stops the sound after the easeTime timer expires
		if (!scales && easeTimer > 0) {
			easeTimer -= Time.deltaTime;
			// Volume runs from previousVolume at a full timer to targetVolume at zero; with
			// easeTime 2 and 1 second left it is halfway between.
			this.duringSource.volume = Mathf.Lerp (targetVolume, previousVolume, easeTimer/easeTime);

			// Only a fade that ends at zero volume stops and returns the source; a fade-in ends at
			// its volume and keeps looping.
			if (easeTimer <= 0 && this.duringSource.volume == 0) {
				this.duringSource.loop = false;
				this.duringSource.Stop ();
				SoundManager.ReturnAudioSource (duringSource);
			}
		}
	}

	void ToggleSound() {
		if (isPlaying) {
			//---- Playing, so stop and end sound

			if (this.duringSource) {
				previousVolume = this.duringSource.volume;
				this.targetVolume = 0.0f;
				easeTimer = easeTime;
				// With no fade to run (easeTime 0, or a scaling sound) it stops and returns at once.
				if (scales || easeTimer <= 0) {
					this.duringSource.loop = false;
					this.duringSource.Stop ();
					SoundManager.ReturnAudioSource (duringSource);
				}
			}

			SoundManager.PlaySound (this.endSound);

		} else {
			//---- Not playing, so start sound

			SoundManager.PlaySound (this.startSound);

			this.duringSource = SoundManager.GetAudioSource(this.duringSound);
			if (this.duringSource) {
				this.duringSource.loop = true;
				this.targetVolume = this.duringSource.volume;

				// With easeTime 0 the source keeps its own volume and Update runs no fade.
				if (easeTime > 0) {
					previousVolume = 0.0f;
					this.duringSource.volume = 0.0f;
				}

				this.duringSource.Play ();
				easeTimer = this.easeTime;
			}
		}

		// Update state
		this.isPlaying = !this.isPlaying;
	}

	//---- Implement Triggerable
	// Actually, we will ignore who triggered us, and just play or stop
	// when triggered or untriggered, respectively
	void Triggerable.Trigger(GameObject triggeredBy) {
		ToggleSound ();
	}

	void Triggerable.Untrigger(GameObject triggeredBy) {
		ToggleSound ();
	}

	//---- Implement Scalable
	void Scalable.Scale(float amount, GameObject triggeredBy) {
		this.duringSource.volume += amount;
	}
}
