// Stand-in for the engine's scene files: scene "Main Menu".
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UnityPlayer
{
	public static partial class Scenes
	{
		static void MainMenu()
		{
			Make("Command Line Arguments", null, typeof(CommandLineArguments));
			var provider = Make("Provider", null, typeof(TimeProvider), typeof(PlayerProfile), typeof(VelocityService), typeof(FullScreenManager),
				typeof(AudioSource), typeof(CurriculumProvider), typeof(InputProvider));
			provider.tag = "Provider";
			Make("Persistent Provider", null, typeof(BrowserIntermediary)).tag = "PersistentProvider";
			// Its own root: it keeps itself (DontDestroyOnLoad) and a later copy destroys its object.
			Make("Rewards Service", null, typeof(RewardsService));
			var camera = Make("Main Menu Camera", null, typeof(Camera), typeof(AudioListener));
			camera.tag = "MainCamera";
			camera.transform.position = new Vector3(0f, 0f, -10f);
			var rings = Make("RingAnimation", null, typeof(IntroductionSequence), typeof(MenuRingStack));
			rings.tag = "RingAnimation";
			var canvas = Make("Canvas", null, typeof(Canvas), typeof(CanvasScaler)).transform;
			var prefabs = Make("Prefabs", null);
			prefabs.SetActive(false);

			// The menus refer to one another, so all of them are made first.
			var main = Menu<MainMenu>("Main Menu", canvas);
			var authentication = Menu<AuthenticationMenu>("Authentication Menu", canvas);
			var play = Menu<PlayMenu>("Play Menu", canvas);
			var rooms = Menu<RoomResultsMenu>("Room Results Menu", canvas);
			rooms.tag = "RoomResultsMenu";
			var curriculum = Menu<CurriculumMenu>("Curriculum Menu", canvas);
			var review = Menu<ReviewMenu>("Review Menu", canvas);
			review.tag = "ReviewMenu";
			var personalize = Menu<PersonalizeMenu>("Personalize Menu", canvas);
			var appearance = Menu<AppearanceMenu>("Appearance Menu", canvas);
			var powerUps = Menu<PowerUpsMenu>("Power-ups Menu", canvas);
			var controls = Menu<ControlsMenu>("Controls Menu", canvas);
			var modal = Menu<ModalPanel>("Modal Panel", canvas);

			var fullScreenButton = Button("Full Screen Button", canvas, "Full screen", provider.GetComponent<FullScreenManager>().FullScreenButtonPressed);
			provider.GetComponent<FullScreenManager>().Set("fullScreenButtonGameObject", fullScreenButton.gameObject).Set("fullScreenButton", fullScreenButton)
				.Set("defaultWidth", 1280).Set("defaultHeight", 720);

			IntroductionScene(rings, main, authentication);
			MainMenuScene(main, canvas, play, curriculum, personalize, review);
			AuthenticationScene(authentication, main);
			PlayScene(play, canvas, main, rooms);
			RoomResultsScene(rooms, prefabs.transform, play);
			CurriculumScene(curriculum, prefabs.transform);
			ReviewScene(review, prefabs.transform, main.reviewButton);
			PersonalizeScene(personalize, main, appearance, controls, powerUps);
			AppearanceScene(appearance, prefabs.transform, personalize);
			PowerUpsScene(powerUps, personalize);
			ControlsScene(controls, personalize);
			ModalScene(modal);
			Performance(canvas);
		}

		static void IntroductionScene(GameObject rings, MainMenu main, AuthenticationMenu authentication)
		{
			// The ring and branding shaders' properties, as their materials hold them.
			var staticRing = Shaded("Static Ring", rings.transform, new Vector3(5f, 5f, 0.1f), "_FromTex", "_ToTex");
			var dynamicRing = Shaded("Dynamic Ring", rings.transform, new Vector3(5f, 5f, 0.1f), "_FromTex", "_ToTex");
			var glow = Shaded("Glow Plane", rings.transform, new Vector3(120f, 1f, 60f), "_FromColor", "_ToColor");
			var branding = Shaded("Branding Plane", rings.transform, new Vector3(8f, 4.5f, 0.1f), "_FromTex", "_ToTex");
			glow.transform.localPosition = new Vector3(0f, 0f, 1f);
			// Unity's Texture2D has no parameterless constructor because it needs at least a width
			// and a height. Here each ring colour and branding entry is a blank texture made
			// without them.
			rings.GetComponent<IntroductionSequence>().Set("mainMenu", main).Set("authenticationMenu", authentication)
				.Set("ringColorSequence", new[] { new Texture2D(), new Texture2D(), new Texture2D() })
				.Set("ringGlowSequence", new[] { new Color(1f, 0.4f, 0.2f), new Color(0.2f, 1f, 0.4f), new Color(0.3f, 0.6f, 1f) })
				.Set("brandingSequence", new[] { new Texture2D(), new Texture2D() })
				.Set("staticRing", staticRing).Set("dynamicRing", dynamicRing).Set("glowPlane", glow).Set("brandingPlane", branding)
				.Set("fallDuration", 1f).Set("glowTransitionDuration", 0.5f)
				.Set("delayBeforeBranding", 0.5f).Set("brandingImageDuration", 1f).Set("brandingTransitionDuration", 0.5f)
				.Set("unstackedScale", new Vector3(10f, 10f, 0.1f));
			rings.GetComponent<MenuRingStack>().Set("fallDuration", 1f).Set("glowTransitionDuration", 0.5f).Set("slideLeftDuration", 0.5f)
				.Set("slideCenterDuration", 0.5f).Set("stackDuration", 0.5f).Set("fractionOffscreen", 0.8f).Set("marginFromLeft", 0.5f);
		}

		static void MainMenuScene(MainMenu main, Transform canvas, PlayMenu play, CurriculumMenu curriculum, PersonalizeMenu personalize, ReviewMenu review)
		{
			var at = main.transform;
			var signOut = Button("Sign Out Button", at, "Sign out", main.SignOutButtonPressed);
			main.Set("playButton", Collider<ColliderButton>("Play Button", at, Vector3.zero)).Set("playMenu", play)
				.Set("curriculumButton", Collider<StarButton>("Curriculum Button", at, new Vector3(4f, 0f, 0f))).Set("curriculumMenu", curriculum)
				.Set("personalizeButton", Collider<StarButton>("Personalize Button", at, new Vector3(-4f, 0f, 0f))).Set("personalizeMenu", personalize)
				.Set("reviewButton", Collider<StarButton>("Review Button", at, new Vector3(0f, 3.5f, 0f))).Set("reviewMenu", review)
				.Set("glowColor", new Color(0.3f, 0.6f, 1f)).Set("signOutButtonGameObject", signOut.gameObject)
				// By the logo, outside the hub: the main menu shows it from its start.
				.Set("gameNameText", Label("Welcome Text", canvas, string.Empty));
		}

		static void AuthenticationScene(AuthenticationMenu authentication, MainMenu main)
		{
			var at = authentication.transform;
			authentication.Set("mainMenu", main)
				.Set("userNameField", Field("Username", at)).Set("passwordField", Field("Password", at))
				.Set("rememberMeToggle", Toggle("Remember Me Toggle", at, "Remember me on this device"))
				.Set("signInButton", Button("Sign In Button", at, "Sign in", authentication.SignInButtonPressed))
				.Set("passwordReminderButton", Button("Password Reminder Button", at, "Forgot your password?", authentication.PasswordReminderButtonPressed))
				.Set("messageText", Label("Sign In Message", at));
		}

		static void PlayScene(PlayMenu play, Transform canvas, MainMenu main, RoomResultsMenu rooms)
		{
			// The play panel is not under the menu: the menu shows and hides it itself.
			var panel = Ui("Play Panel", canvas);
			panel.SetActive(false);
			var playNow = Button("Play Now Button", panel.transform, "Play now", play.PlayNow);
			play.Set("backButton", Collider<ColliderButton>("Play Back Button", play.transform, new Vector3(0f, -3.5f, 0f))).Set("backMenu", main)
				.Set("searchButton", Collider<StarButton>("Search Rooms Button", play.transform, new Vector3(4f, 0f, 0f))).Set("searchMenu", rooms)
				.Set("glowColor", new Color(0.2f, 1f, 0.4f)).Set("playPanel", panel)
				.Set("playNowButton", playNow).Set("playNowButtonText", playNow.GetComponentInChildren<Text>(true))
				.Set("gameObjectsToDeactivateOnLoad", new[] { panel });
		}

		static void RoomResultsScene(RoomResultsMenu rooms, Transform prefabs, PlayMenu play)
		{
			var panel = Ui("Gamerooms Panel", rooms.transform).transform;
			var filter = Field("RoomFilter", panel);
			filter.onValueChanged.AddListener(text => rooms.FilterResults());
			var create = Button("Create Room Button", panel, "Create a gameroom", play.CreateNewGameRoom);
			play.Set("roomResultsMenuCreateNewGameRoomButtonText", create.GetComponentInChildren<Text>(true));
			Button("Direct Connect Button", panel, "Direct connect", rooms.DisplayDirectConnectDialog);
			var offline = Label("No Internet Text", panel, "No internet connection.");
			offline.gameObject.SetActive(false);

			var dialog = Ui("Join Room Dialog", rooms.transform);
			dialog.SetActive(false);
			var at = dialog.transform;
			var password = Field("RoomPassword", at);
			password.onValueChanged.AddListener(text => rooms.PasswordFieldValueChanged());
			var teams = Ui("Team Picker Panel", at, typeof(ToggleGroup));
			// The join reads a team by its toggle's name: 0 no preference, then Blue, Red, Green, Yellow.
			var teamNames = new[] { "No preference", "Blue", "Red", "Green", "Yellow" };
			for (var i = 0; i < teamNames.Length; i++)
			{
				var team = Toggle(i.ToString(), teams.transform, teamNames[i], teamNames[i] + " Team Label");
				team.isOn = i == 0;
				team.group = teams.GetComponent<ToggleGroup>();
			}
			rooms.Set("gameroomsPanelGameObject", panel.gameObject).Set("noInternetConnectionText", offline.gameObject).Set("createNewGameRoomButton", create)
				.Set("glowColor", new Color(1f, 0.8f, 0.2f))
				.Set("gameroomResultsPanelGameObject", Ui("Gameroom Results Panel", panel)).Set("filterInputField", filter)
				.Set("resultsLabelText", Label("Room Results Label", panel)).Set("gameroomButtonPrefab", GameroomButtonPrefab(prefabs))
				.Set("joinServerDialogPanelGameObject", dialog)
				.Set("directConnectHeadingText", Hidden(Label("Direct Connect Heading", at, "Connect to a gameroom by its address")))
				.Set("ipAddressField", Hidden(Field("RoomAddress", at))).Set("portField", Hidden(Field("RoomPort", at)))
				.Set("serverPasswordHeadlineLabel", Hidden(Label("Room Password Headline", at))).Set("serverPasswordExplanationLabel", Hidden(Label("Room Password Explanation", at)))
				.Set("serverPasswordField", Hidden(password)).Set("serverTeamPickerPanel", Hidden(teams.GetComponent<ToggleGroup>()).gameObject)
				.Set("serverTeamHeadlineLabel", Hidden(Label("Team Headline", at))).Set("serverTeamExplanationLabel", Hidden(Label("Team Explanation", at)))
				.Set("joinServerConnectButton", Button("Join Room Button", at, "Join", rooms.JoinSelectedRoom))
				.Set("joinServerCancelButton", Button("Join Cancel Button", at, "Cancel", rooms.DismissJoinServerDialogPanel))
				// The back arrow while the results show is the search star.
				.Set("backButtonCollider", play.searchButton.GetComponent<SphereCollider>())
				.Set("gameObjectsToDeactivateOnLoad", new[] { panel.gameObject, dialog });
		}

		static GameObject GameroomButtonPrefab(Transform prefabs)
		{
			var prefab = Ui("Gameroom Button", prefabs, typeof(Button), typeof(GameroomButton), typeof(PrefabClick));
			var players = Ui("Player List Panel", prefab.transform);
			players.SetActive(false);
			prefab.GetComponent<GameroomButton>().Set("roomNameText", Label("Room Name", prefab.transform))
				.Set("playerListText", Label("Player List", players.transform)).Set("playerListPanelGameObject", players)
				.Set("protectedImageGameObject", Hidden(Ui("Protected Image", prefab.transform, typeof(Image)).GetComponent<Image>()).gameObject);
			prefab.GetComponent<PrefabClick>().Set("target", prefab.GetComponent<GameroomButton>()).Set("method", "JoinRoom");
			return prefab;
		}

		static void CurriculumScene(CurriculumMenu curriculum, Transform prefabs)
		{
			var panel = Ui("Curriculum Panel", curriculum.transform).transform;
			var radio = Ui("Curriculum Radio Button", prefabs, typeof(Toggle));
			Label("Curriculum Radio Button Label", radio.transform);
			var check = Ui("Curriculum Check Box", prefabs, typeof(Toggle));
			Label("Curriculum Check Box Label", check.transform);
			curriculum.Set("glowColor", new Color(0.6f, 0.3f, 1f))
				.Set("curriculumNotSetMessage", Label("Curriculum Not Set Message", panel, "Choose a subject, level, topic and skills to play.").gameObject)
				.Set("curriculumPanelGameObject", panel.gameObject).Set("curriculumRadioButtonPrefab", radio).Set("curriculumTogglePrefab", check)
				.Set("subjectsContentPanelGameObject", Ui("Subjects", panel, typeof(ToggleGroup))).Set("levelsContentPanelGameObject", Ui("Levels", panel, typeof(ToggleGroup)))
				.Set("topicsContentPanelGameObject", Ui("Topics", panel, typeof(ToggleGroup))).Set("skillsContentPanelGameObject", Ui("Skills", panel))
				.Set("selectAllSkillsButtonGameObject", Button("Select All Skills Button", panel, "Select all", curriculum.ToggleAllSkills).gameObject);
		}

		static void ReviewScene(ReviewMenu review, Transform prefabs, StarButton reviewStar)
		{
			var list = Ui("Report List Panel", review.transform);
			var content = Ui("Report List Content", list.transform);
			var report = Ui("Report Panel", review.transform);
			report.SetActive(false);
			var view = Ui("Report Scroll View", report.transform, typeof(ScrollRect), typeof(ScrollRectSnapper));
			var pages = Ui("Report Content", view.transform);
			view.GetComponent<ScrollRect>().content = pages.GetComponent<RectTransform>();
			var reportButton = Ui("Report Button", prefabs, typeof(Button));
			Label("Report Button Label", reportButton.transform);
			review.Set("reviewButton", reviewStar).Set("glowColor", new Color(1f, 0.3f, 0.6f))
				.Set("pooledQuestionReportPresenterPanelParent", Ui("Pooled Question Reports", review.transform).transform)
				.Set("reportButtonPrefab", reportButton).Set("reportListPanelGameObject", list).Set("reportListContentPanelGameObject", content)
				.Set("noReportsTextGameObject", Label("No Reports Text", content.transform, "No saved game reports yet.").gameObject)
				.Set("reportPanelGameObject", report).Set("reportContentPanelGameObject", pages)
				.Set("questionReportPresenterPrefab", QuestionReportPresenterPrefab(prefabs)).Set("reportSummaryPrefab", ReportSummaryPrefab(prefabs))
				.Set("scrollRectSnapper", view.GetComponent<ScrollRectSnapper>())
				.Set("leftChevronGameObject", Button("Previous Page Button", report.transform, "<", review.LeftChevronPressed).gameObject)
				.Set("rightChevronGameObject", Button("Next Page Button", report.transform, ">", review.RightChevronPressed).gameObject)
				// While a report shows, the review star (the back arrow) gives way to closing the report.
				.Set("reviewButtonGameObject", reviewStar.gameObject);
			Button("Close Report Button", report.transform, "Back to the reports", review.UnloadGameReport);
		}

		static GameObject QuestionReportPresenterPrefab(Transform prefabs)
		{
			var prefab = Ui("Question Report Presenter", prefabs, typeof(QuestionReportPresenter));
			var at = prefab.transform;
			var journal = Ui("Journal Display", at);
			journal.SetActive(false);
			var page = Ui("Journal Page", prefabs, typeof(RawImage));
			prefab.GetComponent<QuestionReportPresenter>().Set("questionImage", Ui("Question Image", at, typeof(RawImage)).GetComponent<RawImage>())
				.Set("answerImages", Enumerable.Range(1, 4).Select(i => Ui("Answer Image " + i, at, typeof(RawImage)).GetComponent<RawImage>()).ToArray())
				.Set("journalDisplayGameObject", journal).Set("journalPagePrefab", page).Set("journalPageParent", Ui("Journal Pages", journal.transform))
				.Set("pageCountText", Label("Journal Page Count", journal.transform))
				.Set("leftChevron", Ui("Journal Previous Page", journal.transform)).Set("rightChevron", Ui("Journal Next Page", journal.transform));
			PrefabButton("Question Help Button", at, "Help", prefab.GetComponent<QuestionReportPresenter>(), "HelpButtonPressed");
			PrefabButton("Journal Close Button", journal.transform, "Close", prefab.GetComponent<QuestionReportPresenter>(), "HelpCloseButtonPressed");
			return prefab;
		}

		static GameObject ReportSummaryPrefab(Transform prefabs)
		{
			var prefab = Ui("Report Summary", prefabs, typeof(ReportSummary));
			var at = prefab.transform;
			var delete = PrefabButton("Delete Report Button", at, "Delete this game report", prefab.GetComponent<ReportSummary>(), "RemoveSelectedGameReport");
			prefab.GetComponent<ReportSummary>().Set("questionsAnswered", Label("Questions Answered", at)).Set("correctAnswers", Label("Correct Answers", at))
				.Set("incorrectAnswers", Label("Incorrect Answers", at)).Set("percentCorrect", Label("Percent Correct", at)).Set("totalScore", Label("Total Score", at))
				.Set("swipeToReviewTextGameObject", Label("Swipe To Review Text", at, "Swipe to review the questions you missed.").gameObject)
				.Set("rankTexts", Enumerable.Range(1, 4).Select(i => Label("Rank " + i, at)).ToArray())
				.Set("gameNameTexts", Enumerable.Range(1, 4).Select(i => Label("Racer " + i, at)).ToArray())
				.Set("scoreTexts", Enumerable.Range(1, 4).Select(i => Label("Score " + i, at)).ToArray())
				.Set("reportInformation", Label("Report Information", at))
				.Set("deleteThisReportButton", delete).Set("deleteThisReportText", delete.GetComponentInChildren<Text>(true));
			return prefab;
		}

		static void PersonalizeScene(PersonalizeMenu personalize, MainMenu main, AppearanceMenu appearance, ControlsMenu controls, PowerUpsMenu powerUps)
		{
			var at = personalize.transform;
			personalize.Set("backButton", Collider<ColliderButton>("Personalize Back Button", at, Vector3.zero)).Set("backMenu", main)
				.Set("appearanceButton", Collider<StarButton>("Appearance Button", at, new Vector3(4f, 0f, 0f))).Set("appearanceMenu", appearance)
				.Set("controlsButton", Collider<StarButton>("Controls Button", at, new Vector3(0f, 3.5f, 0f))).Set("controlsMenu", controls)
				.Set("powerUpsButton", Collider<StarButton>("Power-ups Button", at, new Vector3(-4f, 0f, 0f))).Set("powerUpsMenu", powerUps)
				.Set("glowColor", new Color(1f, 0.5f, 0.1f));
		}

		static void AppearanceScene(AppearanceMenu appearance, Transform prefabs, PersonalizeMenu personalize)
		{
			// The menu stays active from the start (its Awake doesn't hide it): its avatar panel starts hidden.
			var avatar = Ui("Avatar Panel", appearance.transform);
			avatar.SetActive(false);
			var at = avatar.transform;
			appearance.Set("backMenu", personalize).Set("glowColor", new Color(0.2f, 0.9f, 0.9f))
				.Set("avatarPanel", avatar).Set("portraitPanel", Hidden(Ui("Portrait Panel", at))).Set("suitPanel", Hidden(Ui("Suit Panel", at)))
				.Set("loadingAvatarTextGameObject", Hidden(Label("Loading Avatar Text", at, "Loading your avatar...").gameObject))
				.Set("showCategoriesButton", Button("Show Categories Button", at, "Change avatar", appearance.ShowCategoriesButtonPressed))
				.Set("toShowCategoriesText", Label("Show Categories Text", at))
				.Set("backButtonCollider", personalize.appearanceButton.GetComponent<SphereCollider>())
				.Set("rewardCategoryColors", new[] { new Color(0.3f, 0.6f, 1f), new Color(1f, 0.4f, 0.7f), new Color(1f, 0.8f, 0.2f), new Color(0.4f, 1f, 0.5f) })
				.Set("warningTextColor", new Color(1f, 0.2f, 0.2f));

			var categories = Hidden(Ui("Categories Panel", at));
			appearance.Set("categoriesPanel", categories);
			foreach (var category in new[] { "Preset", "Head", "Hair", "Eyes", "Nose", "Mouth", "Ears", "Shirt", "Pattern", "Extras", "Suit", "Cancel" })
			{
				// The menu tells the categories apart by the pressed button's name.
				var button = Button(category + " Button", categories.transform, category, null);
				button.onClick.AddListener(() => appearance.CategoryButtonPressed(button.gameObject));
			}
			foreach (var category in new[] { "Preset", "Head", "Hair", "Eye", "Nose", "Mouth", "Ear", "Shirt", "Pattern", "Extra", "Suit" })
			{
				var panel = Hidden(Ui(category + " Select Panel", at));
				var view = Ui(category + " Scroll View", panel.transform, typeof(ScrollRect), typeof(ScrollRectSnapper));
				var content = Ui(category + " Content", view.transform, typeof(ToggleGroup));
				view.GetComponent<ScrollRect>().content = content.GetComponent<RectTransform>();
				var field = char.ToLowerInvariant(category[0]) + category.Substring(1);
				appearance.Set(field + "SelectPanel", panel).Set(field + "ContentPanel", content).Set(field + "ToggleGroup", content.GetComponent<ToggleGroup>());
			}
			appearance.Set("eyeColorPickerPanel", Hidden(Ui("Eye Color Picker", at))).Set("hairColorPickerPanel", Hidden(Ui("Hair Color Picker", at)))
				.Set("skinColorPickerPanels", new[] { Hidden(Ui("Skin Color Picker 1", at)), Hidden(Ui("Skin Color Picker 2", at)) });

			var save = Hidden(Ui("Save Revert Panel", at));
			var saveBuy = Button("Save Buy Button", save.transform, "Save", appearance.SaveBuyButtonPressed);
			Button("Revert Avatar Button", save.transform, "Revert", appearance.RevertAvatarButtonPressed);
			var cart = Hidden(Ui("Cart Panel", at));
			Button("Hide Cart Button", cart.transform, "Close", appearance.HideCart);
			appearance.Set("saveRevertButtonPanel", save).Set("saveBuyButton", saveBuy).Set("saveBuyButtonText", saveBuy.GetComponentInChildren<Text>(true))
				.Set("showCartButton", Button("Show Cart Button", save.transform, "Cart", appearance.ShowCart))
				.Set("cartTotalText", new[] { Label("Cart Total", save.transform) }).Set("availableTokensText", new[] { Label("Tokens Available", save.transform) })
				.Set("cartInfoImageGameObject", Hidden(Ui("Cart Info Image", save.transform, typeof(Image)))).Set("cartPanelGameObject", cart)
				.Set("cartItemParent", Ui("Cart Items", cart.transform).transform).Set("cartItemPrefab", CartItemPrefab(prefabs))
				.Set("rewardTogglePrefab", RewardTogglePrefab(prefabs))
				.Set("pooledCartItemParent", Ui("Pooled Cart Items", appearance.transform).transform)
				.Set("pooledRewardToggleParent", Ui("Pooled Reward Toggles", appearance.transform).transform)
				.Set("pooledPortraitImageParent", Ui("Pooled Portrait Images", appearance.transform).transform)
				.Set("pooledSuitImageParent", Ui("Pooled Suit Images", appearance.transform).transform);

			var simple = Hidden(Ui("Simple Profile Panel", at));
			var edit = Hidden(Ui("Edit Profile Panel", at));
			var fields = new[] { "GameName", "Email", "OldPassword", "NewPassword", "VerifyPassword" }
				.Select(name => Field(name, edit.transform)).ToArray();
			foreach (var field in fields)
				field.onValueChanged.AddListener(text => appearance.SetSaveProfileState());
			var saveProfile = Button("Save Profile Button", edit.transform, "Save", appearance.SaveProfileButtonPressed);
			saveProfile.interactable = false;
			appearance.Set("simpleProfilePanel", simple).Set("editProfilePanel", edit)
				.Set("displayGameNameText", Label("Profile Game Name", simple.transform))
				.Set("editProfileButton", Button("Edit Profile Button", simple.transform, "Edit profile", appearance.EditProfileButtonPressed))
				.Set("gameNameField", fields[0]).Set("emailField", fields[1]).Set("oldPasswordField", fields[2]).Set("newPasswordField", fields[3])
				.Set("verifyPasswordField", fields[4]).Set("profileSaveButton", saveProfile)
				.Set("profileCancelButton", Button("Cancel Profile Button", edit.transform, "Cancel", appearance.CancelProfileButtonPressed));
		}

		static GameObject RewardTogglePrefab(Transform prefabs)
		{
			var prefab = Ui("Reward Toggle", prefabs, typeof(Toggle), typeof(RewardAssetToggle));
			var label = Ui("Reward Label Panel", prefab.transform, typeof(Image));
			Label("Reward Label", label.transform);
			prefab.GetComponent<RewardAssetToggle>().Set("thumbnail", Ui("Thumbnail", prefab.transform, typeof(Image)).GetComponent<Image>())
				.Set("panelRectTransform", label.GetComponent<RectTransform>());
			return prefab;
		}

		static GameObject CartItemPrefab(Transform prefabs)
		{
			var prefab = Ui("Cart Item", prefabs, typeof(RewardsCartItem));
			var at = prefab.transform;
			prefab.GetComponent<RewardsCartItem>().Set("rewardImage", Ui("Cart Item Image", at, typeof(Image)).GetComponent<Image>())
				.Set("nameText", Label("Cart Item Name", at)).Set("categoryColorText", Label("Cart Item Color", at)).Set("priceText", Label("Cart Item Price", at));
			return prefab;
		}

		static void PowerUpsScene(PowerUpsMenu powerUps, PersonalizeMenu personalize)
		{
			var panel = Ui("Power-ups Panel", powerUps.transform).transform;
			powerUps.Set("backMenu", personalize).Set("powerUpPanelGameObject", panel.gameObject).Set("glowColor", new Color(1f, 0.9f, 0.3f))
				.Set("tokensAvailable", new[] { Label("Power-ups Token Balance", panel) })
				.Set("leftToggleGroup", Ui("Left Slot Group", panel, typeof(ToggleGroup)).GetComponent<ToggleGroup>())
				.Set("rightToggleGroup", Ui("Right Slot Group", panel, typeof(ToggleGroup)).GetComponent<ToggleGroup>());
			var colors = new[] { new Color(0.2f, 0.6f, 1f), new Color(0.6f, 0.6f, 0.6f), new Color(0.4f, 0.9f, 1f), new Color(1f, 0.3f, 0.3f), new Color(1f, 0.8f, 0.2f) };
			var names = new[] { "Boost Pad", "Cloak", "Freeze Trap", "Repel", "Shield" };
			for (var i = 0; i < names.Length; i++)
			{
				// The menu wires these itself; it names its fields after the power-up (boostPad...).
				var field = char.ToLowerInvariant(names[i][0]) + names[i].Substring(1).Replace(" ", string.Empty);
				var buy = Button("Buy " + names[i] + " Button", panel, names[i] == "Repel" ? "Buy for 25 tokens" : "Buy for 10 tokens", null);
				powerUps.Set(field + "ButtonText", buy.GetComponentInChildren<Text>(true)).Set(field + "BuyButton", buy)
					.Set(field + "sAlreadyOwned", Label(names[i] + "s Owned", panel, "0"))
					.Set(field + "LeftSlotToggle", Toggle(names[i] + " Left Slot Toggle", panel, "Assign left"))
					.Set(field + "RightSlotToggle", Toggle(names[i] + " Right Slot Toggle", panel, "Assign right"))
					.Set(field + "Color", colors[i]);
			}
		}

		static void ControlsScene(ControlsMenu controls, PersonalizeMenu personalize)
		{
			var panel = Ui("Controls Panel", controls.transform).transform;
			var schemes = Ui("Control Scheme Group", panel, typeof(ToggleGroup)).GetComponent<ToggleGroup>();
			// The menu finds the scheme toggles by these names.
			var toggles = new[] { "Control_Toggle_MouseControl_Standard", "Control_Toggle_MouseControl_Inverted", "Control_Toggle_ThumbControls", "Control_Toggle_TiltControls" }
				.Zip(new[] { "Mouse and keyboard", "Mouse and keyboard, inverted look", "Slide and tap", "Tilt and turn" }, (name, caption) => Toggle(name, panel, caption))
				.ToArray();
			foreach (var toggle in toggles)
			{
				toggle.group = schemes;
				toggle.onValueChanged.AddListener(on => controls.EvaluateSelectedControlScheme());
			}
			var music = Ui("Music Volume Slider", panel, typeof(Slider)).GetComponent<Slider>();
			music.onValueChanged.AddListener(volume => controls.MusicSliderValueChanged());
			var thirdPerson = Toggle("Third Person Camera Toggle", panel, "Third-person camera");
			thirdPerson.onValueChanged.AddListener(on => controls.UseThirdPersonCameraTogglePressed());
			Make("Input Prefs Panel", panel, typeof(InputPrefsPanel));
			controls.Set("backMenu", personalize).Set("glowColor", new Color(0.5f, 1f, 0.3f)).Set("controlsPanelGameObject", panel.gameObject)
				.Set("standardMouseToggleObject", toggles[0].gameObject).Set("invertedMouseToggleObject", toggles[1].gameObject)
				.Set("thumbControlsToggleObject", toggles[2].gameObject).Set("tiltControlsToggleObject", toggles[3].gameObject)
				.Set("musicSliderControl", music).Set("gameSliderControl", Ui("Game Volume Slider", panel, typeof(Slider)).GetComponent<Slider>())
				.Set("thirdPersonCameraToggle", thirdPerson);
		}

		static void ModalScene(ModalPanel modal)
		{
			var background = Ui("Modal Background", modal.transform, typeof(Image));
			background.SetActive(false);
			var dialog = Ui("Modal Dialog", background.transform).transform;
			var cancel = Button("Modal Cancel Button", dialog, "Cancel", null);
			var ok = Button("Modal Default Button", dialog, "OK", null);
			var primary = Field("ModalInput", dialog);
			var secondary = Field("ModalSecondInput", dialog);
			modal.Set("modalPanelObject", background).Set("modalDialogPanelGameObject", dialog.gameObject)
				.Set("iconImage", Ui("Modal Icon", dialog, typeof(Image)).GetComponent<Image>())
				.Set("headingText", Label("Modal Heading", dialog)).Set("bodyText", Label("Modal Body", dialog))
				.Set("primaryInputField", primary).Set("primaryInputFieldPlaceholderText", Label("Modal Primary Placeholder", primary.transform))
				.Set("secondaryInputField", secondary).Set("secondaryInputFieldPlaceholderText", Label("Modal Secondary Placeholder", secondary.transform))
				.Set("cancelButton", cancel).Set("cancelButtonCaptionText", cancel.GetComponentInChildren<Text>(true))
				.Set("defaultButton", ok).Set("defaultButtonCaptionText", ok.GetComponentInChildren<Text>(true));
		}

		// ---- The pieces the menus are made of ----

		/// <summary>A menu's object (under the canvas) with its component.</summary>
		static T Menu<T>(string name, Transform canvas) where T : Component
		{
			return Ui(name, canvas, typeof(T)).GetComponent<T>();
		}

		/// <summary>A UI object: a RectTransform and these components.</summary>
		static GameObject Ui(string name, Transform parent, params Type[] components)
		{
			return Make(name, parent, new[] { typeof(RectTransform) }.Concat(components).ToArray());
		}

		/// <summary>A button with its caption ("NAME Label"), wired to its menu's method as the scene does.</summary>
		static Button Button(string name, Transform parent, string caption, UnityAction click)
		{
			var button = Ui(name, parent, typeof(Button)).GetComponent<Button>();
			Label(name + " Label", button.transform, caption);
			if (click != null)
				button.onClick.AddListener(click);
			return button;
		}

		/// <summary>A button of a prefab: each copy calls that method of its own component (PrefabClick).</summary>
		static Button PrefabButton(string name, Transform parent, string caption, Component target, string method)
		{
			var button = Button(name, parent, caption, null);
			button.gameObject.AddComponent<PrefabClick>().Set("target", target).Set("method", method);
			return button;
		}

		static Toggle Toggle(string name, Transform parent, string caption, string labelName = null)
		{
			var toggle = Ui(name, parent, typeof(Toggle)).GetComponent<Toggle>();
			Label(labelName ?? name + " Label", toggle.transform, caption);
			return toggle;
		}

		/// <summary>An input field, named in one word (the player's "type NAME TEXT").</summary>
		static InputField Field(string name, Transform parent)
		{
			return Ui(name, parent, typeof(InputField)).GetComponent<InputField>();
		}

		/// <summary>A button in the 3D menu, pressed through the camera: a sphere the mouse points at.</summary>
		static T Collider<T>(string name, Transform parent, Vector3 position) where T : ColliderButton
		{
			var button = Make(name, parent, typeof(SphereCollider), typeof(T));
			button.GetComponent<SphereCollider>().radius = 0.75f;
			button.transform.localPosition = position;
			return button.GetComponent<T>();
		}

		/// <summary>A ring or plane of the introduction, with its material's shader properties.</summary>
		static GameObject Shaded(string name, Transform parent, Vector3 scale, string from, string to)
		{
			var shaded = Make(name, parent, typeof(Renderer));
			// Unity's Material has no parameterless constructor, since a material is made from a
			// shader or copied from another material. Here a bare material only holds the
			// properties set next.
			var material = new Material();
			material.SetFloat("_Transition", 0f);
			if (from == "_FromColor")
			{
				material.SetColor(from, Color.clear);
				material.SetColor(to, Color.clear);
			}
			else
			{
				material.SetTexture(from, null);
				material.SetTexture(to, null);
			}
			shaded.GetComponent<Renderer>().sharedMaterial = material;
			shaded.transform.localScale = scale;
			return shaded;
		}

		static T Hidden<T>(T thing) where T : UnityEngine.Object
		{
			(thing as GameObject ?? (thing as Component).gameObject).SetActive(false);
			return thing;
		}
	}

	/// <summary>A listener that the scene holds on a prefab's button: Instantiate copies it, so each copy's button calls its own target.</summary>
	sealed class PrefabClick : MonoBehaviour
	{
		public Component target = null;
		public string method = null;

		void Awake()
		{
			// Listeners added by AddListener are not serialized, so Unity's Instantiate would not
			// carry ones added to the prefab over to a copy, unlike listeners set in the
			// Inspector. Adding this one in Awake gives each copy its own. Awake does not run
			// while the object is inactive, as it is under the inactive Prefabs root, so the
			// prefab itself gets none. CreateDelegate throws if target is null or has no method of
			// that name taking no arguments.
			GetComponent<Button>().onClick.AddListener((UnityAction)Delegate.CreateDelegate(typeof(UnityAction), target, method));
		}
	}
}
