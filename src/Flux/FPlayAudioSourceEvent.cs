using UnityEngine;

/// <summary>
/// Plays an audio source in FluxSequences.
/// </summary>
namespace Flux
{
	[FEvent("AudioSource/Play", typeof(FLegacyAnimationTrack))]
	public class FPlayAudioSourceEvent : FEvent
	{
        // Prevents overlapping sound effects, like the selfie camera sound.
		protected override void OnUpdateEvent(float timeSinceTrigger)
		{
			// Can run on several updates inside the first 0.02 s, so Stop keeps plays from
			// stacking.
			if (timeSinceTrigger < 0.02f)
			{
				//Stop before playing so it will never overlap itself.
				//Overlapping might happen when seeking.
				Owner.GetComponent<AudioSource>().Stop();
				Owner.GetComponent<AudioSource>().Play();
			}
		}

		public override int GetMaxLength()
		{
			// Length in frames, so a 1.5 s clip at 30 fps gives 45. It is 0 without a clip.
			return Owner.GetComponent<AudioSource>().clip == null ? 0 : Mathf.RoundToInt(Owner.GetComponent<AudioSource>().clip.length * Sequence.FrameRate);
		}

		public override int GetMinLength()
		{
			// Min equals max, which fixes the event to exactly the clip's length.
			return GetMaxLength();
		}

        // Helps in-editor for identifying what sound effect is playing at what point.
		public override string Text
		{
			get
			{
				var clip = Owner.GetComponent<AudioSource>().clip;
				return clip == null ? "!Missing!" : clip.name;
			}
			set { }
		}
	}
}
