using System;
using Rewired;
using TMPro;
using UnityEngine;
using Xunit;

// Control rebinding: the binding panel (RewiredBindingUI, its rows and fields) on the Rewired stand-in's
// InputMapper, ReInput.Reset and UserDataStore.
public class RebindingTests : IDisposable
{
	const int Jump = 0;
	RewiredBindingUI panel;

	// The Rewired editor data: one assignable category with the button action Jump, by default on the keyboard's J.
	static RebindingTests()
	{
		ReInput.mapping.AddActionCategory(new InputCategory { id = 0, descriptiveName = "Gameplay", tag = "Default", userAssignable = true });
		ReInput.mapping.AddAction(new InputAction { id = Jump, name = "Jump", type = InputActionType.Button, descriptiveName = "Jump", categoryId = 0, userAssignable = true });
		ReInput.SetUpPlayers(DefaultMaps);
		// The panel's Update reads the right hand's buttons (none pressed).
		if (PlayerToolHand.rightHand == null || PlayerToolHand.rightHand.handHandler == null)
			TestKit.Make<PlayerToolHand>(h => h.gameObject.AddComponent<NoneHandHandler>(), "RightHand");
	}

	static void DefaultMaps(Player p)
	{
		p.controllers.maps.AddEmptyMap(ControllerType.Keyboard, 0, "Default", "Default");
		p.controllers.maps.GetMap(ControllerType.Keyboard, 0, "Default", "Default").AddElementMap(new ActionElementMap
		{
			actionId = Jump, elementIdentifierId = 'j', elementIdentifierName = "J", elementType = ControllerElementType.Button
		});
	}

	// Each test starts from the default maps with nothing saved.
	public RebindingTests() => ReInput.Reset();

	public void Dispose()
	{
		UnityEngine.Object.Destroy(panel.gameObject);
		EngineLoop.RunFrame();
	}

	static T Part<T>(GameObject parent, string name) where T : Component
	{
		GameObject go = new GameObject(name);
		go.transform.SetParent(parent.transform, false);
		return go.AddComponent<T>();
	}

	// The binding panel as the menu scene holds it, with its row prefabs; its first Update lays out the rows:
	// the gamepad picker, the category header, then Jump's row.
	static RewiredBindingUI MakePanel()
	{
		GameObject row = EngineLoop.CreatePrefab("BindingElement", go =>
		{
			BindingElementField field = Part<BindingElementField>(go, "Field");
			TestKit.Set(field, "textMesh", field.gameObject.AddComponent<TextMeshPro>());
			TestKit.Set(field, "highlights", new HighlightBase[0]);
			TestKit.Set(field, "invertRender", new GameObject("Invert"));
			TestKit.Set(field, "invertRenderParent", Part<GenericHighlight>(go, "InvertBox").gameObject);
			BindingElement element = go.AddComponent<BindingElement>();
			TestKit.Set(element, "fields", new[] { field });
			TestKit.Set(element, "label", Part<TextMeshPro>(go, "Label"));
			TestKit.Set(element, "highlight", go.AddComponent<GenericHighlight>());
		});
		GameObject header = EngineLoop.CreatePrefab("BindingCategoryHeader", go =>
			TestKit.Set(go.AddComponent<BindingCategoryHeader>(), "headerText", go.AddComponent<TextMeshPro>()));
		GameObject picker = EngineLoop.CreatePrefab("BindingElementController", go =>
		{
			BindingElementController c = go.AddComponent<BindingElementController>();
			TestKit.Set(c, "highlights", new HighlightBase[0]);
			TestKit.Set(c, "controllerName", go.AddComponent<TextMeshPro>());
			TestKit.Set(c, "nextArrow", Part<Transform>(go, "Next").gameObject);
			TestKit.Set(c, "prevArrow", Part<Transform>(go, "Prev").gameObject);
		});
		RewiredBindingUI ui = TestKit.Make<RewiredBindingUI>(p =>
		{
			TestKit.Set(p, "elementRoot", Part<Transform>(p.gameObject, "Elements"));
			TestKit.Set(p, "elementsPerPage", 10);
			TestKit.Set(p, "bindingElementPrefab", row);
			TestKit.Set(p, "categoryPrefab", header);
			TestKit.Set(p, "controllerSelectPrefab", picker);
			foreach (string f in new[] { "prevPageArrow", "nextPageArrow", "bindingPopup" })
				TestKit.Set(p, f, new GameObject(f));
			TestKit.Set(p, "quitTextToOverride", Part<TextMeshPro>(p.gameObject, "QuitText"));
			TestKit.Set(p, "rebindText", Part<TextMeshPro>(p.gameObject, "RebindText"));
		});
		EngineLoop.RunFrames(6); // past CanRebind's five frames
		return ui;
	}

