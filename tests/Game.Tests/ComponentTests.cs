/*
 * Builds single components on hand-made GameObjects under EngineTest without booting the game. It
 * drives them with EngineHost frames, scene loads and direct SendMessage calls. Each test sets
 * fields first, often on an inactive object from Inactive so that the component's wake-up code
 * sees them. It then asserts transforms, layout values, light masks or active states.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The components that need the engine and little else, each on a GameObject as a scene holds it.
/// </summary>
public class ComponentTests : EngineTest
{
	/// <summary>
	/// Vector2 arguments convert to Vector3 with z set to 0, so 2D positions are checked here too;
	/// the 1e-3 tolerance absorbs rounding from rotations.
	/// </summary>
	static void Near(Vector3 expected, Vector3 actual)
	{
		Assert.True((expected - actual).magnitude < 1e-3f, "expected " + expected + " got " + actual);
	}

	[Fact]
	public void LookatFacesTargetOnEnableAndEveryLateUpdate()
	{
		var target = Play.Make("Target").transform;
		target.position = new Vector3(0, 0, 10);
		// The target is set while the object is inactive, because the first facing happens as it
		// is enabled.
		var look = Inactive<Lookat>("Eye");
		look.target = target;
		look.gameObject.SetActive(true);
		// A target at (0,0,10) seen from the origin gives a forward of +z.
		Near(Vector3.forward, look.transform.forward);

		target.position = new Vector3(10, 0, 0);
		EngineHost.Frame();
		Near(Vector3.right, look.transform.forward);

		look.useOffset = true;
		look.offset = new Vector3(-10, 10, 0);
		EngineHost.Frame();
		// Adding the offset (-10,10,0) to the target at (10,0,0) gives an aim point of (0,10,0),
		// which is straight up.
		Near(Vector3.up, look.transform.forward);
	}

	[Fact]
	public void UILineSpansItsPointsOrTargets()
	{
		var line = Play.Make("Canvas/Line", typeof(UILine)).GetComponent<UILine>();
		line.points = new[] { new Vector2(0, 0), new Vector2(0, 100) };
		EngineHost.Frame();
		var rect = (RectTransform)line.transform;
		// The points (0,0) and (0,100) give a midpoint of (0,50), a length of 100 and an up axis
		// along +y.
		Near(new Vector2(0, 50), rect.anchoredPosition);
		Assert.Equal(100f, rect.sizeDelta.y, 3);
		Near(Vector3.up, rect.up);

		var a = (RectTransform)Play.Make("Canvas/A").transform;
		var b = (RectTransform)Play.Make("Canvas/B").transform;
		a.anchoredPosition = new Vector2(10, 0);
		b.anchoredPosition = new Vector2(-30, 0);
		line.targets = new[] { a, b };
		EngineHost.Frame();
		// The targets at x 10 and -30 win over the points that are still set: the midpoint is -10,
		// the length 40, and up runs from the first target to the second, which is left.
		Near(new Vector2(-10, 0), rect.anchoredPosition);
		Assert.Equal(40f, rect.sizeDelta.y, 3);
		Near(Vector3.left, rect.up);
	}

	[Fact]
	public void LightCullingClearsAndSetsTheLayerBit()
	{
		var culling = Inactive<LightCulling>("Lights");
		culling.lights = new[] { Play.Make("L1", typeof(Light)).GetComponent<Light>(), Play.Make("L2", typeof(Light)).GetComponent<Light>() };
		culling.gameObject.SetActive(true);

		culling.SetCulling(5, true);
		// Layer 5 clears only bit 5 from the all-ones mask -1, giving ~(1<<5) on every light.
		Assert.All(culling.lights, l => Assert.Equal(~(1 << 5), l.cullingMask));
		culling.SetCulling("Vehicle", true);
		// The name overload looks the layer up, and its bit is cleared on top of bit 5.
		Assert.Equal(~(1 << 5) & ~(1 << LayerMask.NameToLayer("Vehicle")), culling.lights[0].cullingMask);
		culling.SetCulling(5, false);
		culling.SetCulling("Vehicle", false);
		// Turning both layers off sets the bits again and restores -1.
		Assert.All(culling.lights, l => Assert.Equal(-1, l.cullingMask));
	}

	[Fact]
	public void LoadingObjectLivesUntilSceneTwoLoads()
	{
		// Each of the three registered scenes only creates Ground, and the loading object is made
		// in scene 0.
		for (int i = 0; i < 3; i++)
			EngineHost.RegisterScene(i, "Scene" + i, () => Play.Make("Ground"));
		EngineHost.LoadScene(0);
		var loading = Play.Make("Loading", typeof(LoadingObject));

		SceneManager.LoadScene(1);
		EngineHost.Frames(2);
		Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
		// Two frames let each load finish; the object survives the load of scene 1 and is gone
		// after scene 2.
		Assert.True(loading != null);

		SceneManager.LoadScene(2);
		EngineHost.Frames(2);
		Assert.Equal(2, SceneManager.GetActiveScene().buildIndex);
		Assert.True(loading == null);
	}

	[Fact]
	public void LoopStickingVolumePushesOncePerStepOnlyInTheLastVolumeEntered()
	{
		GameObject Volume(string name)
		{
			var go = Play.Make("Loop/" + name, typeof(MeshFilter));
			// The normals sum to (1,2,0), and the expected push is the negative of that direction.
			go.GetComponent<MeshFilter>().mesh.normals = new[] { Vector3.up, Vector3.up, Vector3.right };
			go.AddComponent<LoopStickingVolume>();
			return go;
		}
		var first = Volume("First");
		var second = Volume("Second");
		var body = Play.Make("Car", typeof(Rigidbody)).GetComponent<Rigidbody>();
		var wheel = Play.Make("Car/Body", typeof(BoxCollider));
		// The collider sits on a child of the Rigidbody on the Vehicle layer; the Rock further
		// down stays on the default layer.
		wheel.layer = LayerMask.NameToLayer("Vehicle");
		var collider = wheel.GetComponent<Collider>();
		// This is the expected velocity change from one push: -(1,2,0).normalized × 10000 ×
		// fixedDeltaTime.
		Vector3 push = -new Vector3(1, 2, 0).normalized * 10000 * Time.fixedDeltaTime;

		first.SendMessage("OnTriggerEnter", collider);
		first.SendMessage("OnTriggerStay", collider);
		first.SendMessage("OnTriggerStay", collider);
		// One enter and two stays in the same step add only one push.
		Near(push, body.velocity);

		EngineHost.Frame();
		second.SendMessage("OnTriggerEnter", collider);
		first.SendMessage("OnTriggerStay", collider);
		// After the second volume is entered, a stay from the first adds nothing; the second
		// volume's stay then adds a second push.
		Near(push, body.velocity);
		second.SendMessage("OnTriggerStay", collider);
		Near(push * 2, body.velocity);

		var other = Play.Make("Rock", typeof(BoxCollider)).GetComponent<Collider>();
		EngineHost.Frame();
		// A collider that is not on the Vehicle layer, in a new step, leaves the velocity
		// unchanged.
		second.SendMessage("OnTriggerStay", other);
		Near(push * 2, body.velocity);
	}

	[Fact]
	public void DynamicGridLayoutFillsTheRectWithTheConstraintCount()
	{
		var canvas = Play.Make("Canvas");
		var gridObj = Play.Make("Canvas/Grid");
		for (int i = 0; i < 6; i++)
			Play.Make("Canvas/Grid/Cell" + i);
		((RectTransform)gridObj.transform).sizeDelta = new Vector2(600, 400);
		// The grid is deactivated before the components are added, so their fields are set before
		// they wake.
		gridObj.SetActive(false);
		var grid = gridObj.AddComponent<GridLayoutGroup>();
		var layout = gridObj.AddComponent<DynamicGridLayout>();
		layout.flipOrientation = true;
		layout.landscapeConstraint = GridLayoutGroup.Constraint.FixedColumnCount;
		layout.landscapeCellCount = 3;
		layout.portraitConstraint = GridLayoutGroup.Constraint.FixedRowCount;
		layout.portraitCellCount = 3;
		gridObj.SetActive(true);

		EngineHost.Frame();
		// On the default screen the rect is 600x400 with 3 columns, so 6 cells make 2 rows: 600/3
		// by 400/2 gives 200x200.
		Assert.Equal(new Vector2(200, 200), grid.cellSize);

		// A portrait screen with flipOrientation switches to the portrait constraint of 3 rows.
		// With 2 columns in a 400x600 rect, 400/2 by 600/3 again gives 200x200.
		EngineHost.SetScreen(1080, 1920);
		((RectTransform)gridObj.transform).sizeDelta = new Vector2(400, 600);
		EngineHost.Frame();
		Assert.Equal(GridLayoutGroup.Constraint.FixedRowCount, grid.constraint);
		Assert.Equal(new Vector2(200, 200), grid.cellSize);

		// Fewer elements than columns still fill one row.
		var fewObj = Play.Make("Canvas/Few");
		Play.Make("Canvas/Few/Cell0");
		((RectTransform)fewObj.transform).sizeDelta = new Vector2(600, 400);
		fewObj.SetActive(false);
		var few = fewObj.AddComponent<GridLayoutGroup>();
		few.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
		few.constraintCount = 3;
		fewObj.AddComponent<DynamicGridLayout>();
		fewObj.SetActive(true);
		EngineHost.Frame();
		// The constraint comes from the GridLayoutGroup's own 3 columns; the width is 600/3 = 200
		// and the single row takes the full height of 400.
		Assert.Equal(new Vector2(200, 400), few.cellSize);
	}

	[Fact]
	public void UILayoutGroupTweenMovesPaddingAndSpacingTowardThePreset()
	{
		var go = Play.Make("Canvas/Row", typeof(HorizontalLayoutGroup));
		go.SetActive(false);
		var tween = go.AddComponent<UILayoutGroupTween>();
		tween.from = new UILayoutGroupTween.LayoutGroupTarget { padding = new RectOffset(40, 40, 0, 0), spacing = new Vector2(20, 0) };
		tween.to = new UILayoutGroupTween.LayoutGroupTarget { padding = new RectOffset(0, 0, 0, 0), spacing = new Vector2(0, 0) };
		tween.speed = 100;
		go.SetActive(true);
		var layout = go.GetComponent<HorizontalLayoutGroup>();
		// Enabling does not apply the from preset, whose left padding is 40.
		Assert.Equal(0, layout.padding.left);

		// Play moves the values toward from (spacing 20, left padding 40), and 60 frames reach it
		// exactly; Reverse moves them back toward to.
		tween.Play();
		EngineHost.Frame();
		Assert.Equal(2f, layout.spacing, 3);
		Assert.Equal(1, layout.padding.left);
		EngineHost.Frames(60);
		Assert.Equal(20f, layout.spacing, 3);
		Assert.Equal(40, layout.padding.left);

		tween.Reverse();
		EngineHost.Frames(60);
		Assert.Equal(0f, layout.spacing, 3);
		Assert.Equal(0, layout.padding.right);

		// Padding moved from one side to the other, at under a pixel a frame.
		tween.from.padding = new RectOffset(0, 40, 0, 0);
		tween.Play();
		EngineHost.Frames(60);
		tween.to.padding = new RectOffset(40, 0, 0, 0);
		tween.speed = 10;
		tween.Reverse();
		EngineHost.Frames(300);
		// At speed 10, 300 frames must carry the integer padding from right to left all the way,
		// so the step cannot stall while it moves less than a pixel per frame.
		Assert.Equal(new[] { 40, 0 }, new[] { layout.padding.left, layout.padding.right });
	}

	[Fact]
	public void HighlightElementLiftsAndRestoresElements()
	{
		Play.Make("Canvas/Highlight/Dimmer").SetActive(false);
		Play.Make("Canvas/Highlight", typeof(HighlightElement));
		var row = Play.Make("Canvas/Panel/Row", typeof(HorizontalLayoutGroup));
		Play.Make("Canvas/Panel", typeof(VerticalLayoutGroup));
		var a = Play.Make("Canvas/Panel/Row/A").transform;
		var b = Play.Make("Canvas/Panel/Row/B").transform;
		Play.Make("Canvas/Panel/Row/C");

		// Highlighting b moves it under Highlight, shows the dimmer, and disables the layout
		// groups of its row and of the row's parent.
		HighlightElement.AddElement(b);
		Assert.Equal("Highlight", b.parent.name);
		Assert.True(EngineHost.Find("Canvas/Highlight/Dimmer") != null);
		Assert.False(row.GetComponent<HorizontalLayoutGroup>().enabled);
		Assert.False(row.transform.parent.GetComponent<VerticalLayoutGroup>().enabled);

		HighlightElement.AddElement(a);
		HighlightElement.RemoveElement(b);
		// b returns to its old index of 1, and the dimmer stays because a is still highlighted.
		Assert.Equal(1, b.GetSiblingIndex());
		Assert.True(EngineHost.Find("Canvas/Highlight/Dimmer") != null);
		HighlightElement.RemoveElement(a);
		// The last removal puts a back at index 0, enables the row's layout again and hides the
		// dimmer.
		Assert.Equal(row.transform, a.parent);
		Assert.Equal(0, a.GetSiblingIndex());
		Assert.True(row.GetComponent<HorizontalLayoutGroup>().enabled);
		Assert.True(EngineHost.Find("Canvas/Highlight/Dimmer") == null);
	}

	[Fact]
	public void SettingsManagerKeepsNotificationSettingsAcrossARestart()
	{
		var settings = Play.Make("Settings", typeof(SettingsManager)).GetComponent<SettingsManager>();
		Assert.True(settings.NotificationToasts);
		Assert.True(settings.NotificationModals);
		settings.NotificationToasts = false;

		// Restart keeps the save folder, so the false toasts setting comes back while modals keep
		// their default of true.
		Restart();
		settings = Play.Make("Settings", typeof(SettingsManager)).GetComponent<SettingsManager>();
		Assert.False(settings.NotificationToasts);
		Assert.True(settings.NotificationModals);
	}

	[Fact]
	public void CompassButtonHidesWhileTheServiceIsUnavailable()
	{
		Play.Make("Compass/Counter/Text", typeof(Text));
		var button = Play.Make("Compass", typeof(CompassButton));
		// The button hides itself when made, and after it is reactivated one frame hides it again.
		Assert.False(button.activeSelf);
		button.SetActive(true);
		EngineHost.Frame();
		Assert.False(button.activeSelf);
	}

	[Fact]
	public void SpecialWindowShowsOnlyTheSelectedAbility()
	{
		foreach (string icon in new[] { "Money", "Missiles", "Shield", "LMG", "Armor" })
			Play.Make("Special/" + icon);
		// selectedAbility is static and is set before the window is made; later changes need a
		// frame to show.
		SpecialWindow.selectedAbility = Vehicle.Ability.Shield;
		var window = Play.Make("Special", typeof(SpecialWindow)).transform;
		// GetComponentsInChildren without includeInactive skips hidden icons, so after dropping
		// the root only the shown icon names remain.
		Assert.Equal(new[] { "Shield" }, Array.ConvertAll(Array.FindAll(window.GetComponentsInChildren<Transform>(), t => t != window), t => t.name));

		SpecialWindow.selectedAbility = Vehicle.Ability.None;
		EngineHost.Frame();
		Assert.Empty(Array.FindAll(window.GetComponentsInChildren<Transform>(), t => t != window));
	}

	[Fact]
	public void InfoPopupShowsTheMessageAndHandsOnTheChosenButton()
	{
		var message = Play.Make("Popup/Dialog/Message", typeof(Text)).GetComponent<Text>();
		var ok = Play.Make("Popup/Dialog/Options/Okay", typeof(Button)).GetComponent<Button>();
		var popupObj = Play.Make("Popup", typeof(PopupDialog));
		var popup = popupObj.GetComponent<PopupDialog>();
		// The test wires Okay to Close(1), so 1 is the value the callback should receive.
		ok.onClick.AddListener(() => popup.Close(1));
		popupObj.SetActive(false);

		int result = -1;
		new InfoPopup(popupObj.transform).Show("Saved!", r => result = r);
		Assert.True(popupObj.activeSelf);
		Assert.True(PopupDialog.anInstanceIsActive);
		Assert.Equal("Saved!", message.text);

		Assert.True(EngineHost.Click(ok));
		Assert.Equal(1, result);
		Assert.False(popupObj.activeSelf);
		Assert.False(PopupDialog.anInstanceIsActive);
	}
}
