/*
 * A GuiView that only adds a TutorialReference transform for other code to use.
 */
using UnityEngine;

public class SelfieArea : GuiView
{
	public Transform TutorialReference;
}
