/*
 * Pulses the object's uniform scale between 1 and scaleMax, changing it by 1/scaleTime per second
 * and reversing direction at either bound.
 */
using UnityEngine;
using ExtensionMethods;

public class AnimateLoadingText : MonoBehaviour
{
	[SerializeField] private float scaleMax;
	[SerializeField] private float scaleTime;

	private float direction = 1f;

	protected void Update()
	{
		float curScale = transform.localScale.x;
		curScale += (1f/scaleTime) * Time.deltaTime * direction;
		curScale = Mathf.Clamp(curScale, 1f, scaleMax);
		if (curScale >= scaleMax)
			direction = -1f;
		else if (curScale <= 1f)
			direction = 1f;

		transform.localScale = Vector3.one * curScale;
	}
}
