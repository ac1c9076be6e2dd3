/*
 * Turns Rewired bindings of player 0 into displayable glyphs: a sprite taken from TextMeshPro
 * sprite assets in glyphs, an inline sprite tag, or the bound element's name in brackets as a text
 * fallback. GetActiveController chooses which controller to describe, GetControllerEntry matches a
 * joystick's hardware GUID to its glyph set, and SetDpadGlyph, SetGlyphSpriteOrStringFromAction
 * and GetGlyphString build the output from those two. Awake stores the static instance that hint
 * managers call.
 */
using Rewired;
using Rewired.Data.Mapping;
using Rewired.Joysticks;
using TMPro;
using UnityEngine;

public class RewiredControlGlyphsManager : MonoBehaviour
{
	[SerializeField]
	public ControlGlyphs glyphs;

	/// <summary>
	/// Fallback text wrappers by device type, so a keyboard binding named Space reads "[Space]", a
	/// mouse binding "(Space)" and a joystick binding "&lt;Space&gt;".
	/// </summary>
	protected static string keyboardFormatString = "[{0}]";
	protected static string mouseFormatString = "({0})";
	protected static string joystickFormatString = "<{0}>";

	[Tooltip("Force the glyphs to be from a specific controller for testing")]
	[SerializeField]
	protected HardwareJoystickMap joystickOverride;

	public static RewiredControlGlyphsManager instance;

	void Awake()
	{
		instance = this;
	}

	/// <summary>
	/// Uses the last active controller; with none yet, it takes the first joystick or else the
	/// keyboard, and a mouse is swapped for the keyboard so keyboard and mouse players see keyboard
	/// glyphs.
	/// </summary>
	public static Controller GetActiveController(Player p)
	{
		Controller c = p.controllers.GetLastActiveController();
		if (c == null)
		{
			//try and pick one reasonable?
			if (p.controllers.joystickCount > 0)
				c = p.controllers.Joysticks[0];
			else
				c = p.controllers.Keyboard;
		}
		else if (c.type == ControllerType.Mouse)
			c = p.controllers.Keyboard;
		return c;
	}

	/// <summary>
	/// Returns the entry whose joystick GUID matches; an unknown GUID falls back to the first
	/// entry, so an unlisted pad shows the first entry's glyphs. Returns null when glyphs is
	/// unassigned, the GUID is empty or the list is empty.
	/// </summary>
	public ControlGlyphs.ControllerEntry GetControllerEntry(System.Guid guid)
	{
		if (glyphs == null || guid == System.Guid.Empty)
			return null;

		for (int i = 0; i < glyphs.controllers.Length; i++)
		{
			if (guid == glyphs.controllers[i].joystick.Guid)
			{
				return glyphs.controllers[i];
			}
		}

		return (glyphs.controllers.Length > 0) ? glyphs.controllers[0] : null;
	}

	/// <summary>
	/// Joysticks use their entry's dpadGlyphId and keyboard or mouse use arrowsGlyphId; a negative
	/// id or missing asset hides the renderer instead of leaving a stale sprite.
	/// </summary>
	public void SetDpadGlyph(SpriteRenderer sprite)
	{
		if (glyphs == null)
		{
			sprite.enabled = false;
			return;
		}

		Player p = ReInput.players.GetPlayer(0);
		Controller c = GetActiveController(p);

		if (c.type == ControllerType.Joystick)
		{
			var entry = GetControllerEntry(c.hardwareTypeGuid);
			if (entry == null || entry.spriteAsset == null || entry.dpadGlyphId < 0)
				sprite.enabled = false;
			else
			{
				var spriteInfo = entry.spriteAsset.spriteInfoList[entry.dpadGlyphId];
				sprite.sprite = spriteInfo.sprite;
				sprite.enabled = true;
			}
		}
		else if (glyphs.keyboardAndMouseSpriteAsset != null)
		{
			int glyphId = glyphs.arrowsGlyphId;
			if (glyphId >= 0)
			{
				var spriteInfo = glyphs.keyboardAndMouseSpriteAsset.spriteInfoList[glyphId];
				sprite.sprite = spriteInfo.sprite;
				sprite.enabled = true;
			}
			else
				sprite.enabled = false;
		}
		else
		{
			sprite.enabled = false;
		}
	}

