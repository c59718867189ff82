/*
 * A GuiView that only adds a TakePictureButton and sets no click behaviour itself.
 */
using I2.Loc;
using Prime31;
using UnityEngine;
using UnityEngine.Serialization;

public class SelfieCameraView : GuiView
{
	public GuiButton TakePictureButton;
}
