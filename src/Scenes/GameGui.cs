using System.Linq;
using Flux;
using TMPro;
using UnityEngine;

/// <summary>
/// The Game scene's "Gui" root: the GUI camera and every view of GuiViews, with the buttons,
/// texts, tracks, scrolls, animations and sequences their code uses. Views lie in the GUI camera's
/// plane (17.8 x 10 units around its centre) on the "UI" layer, far behind the world's cameras, and
/// start hidden. Buttons sit in rows: y = -3 for dialogs (x -6, -3, 0, 3, 6), the counters at the
/// top corners, a tracked view's buttons 2 units above the point it follows (below it for the
/// selfie tutorial, whose point is high in the zone).
/// </summary>
public static class GameGui
{
	const int UiLayer = 5;
	static readonly Vector2 ButtonSize = new Vector2(2.6f, 1.4f);

	/// <summary>
	/// Switches its track's owner on or off when the sequence reaches it: the menu's sequences swap
	/// the menu and back buttons, as its animations did. The swap comes two frames in, so the tap
	/// that started it still finds its button for the game's input.
	/// </summary>
	class SetActiveEvent : FEvent
	{
		public bool Active;

		protected override void OnTrigger(float timeSinceTrigger)
		{
			Owner.gameObject.SetActive(Active);
		}
	}

	/// <summary>Hides its track's owner, a view, when the sequence reaches it: the achievement message goes.</summary>
	class HideEvent : FEvent
	{
		protected override void OnTrigger(float timeSinceTrigger)
		{
			Owner.GetComponent<GuiView>().HideAnimated();
		}
	}

