/*
 * Empty FTrack subclass with no members, giving a separate track type.
 */
using UnityEngine;

namespace Flux
{
	public class FTextMeshTrack : FTrack
	{
	}
}
