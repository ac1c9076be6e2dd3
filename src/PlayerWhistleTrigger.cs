/*
 * Tool trigger whose ToolType is PlayerWhistle.
 */
using System;

using Rewired;
using Valve.VR;


public class PlayerWhistleTrigger : PlayerToolTrigger
{
	public override Type ToolType
	{
		get { return typeof( PlayerWhistle ); }
	}
}
