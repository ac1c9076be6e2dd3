/*
 * An empty hand trigger type; VendorItem checks for it to decide whether a release buys the item.
 */
using UnityEngine;

public class VendorSellToPlayerArea : PlayerHandTrigger
{
}
