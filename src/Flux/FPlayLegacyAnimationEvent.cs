using UnityEngine;

/// <summary>
/// Plays an animation clip in FluxSequences.
/// </summary>
namespace Flux
{
	[FEvent("Legacy Animation/Play Animation", typeof(FLegacyAnimationTrack))]
	public class FPlayLegacyAnimationEvent : FEvent
	{
		public AnimationClip Clip;

		protected override void OnUpdateEvent(float timeSinceTrigger)
		{
			if (Clip == null)
				return;
			
			// Samples the pose at the elapsed time, so seeking shows the matching frame.
			Clip.SampleAnimation(Owner.gameObject, timeSinceTrigger);
		}

		public override int GetMaxLength()
		{
			// Length in frames, so a 2 s clip at 24 fps gives 48. Min and max are equal.
			return Clip == null ? 0 : Mathf.RoundToInt(Clip.length * Sequence.FrameRate);
		}

		public override int GetMinLength()
		{
			return Clip == null ? 0 : Mathf.RoundToInt(Clip.length * Sequence.FrameRate);
		}

		// Helps with editor identification of the inner workings of FluxSequence.
		public override string Text
		{
			get
			{
				return Clip == null ? "!Missing!" : Clip.name;
			}
			set { }
		}
	}
}
