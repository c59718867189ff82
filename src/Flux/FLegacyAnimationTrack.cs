/*
 * Empty FTrack subclass; the audio and legacy-animation events name it as their track in their
 * FEvent attributes.
 */
using UnityEngine;

namespace Flux
{
    public class FLegacyAnimationTrack : FTrack
    {

    }
}
