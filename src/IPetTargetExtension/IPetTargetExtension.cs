/*
 * Range checks between a pet target and a transform use squared distances against squared ranges.
 * Reaching noticeRange exactly counts as in range, while reaching ignoreRange exactly does not
 * count as out of it.
 */
using UnityEngine;

namespace IPetTargetExtension
{
	internal static class IPetTargetExtension
	{
		public static float RangeSq(this IPetTarget ipt, Transform t)
		{
			return (ipt.transform.position - t.position).sqrMagnitude;
		}

		public static bool InNoticeRange(this IPetTarget ipt, Transform t)
		{
			return RangeSq(ipt, t) <= ipt.noticeRange * ipt.noticeRange;
		}

		public static bool OutOfIgnoreRange(this IPetTarget ipt, Transform t)
		{
			return RangeSq(ipt, t) > ipt.ignoreRange * ipt.ignoreRange;
		}
	}
}
