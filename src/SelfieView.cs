using I2.Loc;
using Prime31;
using UnityEngine;

public class SelfieView : GuiView {
    public GuiButton CloseButton;
    public GuiButton ShareButton;
    public GuiButton ReplayButton;

    public Renderer Picture;
    public Transform LeftTopFrame, LeftBottomFrame, RightTopFrame, RightBottomFrame;

    protected override void Start() {
        base.Start();

        CloseButton.Click = HideAnimated;
    }

    public void LoadPicture(MilestoneDef milestone, Texture picture) {
        Picture.material.mainTexture = picture;
        var height = (LeftTopFrame.position - LeftBottomFrame.position).magnitude;
        var width = height * picture.width / picture.height;

        var topCenter = (LeftTopFrame.position + RightTopFrame.position) / 2;
        var topHorizontal = (LeftTopFrame.position - RightTopFrame.position).normalized;

        var bottomCenter = (LeftBottomFrame.position + RightBottomFrame.position) / 2;
        var bottomHorizontal = (LeftBottomFrame.position - RightBottomFrame.position).normalized;

        LeftTopFrame.position = topCenter + topHorizontal * width / 2;
        RightTopFrame.position = topCenter - topHorizontal * width / 2;
        
        LeftBottomFrame.position = bottomCenter + bottomHorizontal * width / 2;
        RightBottomFrame.position = bottomCenter - bottomHorizontal * width / 2;

        ShareButton.Click = () => { 
#if UNITY_EDITOR
			
#elif UNITY_ANDROID
          EtceteraAndroid.shareImageWithNativeShareIntent(Selfies.GetPath(milestone.SceneName), ScriptLocalization.SelfieShareText); 
#endif
        };

        ReplayButton.Click = () =>
        {
            HideAnimated();
            if (Gui.Views.SelfieGallery.Visible && !Gui.Views.SelfieGallery.Hiding)
            {
                Gui.Views.SelfieGallery.HideAnimated();
            }
            Game.Instance.GoBackToPlatform(milestone.Platform);
        };
    }

    public override void ShowAnimated() {
        base.ShowAnimated();

        Gui.Instance.UpdateFocus(CloseButton);
    }

    public override bool OnMenuButton()
    {
        if (Visible && !Hiding)
        {
            HideAnimated();
            return true;
        }

        return false;
    }

    public override bool HandlesMenuButton()
    {
        return Visible && !Hiding;
    }
}
