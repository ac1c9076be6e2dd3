/*
 * Exposes a static instance that turns a tracked hand into pet animator parameters for handshakes
 * and fistbumps. The most recently enabled instance, or the one active after a pet switch, becomes
 * instance. StartHandshake holds the animator's handshake lock until ClearCurrentMode.
 * UpdateHandshake feeds the hand position, normalized by HandShakeArea, into three blend floats.
 */
using UnityEngine;

public class HandShake : MonoBehaviour, PetSwitcher.INotifyPetSwitch
{
	void PetSwitcher.INotifyPetSwitch.OnPetSwitch()
	{
		if (gameObject.activeInHierarchy)
			instance = this;
	}

	public static HandShake instance { get; private set; }

	[SerializeField]
	protected Animator anim;

	private HandShakeBone.Mode mode;

	protected void OnEnable()
	{
		instance = this;
	}

	protected void OnDisable()
	{
		if ( instance == this )
			instance = null;
	}

	public void StartHandshake( Transform trans )
	{
		FlyingPetBrain.pet.Anim.SetBool("handshakelock", true);
		mode = HandShakeBone.Mode.HANDSHAKE;
	}

	public void StartFistbump( Transform trans )
	{
		// A fistbump only fires a trigger and leaves mode unchanged, so ClearCurrentMode has no
		// lock to release for it.
		FlyingPetBrain.pet.Anim.SetTrigger("motionfistbump");
	}

	public void ClearCurrentMode()
	{
		if (mode == HandShakeBone.Mode.HANDSHAKE)
			FlyingPetBrain.pet.Anim.SetBool("handshakelock", false);
		mode = HandShakeBone.Mode.NONE;
	}

	public void UpdateHandshake( Transform trans )
	{
		if ( HandShakeArea.instance != null )
		{
			Vector3 normalized = HandShakeArea.instance.GetNormalizedPoint( trans.position );
			FlyingPetBrain.pet.Anim.SetFloat("handshakeLR", normalized.x);
			FlyingPetBrain.pet.Anim.SetFloat("handshakeUD", normalized.y);
			FlyingPetBrain.pet.Anim.SetFloat("handshakeFB", normalized.z);
		}
	}

	public void UpdateFistbump( Transform trans )
	{
	}
}
