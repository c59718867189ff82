/*
 * Holds scene references to the game's GUI views and has no behaviour of its own. The views in
 * this document reach each other through Gui.Views members with these names, such as CreditCounter
 * and CharacterSelect.
 */
using UnityEngine;

public class GuiViews : MonoBehaviour
{
    public StartTutorialView StartTutorial;
    /// <summary>
    /// Paired fields such as StartTutorial and StartTutorialAppleTV hold alternative views of the
    /// same type; nothing in this class chooses between them.
    /// </summary>
    public StartTutorialView StartTutorialAppleTV;
    public CharacterSelectView CharacterSelect;
    public FuelBarView FuelBar;
    public SelfieView Selfie;
    public SelfieCameraView SelfieCamera;
    public CreditCounterView CreditCounter;
    public SelfieArea SelfieArea;
    public AdRewardView AdReward;
    public AdRewardSuccessView AdRewardSuccess;
    public MenuPlatform MenuPlatform;
    public LaunchMenu LaunchMenu;
    public ArrivalMessageView ArrivalMessage;
    public CharacterGetView CharacterGet;
    public OnRouteMessageView OnRouteMessage;
    public ArrivalHUDView ArrivalHUD;
    public RateUsView RateUs;
    public ComboCounterView ComboCounter;
    public SuppliesArrivalMessageView SuppliesArrivalMessage;
    public SupplyBoxGetView SupplyBoxGet;
    public StoreProcessingView StoreProcessing;
    public SelfieGalleryView SelfieGallery;
    public TutorialLandingView TutorialLanding;
    public TutorialFuelBarView TutorialFuelBar;
    public TutorialSelfieView TutorialSelfie;
    public TutorialTicketView TutorialTicket;
    public TutorialTicketView TutorialTicketAppleTV;
    public AchievementMessage AchievementMessage;
    public GuiView Fade;
    public CharacterOffScreenView CharacterOffScreen;
    public TutorialTicketView ArriveHurryMessage;
    public ReviveMessageView ReviveMessage;
    public IntroView Intro;

    /// <summary>
    /// Set separately from the named fields above; nothing here keeps the two in step.
    /// </summary>
    public GuiView[] All;
}