	static BindingElementField JumpField(RewiredBindingUI ui) =>
		TestKit.Get<BindingElementField[]>(TestKit.Get<BindingElementBase[]>(ui, "allElements")[2], "fields")[0];

	static string Text(BindingElementField field) => TestKit.Get<TextMeshPro>(field, "textMesh").text;

	// The field is chosen (as a click on it does), its row waits five frames and starts the mappers, then the key is
	// pressed and released on the keyboard (or the button on the given controller).
	static void Rebind(BindingElementField field, int key, Controller controller = null)
	{
		((IExec)field).Execute();
		EngineLoop.RunFrames(7);
		controller = controller ?? ReInput.players.GetPlayer(0).controllers.Keyboard;
		controller.SetButton(key, true);
		EngineLoop.RunFrame();
		controller.SetButton(key, false);
		EngineLoop.RunFrame();
	}

	[Fact]
	public void AKeyPressedWhileAFieldListensBecomesThatActionsBinding()
	{
		panel = MakePanel();
		BindingElementField field = JumpField(panel);
		Assert.Equal("J", Text(field));

		Rebind(field, 'k');

		Assert.Equal("K", Text(field));
		Assert.False(panel.IsBindingMode);
		ControllerMap keyboardMap = panel.player.controllers.maps.GetMap(ControllerType.Keyboard, 0, "Default", "Default");
		ActionElementMap binding = Assert.Single(keyboardMap.ElementMapsWithAction(Jump)); // K took J's place
		Assert.Equal('k', binding.elementIdentifierId);
	}

	// With the second of two gamepads chosen, which has no map for the category yet, the panel makes that gamepad's
	// map and a button pressed on it becomes the action's binding there.
	[Fact]
	public void AButtonOnTheChosenSecondGamepadBecomesTheActionsBinding()
	{
		var pads = new[] { new Joystick("Pad A", Guid.NewGuid()), new Joystick("Pad B", Guid.NewGuid()) };
		foreach (Joystick pad in pads) ReInput.controllers.ConnectJoystick(pad);
		try
		{
			panel = MakePanel();
			panel.SetPrimaryGamepadIndex(1);
			Rebind(JumpField(panel), 3, pads[1]);

			ControllerMap padMap = panel.player.controllers.maps.GetMap(ControllerType.Joystick, pads[1].id, "Default", "Default");
			Assert.NotNull(padMap);
			Assert.Equal(3, Assert.Single(padMap.ElementMapsWithAction(Jump)).elementIdentifierId);
		}
		finally
		{
			foreach (Joystick pad in pads) ReInput.controllers.DisconnectJoystick(pad);
		}
	}

	[Fact]
	public void ResetToDefaultsGivesTheDefaultBindingBack()
	{
		panel = MakePanel();
		BindingElementField field = JumpField(panel);
		((IExecInt)field).Execute(1); // clears the field's binding
		Assert.Equal("", Text(field));

		panel.OnQuitPressed(); // "Reset to Defaults"

		Assert.Equal("J", Text(field));
	}

	[Fact]
	public void ASavedBindingIsThereAfterThePlayersAreSetUpAgain()
	{
		panel = MakePanel();
		Rebind(JumpField(panel), 'k');
		panel.CloseFromRoot(); // saves the changed maps

		ReInput.SetUpPlayers(DefaultMaps); // the next start

		Assert.Equal("K", ReInput.players.GetPlayer(0).controllers.maps.GetFirstElementMapWithAction("Jump", true).elementIdentifierName);
	}
}