	public static Gui Build(Camera mainCamera)
	{
		var root = SceneKit.Obj("Gui", null, new Vector3(0, 0, -10000));
		var gui = root.AddComponent<Gui>();
		var views = root.AddComponent<GuiViews>();
		var camera = SceneKit.Obj<Camera>("GuiCamera", root.transform, new Vector3(0, 0, -20));
		camera.orthographic = true;
		camera.orthographicSize = 5;
		camera.farClipPlane = 100;
		camera.cullingMask = 1 << UiLayer;
		camera.clearFlags = CameraClearFlags.Depth;
		camera.depth = 10;
		gui.GuiCamera = camera;
		var t = root.transform;

		views.StartTutorial = StartTutorial(t, "StartTutorial");
		views.StartTutorialAppleTV = StartTutorial(t, "StartTutorialAppleTV");
		views.CharacterSelect = CharacterSelect(t);

		var fuel = views.FuelBar = View<FuelBarView>(t, "FuelBar", 1, false, "NoFuelIntro", "NoFuelLoop");
		fuel.FuelAnimation = Anim(Content(fuel), "Gauge");
		fuel.TimeToDisappear = 1;

		var selfie = views.Selfie = View<SelfieView>(t, "Selfie", 5, true, "IntroCamera");
		var c = Content(selfie);
		selfie.Picture = SceneKit.Art(SceneKit.Obj("Picture", c), new Vector3(8, 4.5f, 0.01f));
		selfie.LeftTopFrame = SceneKit.Obj("LeftTop", c, new Vector3(-4, 2.25f)).transform;
		selfie.LeftBottomFrame = SceneKit.Obj("LeftBottom", c, new Vector3(-4, -2.25f)).transform;
		selfie.RightTopFrame = SceneKit.Obj("RightTop", c, new Vector3(4, 2.25f)).transform;
		selfie.RightBottomFrame = SceneKit.Obj("RightBottom", c, new Vector3(4, -2.25f)).transform;
		selfie.CloseButton = Button(c, "Close", -3, -4);
		selfie.ShareButton = Button(c, "Share", 0, -4);
		selfie.ReplayButton = Button(c, "Replay", 3, -4);

		var selfieCamera = views.SelfieCamera = View<SelfieCameraView>(t, "SelfieCamera", 5, true, "TakePicture");
		selfieCamera.TakePictureButton = Button(Content(selfieCamera), "TakePicture", 7, 0);

		var credit = views.CreditCounter = View<CreditCounterView>(t, "CreditCounter", 1, false, "Count", "TapLoop");
		credit.Button = Button(Content(credit), "Button", -5.5f, 4.2f);
		credit.CreditText = Text(credit.Button.transform, "Credits", "{C}");

		// A template that each selfie zone copies into the world, so it is off and on the world's layer.
		var area = views.SelfieArea = View<SelfieArea>(t, "SelfieArea", 0, false, "Timer", "Tutorial");
		foreach (Transform child in area.transform)
			child.gameObject.SetActive(true);
		SceneKit.Art(SceneKit.Obj("Area", Content(area)), new Vector3(4, 4, 0.01f));
		area.TutorialReference = SceneKit.Obj("TutorialReference", Content(area), new Vector3(0, 2.5f)).transform;

		var adReward = views.AdReward = View<AdRewardView>(t, "AdReward", 2);
		c = Content(adReward);
		adReward.Track = c.gameObject.AddComponent<GuiTrack>();
		adReward.WatchButton = Button(c, "Watch", -1.5f, 2);
		adReward.DismissButton = Button(c, "Dismiss", 1.5f, 2);
		adReward.AmountText = Text(adReward.WatchButton.transform, "Amount", "+{C}");

		var adSuccess = views.AdRewardSuccess = View<AdRewardSuccessView>(t, "AdRewardSuccess", 4, true);
		adSuccess.DismissButton = Button(Content(adSuccess), "Dismiss", 0, -3);
		adSuccess.Text = Text(Content(adSuccess), "Text", "+{C}", 1);

		views.MenuPlatform = MenuPlatform(t);

		var launch = views.LaunchMenu = View<LaunchMenu>(t, "LaunchMenu", 3, true);
		c = Content(launch);
		launch.StandardLaunch = Button(c, "StandardLaunch", -3, -3);
		launch.Close = Button(c, "Close", 3, -3);
		launch.StandardCost = Text(launch.StandardLaunch.transform, "Cost", "{C}");
		launch.StandardTime = Text(c, "Time", "Time", 1);
		launch.CurrentCoins = Text(c, "Coins", "{C}", 3);

		var arrival = views.ArrivalMessage = View<ArrivalMessageView>(t, "ArrivalMessage", 1, false, "Loop", "InfoIntro", "InfoOutro");
		arrival.DismissButton = Button(Content(arrival), "Dismiss", 0, 3);
		arrival.MessageText = Text(arrival.DismissButton.transform, "Message", "Arriving at platform {Platform}");

		var get = views.CharacterGet = View<CharacterGetView>(t, "CharacterGet", 4, true, "Open");
		c = Content(get);
		get.Title = Text(c, "Title", "{Character}", 3.5f);
		get.CharacterContainer = SceneKit.Obj("CharacterContainer", c, new Vector3(0, 0.5f));
		get.Keep = Button(c, "Keep", -3, -4);
		get.Back = Button(c, "Back", 0, -4);
		get.Sell = Button(c, "Sell", 3, -4);
		get.SellText = Text(get.Sell.transform, "SellText", "Sell for {C}");

		views.OnRouteMessage = OnRoute(t);

		var hud = views.ArrivalHUD = View<ArrivalHUDView>(t, "ArrivalHUD", 2);
		hud.Track = Content(hud).gameObject.AddComponent<GuiTrack>();
		hud.Button = Button(Content(hud), "Button", 0, 2);
		hud.TapText = Text(hud.Button.transform, "Tap", "Tap");

		var rate = views.RateUs = View<RateUsView>(t, "RateUs", 2);
		rate.Track = Content(rate).gameObject.AddComponent<GuiTrack>();
		rate.RateButton = Button(Content(rate), "Rate", -1.5f, 2);
		rate.LaterButton = Button(Content(rate), "Later", 1.5f, 2);

		var combo = views.ComboCounter = View<ComboCounterView>(t, "ComboCounter", 1, false, "Count", "BigCount", "HighScoreCount", "AchievementCount");
		combo.Button = Button(Content(combo), "Button", 5.5f, 4.2f);
		combo.ComboText = Text(combo.Button.transform, "Combo", "x{N}");
		combo.CountBar = Anim(Content(combo), "CountBar");

		var supplies = views.SuppliesArrivalMessage = View<SuppliesArrivalMessageView>(t, "SuppliesArrivalMessage", 1, false, "Loop");
		supplies.Track = Content(supplies).gameObject.AddComponent<GuiTrack>();
		Text(Content(supplies), "Text", "Supplies", 2);

		var box = views.SupplyBoxGet = View<SupplyBoxGetView>(t, "SupplyBoxGet", 4, true, "Open", "Loop");
		box.OpenButton = Button(Content(box), "Open", -3, -3);
		box.DismissButton = Button(Content(box), "Dismiss", 3, -3);
		box.Text = Text(Content(box), "Text", "+{C}", 1);

		var processing = views.StoreProcessing = View<StoreProcessingView>(t, "StoreProcessing", 9, true);
		Text(Content(processing), "Text", "...");

		views.SelfieGallery = Gallery(t);

		var landing = views.TutorialLanding = View<TutorialLandingView>(t, "TutorialLanding", 2);
		landing.Close = Button(Content(landing), "Close", 6, -3);
		var fuelTutorial = views.TutorialFuelBar = View<TutorialFuelBarView>(t, "TutorialFuelBar", 2);
		fuelTutorial.Close = Button(Content(fuelTutorial), "Close", 6, -3);
		var selfieTutorial = views.TutorialSelfie = View<TutorialSelfieView>(t, "TutorialSelfie", 2);
		selfieTutorial.Track = Content(selfieTutorial).gameObject.AddComponent<GuiTrack>();
		selfieTutorial.Dismiss = Button(Content(selfieTutorial), "Dismiss", 0, -2);
		views.TutorialTicket = Hint<TutorialTicketView>(t, "TutorialTicket", "Tap the coins for a ticket");
		views.TutorialTicketAppleTV = Hint<TutorialTicketView>(t, "TutorialTicketAppleTV", "Click the coins for a ticket");
		views.ArriveHurryMessage = Hint<TutorialTicketView>(t, "ArriveHurryMessage", "Tap the coins to arrive now");

		var achievement = views.AchievementMessage = View<AchievementMessage>(t, "AchievementMessage", 1);
		achievement.Text = Text(Content(achievement), "Text", "{Text}", 2);
		// Its "Intro" holds the message two seconds, then hides it.
		achievement.transform.Find("Intro").GetComponent<FSequence>().Add<FTrack>(achievement.transform).Add<HideEvent>(120, 121);

		views.Fade = View<GuiView>(t, "Fade", 10, true);
		SceneKit.Art(SceneKit.Obj("Black", Content(views.Fade)), new Vector3(17.8f, 10, 0.01f));

		var offScreen = views.CharacterOffScreen = View<CharacterOffScreenView>(t, "CharacterOffScreen", 1);
		offScreen.Track = Content(offScreen).gameObject.AddComponent<GuiTrack>();
		SceneKit.Art(SceneKit.Obj("Arrow", Content(offScreen)), new Vector3(1, 1, 0.01f));

		var revive = views.ReviveMessage = View<ReviveMessageView>(t, "ReviveMessage", 4, true);
		c = Content(revive);
		revive.Watch = Button(c, "Watch", -3, -3);
		revive.Dismiss = Button(c, "Dismiss", 3, -3);
		revive.Timer = Anim(c, "Timer");
		revive.Combo = Text(c, "Combo", "x{C}", 2);
		revive.BestCombo = Text(c, "BestCombo", "Best x{C}", 1);

		var intro = views.Intro = View<IntroView>(t, "Intro", 1, false, "Tap");
		intro.Title = Text(Content(intro), "Title", "Mars", 2);
		intro.Tap = Text(Content(intro), "Tap", "Tap", -2);

		// Every view, the menu last: the back key goes to the first visible view that handles it.
		views.All = typeof(GuiViews).GetFields().Where(f => typeof(GuiView).IsAssignableFrom(f.FieldType))
			.Select(f => (GuiView)f.GetValue(views)).OrderBy(v => v is MenuPlatform).ToArray();

		Util.ChangeLayer(t, UiLayer);
		Util.ChangeLayer(area.transform, 0);
		area.gameObject.SetActive(false);
		return gui;
	}

