// Stand-in for the Rewired input library (Rewired): InputMapper, which listens for an input to bind. Plain: only what src/ calls.
using System;
using UnityEngine;

namespace Rewired
{
	/// <summary>
	/// Listens, frame by frame, on the controller of the context's map (the keyboard, the mouse or
	/// that joystick): the first element that goes active is bound to the context's action in that
	/// map, InputMappedEvent is raised and listening stops. Stop, or the options' timeout running
	/// out, ends the listening and raises StoppedEvent.
	/// </summary>
	public class InputMapper
	{
		// How far an axis must move from rest to count as active.
		private const float AxisThreshold = 0.5f;

		private bool isListening;
		private float stopTime;
		private Listener listener;

		public InputMapper()
		{
			options = new Options();
		}

		public event Action<InputMappedEventData> InputMappedEvent;
		public event Action<StoppedEventData> StoppedEvent;

		public Options options { get; private set; }
		public Context mappingContext { get; private set; }

		public bool Start(Context context)
		{
			mappingContext = context;
			isListening = true;
			// A timeout of 0 never runs out.
			stopTime = options.timeout > 0f ? Time.unscaledTime + options.timeout : float.MaxValue;
			if (listener == null)
			{
				listener = new GameObject("InputMapper").AddComponent<Listener>();
				listener.mapper = this;
			}
			return true;
		}

		public void Stop()
		{
			if (!isListening)
				return;
			isListening = false;
			if (listener != null)
				UnityEngine.Object.Destroy(listener.gameObject);
			listener = null;
			StoppedEvent?.Invoke(new StoppedEventData());
		}

		private void Poll()
		{
			if (Time.unscaledTime >= stopTime)
			{
				Stop();
				return;
			}

			ControllerMap map = mappingContext.controllerMap;
			Controller controller = ReInput.controllers.Find(map.controllerType, map.controllerId);
			if (controller == null)
				return;

			bool fullAxis = mappingContext.actionRange == AxisRange.Full;
			Pole pole = mappingContext.actionRange == AxisRange.Negative ? Pole.Negative : Pole.Positive;
			foreach (int index in controller.buttons.Keys)
			{
				if (!controller.buttons.Down(index) || fullAxis && !options.allowButtonsOnFullAxisAssignment)
					continue;
				Map(controller, ControllerElementType.Button, index, AxisType.None, pole);
				return;
			}
			foreach (int index in controller.axes.Keys)
			{
				if (Mathf.Abs(controller.axes.Value(index)) < AxisThreshold || Mathf.Abs(controller.axes.Previous(index)) >= AxisThreshold)
					continue;
				if (controller is Mouse && (index == 0 && options.ignoreMouseXAxis || index == 1 && options.ignoreMouseYAxis))
					continue;
				Map(controller, ControllerElementType.Axis, index, fullAxis ? AxisType.Normal : AxisType.Split, pole);
				return;
			}
		}

		/// <summary>Binds the element in the context's map, in place of the binding to replace when there is one.</summary>
		private void Map(Controller controller, ControllerElementType type, int index, AxisType axisType, Pole pole)
		{
			ActionElementMap aem = mappingContext.actionElementMapToReplace;
			if (aem == null)
			{
				aem = new ActionElementMap();
				mappingContext.controllerMap.AddElementMap(aem);
			}
			aem.actionId = mappingContext.actionId;
			aem.elementIdentifierId = index;
			aem.elementIdentifierName = controller.ElementName(type, index);
			aem.elementType = type;
			aem.axisType = axisType;
			aem.axisContribution = pole;
			aem.invert = false;

			InputMappedEvent?.Invoke(new InputMappedEventData(this));
			Stop();
		}

		/// <summary>The library's frame update: polls the mapper while it listens.</summary>
		private sealed class Listener : MonoBehaviour
		{
			internal InputMapper mapper;

			private void Update()
			{
				mapper.Poll();
			}
		}

		public class Options
		{
			public float timeout { get; set; }
			public bool ignoreMouseXAxis { get; set; }
			public bool ignoreMouseYAxis { get; set; }
			public bool allowButtonsOnFullAxisAssignment { get; set; }
			public bool allowKeyboardKeysWithModifiers { get; set; }
			public bool allowKeyboardModifierKeyAsPrimary { get; set; }
		}

		public class Context
		{
			public int actionId { get; set; }
			public ControllerMap controllerMap { get; set; }
			public AxisRange actionRange { get; set; }
			public ActionElementMap actionElementMapToReplace { get; set; }
		}

		public class InputMappedEventData
		{
			internal InputMappedEventData(InputMapper inputMapper)
			{
				this.inputMapper = inputMapper;
			}

			public InputMapper inputMapper { get; private set; }
		}

		public class StoppedEventData
		{
			internal StoppedEventData()
			{
			}
		}
	}
}
