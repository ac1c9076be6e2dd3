/*
 * Restarts the text reveal when the object is enabled or when its text changes, checked after each
 * frame's updates, and can fade the text out when the object is disabled.
 */
using UnityEngine;

public class ConversationTextAnimationEnabler : MonoBehaviour
{
	[SerializeField] private ConversationTextAnimation _textAnim;
	[SerializeField] private bool _fadeOnDisable;
	[SerializeField] private float _fadeDuration = 1f;

	private string _lastText;

    void Awake()
    {
    }

	private void OnEnable()
	{
		_textAnim.StartAnim(true);
		_lastText = _textAnim.textComponent.text;
	}

	private void OnDisable()
	{
		if (_fadeOnDisable)
			_textAnim.StartFade(_fadeDuration);
	}

	private void LateUpdate()
	{
		if (_textAnim.textComponent.text != _lastText)
		{
			_textAnim.StartAnim();
			_lastText = _textAnim.textComponent.text;
		}
	}
}