	/// <summary>
	/// A hidden view (SceneKit.View) with the named sequences beside "Intro" and "Outro" (those
	/// named "...Loop..." loop); a panel view also gets a screen-sized BoundingBox.
	/// </summary>
	static T View<T>(Transform parent, string name, float zIndex, bool panel = false, params string[] sequences) where T : GuiView
	{
		var view = SceneKit.View<T>(parent, name, false, zIndex);
		foreach (var s in sequences)
			SceneKit.Sequence(view.transform, s, 30, false).Loop = s.Contains("Loop");
		if (panel)
			SceneKit.Obj<BoundingBox>("Panel", view.transform, Vector3.zero, false).transform.localScale = new Vector3(17.8f, 10, 1);
		return view;
	}

	static Transform Content(GuiView view)
	{
		return SceneKit.Content(view);
	}

	static GuiButton Button(Transform parent, string name, float x, float y)
	{
		return SceneKit.Button(parent, name, new Vector3(x, y), ButtonSize);
	}

	static TextMeshPro Text(Transform parent, string name, string template, float y = 0)
	{
		return SceneKit.Text(parent, name, template, new Vector3(0, y));
	}

	/// <summary>An Animation whose clip (1 s) the code samples or plays.</summary>
	static Animation Anim(Transform parent, string name)
	{
		var animation = SceneKit.Obj<Animation>(name, parent);
		animation.clip = new AnimationClip { name = name, length = 1 };
		animation.AddClip(animation.clip, name);
		return animation;
	}