	/// <summary>
	/// Binding lookup order is the active controller, then the other half of keyboard and mouse,
	/// then any controller. Returns false after hiding both outputs when nothing is bound, true
	/// once a sprite or some text has been set.
	/// </summary>
	public bool SetGlyphSpriteOrStringFromAction(string action, SpriteRenderer sprite, TMP_Text text, bool overlay = false)
	{
		Player p = ReInput.players.GetPlayer(0);
		Controller activeController = GetActiveController(p);

		ActionElementMap aem = p.controllers.maps.GetFirstElementMapWithAction(activeController, action, true);

		//try keyboard or mouse if we did not find a match
		if (aem == null)
		{
			if (activeController.type == ControllerType.Mouse && p.controllers.hasKeyboard)
				aem = p.controllers.maps.GetFirstElementMapWithAction(p.controllers.Keyboard, action, true);
			else if (activeController.type == ControllerType.Keyboard && p.controllers.hasMouse)
				aem = p.controllers.maps.GetFirstElementMapWithAction(p.controllers.Mouse, action, true);

			if (aem == null)
				aem = p.controllers.maps.GetFirstElementMapWithAction(action, true);

			if (aem == null)
			{
				if (sprite != null)
					sprite.enabled = false;
				if (text != null)
					text.enabled = false;
				return false;
			}
		}

		if (glyphs != null)
		{
			TMP_SpriteAsset spriteAsset = null;
			ControlGlyphs.GlyphEntry glyphEntry = null;

			// For a joystick, requesting overlay replaces the normal asset with the overlay asset
			// even when that one is unassigned, which then leads to the text fallback.
			if (aem.controllerMap.controllerType == ControllerType.Joystick)
			{
				ControlGlyphs.ControllerEntry controller = GetControllerEntry(aem.controllerMap.hardwareGuid);
				spriteAsset = (controller != null) ? controller.spriteAsset : null;

				if (overlay && controller != null)
					spriteAsset = controller.spriteAssetOverlay;

				if (spriteAsset != null)
				{
					for (int i = 0; i < controller.glyphs.Length; i++)
					{
						if (controller.glyphs[i].elementIdentifierId == aem.elementIdentifierId)
						{
							glyphEntry = controller.glyphs[i];
							break;
						}
					}
				}
			}
			else if (aem.controllerMap.controllerType == ControllerType.Mouse)
			{
				spriteAsset = glyphs.keyboardAndMouseSpriteAsset;

				if (overlay)
					spriteAsset = glyphs.keyboardAndMouseSpriteAssetOverlay;

				if (spriteAsset != null)
				{
					for (int i = 0; i < glyphs.mouseGlyphs.Length; i++)
					{
						if (glyphs.mouseGlyphs[i].elementIdentifierId == aem.elementIdentifierId)
						{
							glyphEntry = glyphs.mouseGlyphs[i];
							break;
						}
					}
				}
			}

			// A glyphId of -1 marks an element without a glyph. When a sprite renderer is given it
			// wins and the text is hidden; only a text-only caller gets the inline sprite tag.
			if (spriteAsset != null && glyphEntry != null && glyphEntry.glyphId != -1)
			{
				if (sprite != null)
				{
					TMP_Sprite spriteInfo = spriteAsset.spriteInfoList[glyphEntry.glyphId];
					sprite.sprite = spriteInfo.sprite;
					sprite.enabled = true;

					if (text != null)
						text.enabled = false;
				}
				else if (text != null)
				{
					//use the asset name and glyphId as the tag
					text.SetText("<sprite=\"" + spriteAsset.name + "\" index=" + glyphEntry.glyphId + ">");
					text.enabled = true;

					if (sprite != null)
						sprite.enabled = false;
				}
				return true;
			}
		}

		// Without a text component there is nowhere to show the name fallback, so the call reports
		// failure.
		if (text == null)
		{
			if (sprite != null)
				sprite.enabled = false; //turn off just in case
			return false;
		}

		string fmtString = keyboardFormatString;
		switch (aem.controllerMap.controllerType)
		{
			case ControllerType.Keyboard:
				fmtString = keyboardFormatString;
				break;
			case ControllerType.Mouse:
				fmtString = mouseFormatString;
				break;
			case ControllerType.Joystick:
			default:
				fmtString = joystickFormatString;
				break;
		}

		string nameString = string.Format(fmtString, aem.elementIdentifierName);

		text.SetText(nameString);
		text.enabled = true;

		return true;
	}

