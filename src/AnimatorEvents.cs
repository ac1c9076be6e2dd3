/*
 * Exposes Animator trigger and bool setters that take one string each, so a bool is set true or
 * false by choosing the method rather than by a second argument. The Animator is fetched once in
 * Awake from the same GameObject.
 */
using UnityEngine;

public class AnimatorEvents : MonoBehaviour
{
	Animator anim;

	protected void Awake()
	{
		anim = GetComponent<Animator>();
	}

	public void SetTrigger(string triggerName)
	{
		anim.SetTrigger(triggerName);
	}

	public void ResetTrigger(string triggerName)
	{
		anim.ResetTrigger(triggerName);
	}

	public void SetBool(string boolName)
	{
		anim.SetBool(boolName, true);
	}

	public void UnsetBool(string boolName)
	{
		anim.SetBool(boolName, false);
	}
}