	static T Hint<T>(Transform parent, string name, string text) where T : GuiView
	{
		var view = View<T>(parent, name, 2);
		Text(Content(view), "Text", text, 2);
		return view;
	}

	static void SetActiveOn(GuiView view, string sequence, GameObject on, GameObject off)
	{
		var s = view.transform.Find(sequence).GetComponent<FSequence>();
		s.Add<FTrack>(on.transform).Add<SetActiveEvent>(2, 3).Active = true;
		s.Add<FTrack>(off.transform).Add<SetActiveEvent>(2, 3);
	}

	static StartTutorialView StartTutorial(Transform parent, string name)
	{
		var view = View<StartTutorialView>(parent, name, 2, false, "Timer", "LeftIntro", "LeftOutro", "RightIntro", "RightOutro",
			"TimerIntro", "TimerComplete", "TimerOutro", "Part1Out", "Part2In", "Part2Out", "Part3In");
		view.LeftHint = Anim(Content(view), "LeftHint");
		view.LeftHint.transform.localPosition = new Vector3(-5, -2);
		view.RightHint = Anim(Content(view), "RightHint");
		view.RightHint.transform.localPosition = new Vector3(5, -2);
		Text(Content(view), "Text", "Hold", 2);
		// The drop over platform 2 must reach it under 10 units/s (the raised falling-fast threshold).
		view.LandPlatformOffset = new Vector3(0, 5, 0);
		return view;
	}

	/// <summary>
	/// The carousel: a scroll whose Content holds one model per character, and the item template
	/// that Start copies for each. Close, reset and restore sit in the top row.
	/// </summary>
	static CharacterSelectView CharacterSelect(Transform parent)
	{
		var view = View<CharacterSelectView>(parent, "CharacterSelect", 3, true);
		var c = Content(view);
		view.ResetGame = Button(c, "ResetGame", -5.5f, 4);
		view.RestorePurchases = Button(c, "RestorePurchases", -2.5f, 4);
		view.CountText = Text(c, "Count", "{N}/{T}", 4);
		view.CountText.transform.localPosition = new Vector3(2.5f, 4);
		view.CloseButton = Button(c, "Close", 6, 4);
		view.NotOwnedMaterial = new Material(Shader.Find("Unlit/Color"));
		// Neighbours stay on screen: the centred item at x 0, the next ones at +-6.25.
		view.Separation = 5;

		view.Scroll = SceneKit.Obj<GuiScroll>("Scroll", c);
		view.Scroll.Window = new Bounds(Vector3.zero, new Vector3(17.8f, 6, 1));
		view.Scroll.Content = view.CharactersParent = SceneKit.Obj("Characters", view.Scroll.transform).transform;
		var controller = new RuntimeAnimatorController("Base Layer", "PermanentLoop");
		foreach (var character in Characters.List)
		{
			var model = SceneKit.Obj(character.Name, view.CharactersParent);
			SceneKit.Art(model, Vector3.one).sharedMaterial = new Material(Shader.Find("Unlit/Texture"));
			model.AddComponent<Animator>().runtimeAnimatorController = controller;
		}

		// The template is off; each copy is switched on. Its model goes alone into "Model".
		var item = SceneKit.View<CharacterSelectItemView>(c, "ButtonTemplate", true);
		item.gameObject.SetActive(false);
		view.ButtonTemplate = item.gameObject;
		var ic = Content(item);
		item.Content = SceneKit.Obj("Model", ic).transform;
		item.Title = Text(ic, "Title", "{Character}", 2.6f);
		item.CharacterButton = SceneKit.Button(ic, "Character", new Vector3(0, 1), new Vector2(3, 2.4f));
		var small = new Vector2(2.4f, 0.8f);
		item.PlayButton = SceneKit.Button(ic, "Play", new Vector3(0, -1), small);
		item.BuyButton = SceneKit.Button(ic, "Buy", new Vector3(0, -2), small);
		item.SpecialInfo = SceneKit.View<GuiView>(ic, "SpecialInfo", true);
		foreach (var s in new[] { "SpecialMessageIntro", "SpecialMessageOutro" })
			SceneKit.Sequence(item.SpecialInfo.transform, s, 30);
		item.SpecialBuyButton = SceneKit.Button(Content(item.SpecialInfo), "SpecialBuy", new Vector3(0, -3), small);
		item.SpecialText = Text(Content(item.SpecialInfo), "SpecialText", "Special", -2.5f);
		item.BuyText = new[] { Text(item.BuyButton.transform, "Price", "Buy"), Text(item.SpecialBuyButton.transform, "Price", "Buy") };
		item.SpecialBling = SceneKit.View<GuiView>(ic, "SpecialBling", true);
		foreach (var s in new[] { "LoopBling1", "LoopBling2" })
			SceneKit.Sequence(item.SpecialBling.transform, s, 30).Loop = true;
		return view;
	}

