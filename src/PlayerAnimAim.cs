/*
 * Each frame, feeds the main camera's vertical look angle into an animator float so the arm aim
 * follows the view.
 */
using UnityEngine;

public class PlayerAnimAim : MonoBehaviour
{
	[SerializeField]
	protected Animator anim;

	private int aimParam;

	private void Start() 
	{	
		aimParam = Animator.StringToHash("rightarmAIM");
	}

	private void Update()
	{
		if (Camera.main != null)
		{
			// A level gaze gives 0, straight up gives 90 and straight down gives -90.
			float angle = 90f - Vector3.Angle(Vector3.up, Camera.main.transform.forward);
			anim.SetFloat(aimParam, angle);
		}
	}

}
