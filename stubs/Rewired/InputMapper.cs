// Stand-in for the Rewired input library (Rewired): InputMapper, which listens for an input to bind. Plain: only what src/ calls.
using System;

namespace Rewired
{
	/// <summary>
	/// Listening does nothing here (no hardware gives an input to bind), so no binding is made;
	/// Stop ends the listening and raises StoppedEvent.
	/// </summary>
	public class InputMapper
	{
		private bool isListening;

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
			return true;
		}

		public void Stop()
		{
			if (!isListening)
				return;
			isListening = false;
			StoppedEvent?.Invoke(new StoppedEventData());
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