	/// <summary>
	/// The platform menu. AllButtons' positions are the slots the open menu fills in order: slot i
	/// at x -6 + 3 (i % 5), y 2 - 2 (i / 5). The back button starts off; "MenuIntro" swaps it in for
	/// the menu button, "MenuOutro" and "Intro" swap back.
	/// </summary>
	static MenuPlatform MenuPlatform(Transform parent)
	{
		var menu = View<MenuPlatform>(parent, "MenuPlatform", 1, false, "MenuIntro", "MenuOutro");
		var c = Content(menu);
		menu.MenuButton = Button(c, "Menu", -7.5f, -4);
		menu.BackButton = Button(c, "Back", 7.5f, -4);
		menu.BackButton.gameObject.SetActive(false);
		SetActiveOn(menu, "MenuIntro", menu.BackButton.gameObject, menu.MenuButton.gameObject);
		SetActiveOn(menu, "MenuOutro", menu.MenuButton.gameObject, menu.BackButton.gameObject);
		SetActiveOn(menu, "Intro", menu.MenuButton.gameObject, menu.BackButton.gameObject);
		menu.TicketHint = SceneKit.Obj("TicketHint", c, new Vector3(-7, 3), false);

		var names = new[] { "Character", "Ticket", "TicketToGo", "OnRoute", "Selfie", "BackToPlatform", "Achievements",
			"Leaderboard", "GooglePlay", "Sound", "Facebook", "Expand" };
		var b = menu.AllButtons = new GuiButton[names.Length];
		for (int i = 0; i < names.Length; i++)
		{
			var position = new Vector3(-6 + 3 * (i % 5), 2 - 2 * (i / 5));
			b[i] = names[i] == "Sound" ? SceneKit.Button<SoundButton>(c, names[i], position, ButtonSize) : SceneKit.Button(c, names[i], position, ButtonSize);
		}
		menu.CharacterButton = b[0];
		menu.TicketButton = b[1];
		menu.TicketToGoButton = b[2];
		menu.OnRouteButton = b[3];
		menu.SelfieButton = b[4];
		menu.BackToPlatformButton = b[5];
		menu.AchievementsButton = b[6];
		menu.LeaderboardButton = b[7];
		menu.GooglePlayButton = b[8];
		menu.SoundButton = b[9];
		menu.FacebookButton = b[10];
		menu.ExpandButton = b[11];

		menu.CharactersText = Text(b[0].transform, "Count", "{N}/{T}");
		menu.CreditsToGoText = Text(b[2].transform, "CreditsToGo", "{C}", 0.3f);
		menu.ToGoText = Text(b[2].transform, "ToGo", "to go", -0.3f);
		menu.TimerText = Text(b[3].transform, "Timer", "{T}");
		menu.SelfiesText = Text(b[4].transform, "Count", "{N}/{T}");
		menu.BackToText = Text(b[5].transform, "Platform", "{N}");
		menu.AchievementText = Text(b[6].transform, "Count", "{N}/{T}");
		menu.BestScoreText = Text(b[7].transform, "Best", "Best x{R}");
		// The icons sit under one child, so the button's own hiding keeps the one that is off.
		var sound = (SoundButton)b[9];
		var icon = SceneKit.Obj("Icon", sound.transform).transform;
		sound.On = SceneKit.Obj("On", icon);
		sound.Off = SceneKit.Obj("Off", icon, Vector3.zero, false);
		return menu;
	}

