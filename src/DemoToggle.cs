/*
 * Stores a serialized choice among three destroy modes and has no behaviour of its own. The
 * component also runs in edit mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class DemoToggle : MonoBehaviour
{
	public enum Mode
	{
		DESTROY_IF_DEMO,
		DESTROY_IF_NOT_DEMO,
		DESTROY_ALWAYS
	}

	public Mode mode;
}
