using UnityEngine;

using DarkTonic.MasterAudio;

/// <summary>
/// Swings indirect weapons can feel weird over time. A while ago a thing was added that made them do damage in front on the swing path, instead of at the
/// end of the swing, which fixed a lot of issues. This makes the swing arc look better in a somewhat related way, makign the perceived tip move properly through
/// the attack swing.
/// </summary>
public class MeleeBatonTip : MonoBehaviour
{
	[SerializeField]
	protected PlayerToolMelee meleeTool;
	public PlayerToolMelee MeleeTool => meleeTool;

	[SerializeField]
	protected WhipRope rope;

	private Transform originalSocket;

	protected void Awake()
	{
		originalSocket = transform.parent;
		originalLocalPos = transform.localPosition;
	}

	private bool attached = false; 

	Updater.UpdateHandle updateHandle;
	Transform attachSocket;

	Vector3 originalLocalPos;

	/// <summary>
	/// Detaches the tip to follow newSocket every LateUpdate, with the rope drawn from its rest
	/// spot on the original socket to the tip; repeat calls only move the socket.
	/// </summary>
	public void Attach(Transform newSocket)
	{
		attachSocket = newSocket;
		transform.SetParent(null, false);

		transform.SetPositionAndRotation(attachSocket.position, attachSocket.rotation);
		rope.gameObject.SetActive(true);
		rope.SetEndPoints(originalSocket.TransformPoint(originalLocalPos), transform.position);

		// The flag keeps the LateUpdate callback registered once.
		if(!attached) {
			attached = true;
			updateHandle = Updater.instance.AddLateUpdate(OnUpdate);
		}
	}

	public void Return()
	{
		// Reattaches at the socket origin with identity rotation and scale, not at the position
		// saved in Awake, which only anchors the rope.
		transform.SetParent(originalSocket, false);
		transform.localPosition = Vector3.zero;
		transform.localRotation = Quaternion.identity;
		transform.localScale = Vector3.one;
		rope.gameObject.SetActive(false);
		attachSocket = null;

		if(attached) {
			attached = false;
			Updater.instance.RemoveLateUpdate(updateHandle);
		}
	}

	protected void OnUpdate()
	{
		// A destroyed or cleared socket sends the tip home and removes this callback.
		if(attachSocket == null) {
			Return();
			return;
		}
		transform.SetPositionAndRotation(attachSocket.position, attachSocket.rotation);

		rope.SetEndPoints(originalSocket.TransformPoint(originalLocalPos), transform.position);
	}
}