	/// <summary>
	/// The en-route screen: a coins-only layout and a coins-or-ad layout, one of them on.
	/// </summary>
	static OnRouteMessageView OnRoute(Transform parent)
	{
		var view = View<OnRouteMessageView>(parent, "OnRouteMessage", 3, true);
		var c = Content(view);
		view.Close = new[] { Button(c, "Close", -6, -3) };
		view.CreditsContainer = SceneKit.Obj("Credits", c);
		view.CreditsOrAdContainer = SceneKit.Obj("CreditsOrAd", c, Vector3.zero, false);
		view.ArriveNowCredits = new[]
		{
			Button(view.CreditsContainer.transform, "ArriveNow", 0, -3),
			Button(view.CreditsOrAdContainer.transform, "ArriveNow", -3, -3),
		};
		view.ArriveNowAd = Button(view.CreditsOrAdContainer.transform, "ArriveNowAd", 3, -3);
		view.ArriveNowText = view.ArriveNowCredits.Select(button =>
		{
			SceneKit.Sequence(button.transform, "Error", 30);
			return Text(button.transform, "Cost", "{C}");
		}).ToArray();
		view.TimerText = Text(c, "Timer", "{Timer}", 2.5f);
		view.CoinsText = Text(c, "Coins", "{C}", 3.5f);
		view.StartShip = SceneKit.Obj("StartShip", c, new Vector3(-5, 1)).transform;
		view.EndShip = SceneKit.Obj("EndShip", c, new Vector3(5, 1)).transform;
		view.CurrentShip = SceneKit.Obj("Ship", c, new Vector3(-5, 1)).transform;
		SceneKit.Art(view.CurrentShip.gameObject, new Vector3(1, 0.5f, 0.01f));
		return view;
	}

	/// <summary>
	/// The gallery: a scroll whose Content holds the item template at its first slot (-6, 1.5);
	/// copies fill two rows from there, column by column. An item's picture reports its visibility.
	/// </summary>
	static SelfieGalleryView Gallery(Transform parent)
	{
		var view = View<SelfieGalleryView>(parent, "SelfieGallery", 3, true);
		var c = Content(view);
		view.Close = Button(c, "Close", 6, 4);
		view.TransparentTexture = new Texture2D(1, 1);
		view.Scroll = SceneKit.Obj<GuiScroll>("Scroll", c);
		view.Scroll.Window = new Bounds(Vector3.zero, new Vector3(17.8f, 8, 1));
		view.Scroll.Content = SceneKit.Obj("Items", view.Scroll.transform).transform;

		var item = view.ItemTemplate = SceneKit.View<SelfieGalleryItemView>(view.Scroll.Content, "ItemTemplate", true);
		item.transform.localPosition = new Vector3(-6, 1.5f);
		var ic = Content(item);
		item.Title = Text(ic, "Title", "Platform {N}", -1.2f);
		item.Content = SceneKit.Obj("Frame", ic).transform;
		item.Content.localScale = new Vector3(2.84f, 1.6f, 1);
		var picture = SceneKit.Obj("Picture", item.Content);
		item.Picture = SceneKit.Art(picture, new Vector3(1, 1, 0.01f));
		picture.AddComponent<SelfieGalleryItemRenderer>();
		item.Button = SceneKit.Button(ic, "Button", Vector3.zero, new Vector2(2.84f, 1.6f));
		item.EmptyBox = ResizeBox(ic, "EmptyBox");
		item.SkippedBox = ResizeBox(ic, "SkippedBox");
		item.PictureBox = ResizeBox(ic, "PictureBox");
		return view;
	}

	static SelfieGalleryResizeItem ResizeBox(Transform parent, string name)
	{
		var box = SceneKit.Obj<SelfieGalleryResizeItem>(name, parent);
		box.EmptyBoxRightBones = new[]
		{
			SceneKit.Obj("RightTop", box.transform, new Vector3(1.42f, 0.8f)).transform,
			SceneKit.Obj("RightBottom", box.transform, new Vector3(1.42f, -0.8f)).transform,
		};
		box.EmptyBoxCenter = SceneKit.Obj("Center", box.transform).transform;
		return box;
	}
}
