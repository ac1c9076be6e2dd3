/*
 * Singleton holding player attachment points: it records the skob transform's original parent and
 * local pose so ResetSkob can reattach it exactly, and hands out spider-bot anchor transforms one
 * at a time, marking each taken until ReleaseSpiderBotAnchor frees it.
 */
using UnityEngine;

public class PlayerSockets : MonoBehaviour
{
	[SerializeField]
	private Transform[] spiderBotAnchorPoints;

	private bool[] spiderBotAnchorTaken;

	[SerializeField]
	private Transform protagonistSkob;

	private Vector3 skobPosition;

	private Quaternion skobRotation;

	private Transform skobParent;

	public static PlayerSockets instance { get; private set; }

	public Transform ProtagonistSkob => protagonistSkob;

	protected void Awake()
	{
		instance = this;
		skobPosition = protagonistSkob.localPosition;
		skobRotation = protagonistSkob.localRotation;
		skobParent = protagonistSkob.parent;
		spiderBotAnchorTaken = new bool[spiderBotAnchorPoints.Length];
	}

	public void ResetSkob()
	{
		protagonistSkob.SetParent(skobParent, worldPositionStays: false);
		protagonistSkob.localPosition = skobPosition;
		protagonistSkob.localRotation = skobRotation;
	}

	/// <summary>
	/// Returns the first free anchor, or null when every anchor is taken.
	/// </summary>
	public Transform GetSpiderBotAnchor()
	{
		for (int i = 0; i < spiderBotAnchorPoints.Length; i++)
		{
			if (!spiderBotAnchorTaken[i])
			{
				spiderBotAnchorTaken[i] = true;
				return spiderBotAnchorPoints[i];
			}
		}
		return null;
	}

	/// <summary>
	/// A transform that is not in the anchor list is ignored.
	/// </summary>
	public void ReleaseSpiderBotAnchor(Transform anchor)
	{
		for (int i = 0; i < spiderBotAnchorPoints.Length; i++)
		{
			if (spiderBotAnchorPoints[i] == anchor)
			{
				spiderBotAnchorTaken[i] = false;
				break;
			}
		}
	}
}
