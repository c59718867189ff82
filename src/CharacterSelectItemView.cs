/*
 * One carousel entry on the character select screen. Each frame it eases its local position and
 * scale toward targets that CharacterSelectView assigns, and it fades in its PermanentLoop
 * animation layer as it grows. Selected, which that view calls every frame, toggles the entry's
 * buttons from ownership, purchasability and whether the character is one of two special
 * characters.
 */
using UnityEngine;

public class CharacterSelectItemView : GuiView
{
    public Transform Content;
    public TMPro.TextMeshPro Title;
    public TMPro.TextMeshPro SpecialText;
    public TMPro.TextMeshPro[] BuyText;
    public GuiButton PlayButton;
    public GuiButton CharacterButton;
    public GuiButton BuyButton;
    public GuiButton SpecialBuyButton;
    public GuiView SpecialInfo;
    public GuiView SpecialBling;

    public Vector3 TargetPosition;
    public Vector3 TargetScale;

    public Character Character;
    public int Index;

    public float SmoothTime = 0.15f;

    public Animator Animator;

    Vector3 velocity;
    Vector3 scaleVelocity;

    protected override void Update()
    {
        transform.localPosition = Vector3.SmoothDamp(transform.localPosition, TargetPosition, ref velocity, SmoothTime);
        transform.localScale = Vector3.SmoothDamp(transform.localScale, TargetScale, ref scaleVelocity, SmoothTime);
        if (Gui.Views != null)
        {
            // Maps the current scale to a layer weight: with CenterScale 1.5, a scale of 1.25
            // gives (1.25 - 1) / (1.5 - 1) = 0.5, so the loop reaches full weight as the item
            // reaches centre size.
            var amount = (transform.localScale.x - 1) / (Gui.Views.CharacterSelect.CenterScale - 1);
            if (Animator)
            {
                var layerIndex = Animator.GetLayerIndex("PermanentLoop");
                if (layerIndex >= 0)
                {
                    Animator.SetLayerWeight(layerIndex, amount);
                }
            }
        }

        base.Update();
    }

    public void Selected(bool selected)
    {
        var owned = SaveGame.Instance.CharacterOwned(this.Character.Name);
        var canBuy = SingletonMonoBehaviour<Purchaser>.HasInstance() && SingletonMonoBehaviour<Purchaser>.Instance.CanBuyCharacter(Character.Name);
        var showSpecial = Character.Name == Characters.Instance.DoubleCoinCharacter || Character.Name == Characters.Instance.InstantArrivalCharacter;
        // Special characters never show the regular buy button; an unowned, selected special shows
        // SpecialInfo instead, and Play appears only for an owned, selected character.
        BuyButton.gameObject.SetActive(!owned && canBuy && selected && !showSpecial);
        PlayButton.gameObject.SetActive(owned && selected);
        SpecialBling.gameObject.SetActive(showSpecial);
        var wasActive = SpecialInfo.gameObject.activeSelf;
        SpecialInfo.gameObject.SetActive(!owned && selected && showSpecial);
        // Intro and outro play only when SpecialInfo's active state changes, not on every frame
        // this runs.
        if (!wasActive && SpecialInfo.gameObject.activeSelf)
        {
            SpecialInfo.Play("SpecialMessageIntro");
        }
        if (wasActive && !SpecialInfo.gameObject.activeSelf)
        {
            SpecialInfo.Play("SpecialMessageOutro");
        }
    }
}
