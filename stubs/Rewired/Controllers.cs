// Stand-in for the Rewired input library (Rewired): Controller, Keyboard, Mouse, Joystick and the input state they read. Plain: only what src/ calls.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
	public enum ControllerType
	{
		Keyboard = 0,
		Mouse = 1,
		Joystick = 2
	}

	/// <summary>
	/// One value of input: a button (0 or 1) or an axis. A value set between frames is read at once,
	/// and the value it replaced counts as the previous one until the end of the next frame, so
	/// "down" and "up" show in the frame after the change.
	/// </summary>
	internal sealed class InputValue
	{
		private float value;
		private float previous;
		private int changedFrame = int.MinValue;

		public float Value { get { return value; } }

		public float Previous
		{
			get { return Time.frameCount <= changedFrame + 1 ? previous : value; }
		}

		public bool Changed { get { return Value != Previous; } }
		public bool Down { get { return Value != 0f && Previous == 0f; } }
		public bool Up { get { return Value == 0f && Previous != 0f; } }

		public void Set(float newValue)
		{
			int frame = Time.frameCount;
			// The first change in a frame keeps the value that the last frame saw.
			if (frame != changedFrame)
			{
				previous = value;
				changedFrame = frame;
			}
			value = newValue;
		}
	}

	/// <summary>Values by key; a key never set reads 0 (nothing pressed).</summary>
	internal sealed class InputValues<TKey>
	{
		private readonly Dictionary<TKey, InputValue> values = new Dictionary<TKey, InputValue>();

		public IEnumerable<TKey> Keys { get { return values.Keys; } }

		public InputValue Get(TKey key)
		{
			InputValue v;
			values.TryGetValue(key, out v);
			return v;
		}

		public float Value(TKey key) { InputValue v = Get(key); return v == null ? 0f : v.Value; }
		public float Previous(TKey key) { InputValue v = Get(key); return v == null ? 0f : v.Previous; }
		public bool Down(TKey key) { InputValue v = Get(key); return v != null && v.Down; }
		public bool Up(TKey key) { InputValue v = Get(key); return v != null && v.Up; }

		public void Set(TKey key, float value)
		{
			InputValue v;
			if (!values.TryGetValue(key, out v))
			{
				v = new InputValue();
				values[key] = v;
			}
			v.Set(value);
		}

		public bool AnyDown()
		{
			foreach (InputValue v in values.Values)
			{
				if (v.Down)
					return true;
			}
			return false;
		}

		public bool AnyChanged()
		{
			foreach (InputValue v in values.Values)
			{
				if (v.Changed)
					return true;
			}
			return false;
		}
	}

	public abstract class Controller
	{
		internal readonly InputValues<int> buttons = new InputValues<int>();
		internal readonly InputValues<int> axes = new InputValues<int>();

		protected Controller(ControllerType type, string name)
		{
			this.type = type;
			this.name = name;
		}

		public int id { get; internal set; }
		public string name { get; private set; }
		public ControllerType type { get; private set; }
		public virtual Guid hardwareTypeGuid { get { return Guid.Empty; } }

		public bool GetButton(int index) { return buttons.Value(index) != 0f; }
		public bool GetButtonDown(int index) { return buttons.Down(index); }
		public bool GetButtonUp(int index) { return buttons.Up(index); }

		/// <summary>
		/// Not in the library (the hardware's part, for the host or a test): presses or releases a
		/// button by index. This controller becomes the last active one.
		/// </summary>
		public void SetButton(int index, bool pressed)
		{
			buttons.Set(index, pressed ? 1f : 0f);
			ReInput.controllers.SetLastActive(this);
		}

		/// <summary>
		/// Not in the library (the hardware's part, for the host or a test): sets an axis by index.
		/// This controller becomes the last active one.
		/// </summary>
		public void SetAxis(int index, float value)
		{
			axes.Set(index, value);
			ReInput.controllers.SetLastActive(this);
		}

		internal bool AnyButtonChanged() { return buttons.AnyChanged(); }

		/// <summary>The element's name as a binding shows it.</summary>
		internal virtual string ElementName(ControllerElementType type, int index)
		{
			return (type == ControllerElementType.Button ? "Button " : "Axis ") + index;
		}
	}

	/// <summary>Its buttons are the keys, by Unity KeyCode value as the library's KeyboardKeyCode ('a' = 97).</summary>
	public sealed class Keyboard : Controller
	{
		internal Keyboard() : base(ControllerType.Keyboard, "Keyboard")
		{
		}

		internal override string ElementName(ControllerElementType type, int index)
		{
			if (index >= 'a' && index <= 'z' || index >= '0' && index <= '9')
				return char.ToUpperInvariant((char)index).ToString();
			return index == ' ' ? "Space" : "Key " + index;
		}
	}

	public sealed class Mouse : Controller
	{
		internal Mouse() : base(ControllerType.Mouse, "Mouse")
		{
		}

		/// <summary>Settable here (the hardware's part, for the host or a test); zero by default.</summary>
		public Vector2 screenPosition { get; set; }

		/// <summary>Settable here (the hardware's part, for the host or a test); zero by default.</summary>
		public Vector2 screenPositionDelta { get; set; }

		/// <summary>Axis 0 is X, axis 1 is Y.</summary>
		internal override string ElementName(ControllerElementType type, int index)
		{
			return "Mouse " + base.ElementName(type, index);
		}
	}

	public sealed class Joystick : Controller
	{
		private readonly Guid guid;

		/// <summary>Not in the library's public surface: a joystick of the given name and model, for ReInput.controllers.ConnectJoystick.</summary>
		public Joystick(string name, Guid hardwareTypeGuid) : base(ControllerType.Joystick, name)
		{
			guid = hardwareTypeGuid;
		}

		public override Guid hardwareTypeGuid { get { return guid; } }
	}
}