	/// <summary>
	/// Same lookup as SetGlyphSpriteOrStringFromAction but returns a string for embedding in hint
	/// text. Only joystick bindings become sprite tags; keyboard and mouse bindings always come
	/// back as formatted element names.
	/// </summary>
	public string GetGlyphString(string action, bool overlay = false)
	{
		Player p = ReInput.players.GetPlayer(0);
		Controller activeController = GetActiveController(p);

		ActionElementMap aem = p.controllers.maps.GetFirstElementMapWithAction(activeController, action, true);

		//try keyboard or mouse if we did not find an active controller match
		if (aem == null)
		{
			if (activeController.type == ControllerType.Mouse && p.controllers.hasKeyboard)
				aem = p.controllers.maps.GetFirstElementMapWithAction(p.controllers.Keyboard, action, true);
			else if (activeController.type == ControllerType.Keyboard && p.controllers.hasMouse)
			{
				// With the keyboard active and no keyboard binding, Turn and Pitch return "MOUSE"
				// instead of searching mouse maps.
				if (action == "Turn" || action == "Pitch")
					return "MOUSE";// we need to special-case this, since Rewired doesn't insist on binding view rotation
				else
					aem = p.controllers.maps.GetFirstElementMapWithAction(p.controllers.Mouse, action, true);
			}
		}
		//fallback to trying any controller to get at least binding sections
		if (aem == null)
		{
			aem = p.controllers.maps.GetFirstElementMapWithAction(action, true);
		}

		//don't have any binding at all??
		if (aem == null)
		{
			Debug.Log("Null action element for " + action + " on all contollers! " + Time.frameCount);

			// Returned as visible text so an unbound action still produces readable hint output.
			return "NOT BOUND";
		}

		if (glyphs != null && aem.controllerMap.controllerType == ControllerType.Joystick)
		{
			ControlGlyphs.ControllerEntry controller = GetControllerEntry(aem.controllerMap.hardwareGuid);

			TMP_SpriteAsset spriteAsset = (controller != null) ? controller.spriteAsset : null;
			if (overlay && controller != null)
				spriteAsset = controller.spriteAssetOverlay;

			if (spriteAsset != null)
			{
				for (int i = 0; i < controller.glyphs.Length; i++)
				{
					ControlGlyphs.GlyphEntry glyphEntry = controller.glyphs[i];
					if (glyphEntry.elementIdentifierId == aem.elementIdentifierId)
					{
						if (glyphEntry.glyphId != -1)
						{
							// An asset named Pad with glyphId 3 gives <sprite="Pad" index=3>,
							// which TextMeshPro renders inline.
							string glyph = "<sprite=\"" + spriteAsset.name + "\" index=" + glyphEntry.glyphId + ">";
							return glyph;
						}
						// The element matched but has no glyph, so the search stops and the
						// element name is used.
						break;
					}
				}
			}
		}

		string fmtString = keyboardFormatString;
		switch (aem.controllerMap.controllerType)
		{
			case ControllerType.Keyboard:
				fmtString = keyboardFormatString;
				break;
			case ControllerType.Mouse:
				fmtString = mouseFormatString;
				break;
			case ControllerType.Joystick:
			default:
				fmtString = joystickFormatString;
				break;
		}

		return string.Format(fmtString, aem.elementIdentifierName);
	}
}
