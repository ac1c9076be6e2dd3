using System.Reflection;
using UnityEngine;
using Xunit;

// The player: the visor screen, the teleport's path cost and cage, and hand triggers.
public class PlayerTests
{
	const string HideVisorBool = "hidevisorscreen_bool";

	static PlayerBirdScreen MakeVisor(out Animator anim)
	{
		Animator a = null;
		PlayerBirdScreen screen = TestKit.Make<PlayerBirdScreen>(b =>
		{
			a = b.gameObject.AddComponent<Animator>();
			TestKit.Set(b, "anim", a);
		});
		anim = a;
		return screen;
	}

	// Ends with the screen open, so it leaves no minimap camera disabler behind.
	static void Remove(Component c)
	{
		Object.Destroy(c.gameObject);
		EngineLoop.RunFrame();
	}

	[Fact]
	public void TheVisorScreenOpensAndClosesThroughPlayerBirdScreen()
	{
		PlayerBirdScreen screen = MakeVisor(out Animator anim);
		Assert.True(anim.GetBool(HideVisorBool));

		screen.SetHidden(false);
		Assert.False(anim.GetBool(HideVisorBool));

		screen.Toggle();
		Assert.True(anim.GetBool(HideVisorBool));
		screen.Toggle();
		Assert.False(anim.GetBool(HideVisorBool));

		Remove(screen);
	}

	[Fact]
	public void DisablersHoldTheVisorClosedUntilEverySourceReleasesIt()
	{
		PlayerBirdScreen screen = MakeVisor(out Animator anim);
		screen.SetHidden(false);
		object cutscene = new object();
		object menu = new object();

		screen.DisableScreen(cutscene);
		screen.DisableScreen(cutscene);
		screen.DisableScreen(menu);
		Assert.True(anim.GetBool(HideVisorBool));

		// One release per source is enough, but every source must release.
		screen.EnableScreen(cutscene);
		Assert.True(anim.GetBool(HideVisorBool));
		screen.EnableScreen(menu);
		Assert.False(anim.GetBool(HideVisorBool));

		// A state asked for while disabled is applied on release, not at once.
		screen.DisableScreen(menu);
		screen.SetHidden(false);
		Assert.True(anim.GetBool(HideVisorBool));
		screen.EnableScreen(menu);
		Assert.False(anim.GetBool(HideVisorBool));

		Remove(screen);
	}

	// FindPathCostHelper, as PlayerTeleport reads the path cost: two points off the nav mesh give an invalid start
	// (which PlayerTeleport turns into invalidStartCost), not their straight distance as a free path.
	[Fact]
	public void APathCostBetweenPointsOffTheNavMeshIsAnInvalidStart()
	{
		FindPathCostHelper helper = new FindPathCostHelper(0, Vector3.one, 0);
		helper.StartFindCost(Vector3.zero, new Vector3(30f, 0f, 0f));
		EngineLoop.RunFrame();
		Assert.Equal(FindPathCost.INVALID_START, helper.EndFindCost());
		helper.Dispose();
	}

	sealed class CountingTrigger : PlayerHandTrigger
	{
		public int entered, left, releases;
		protected override void HandEntered() { entered++; base.HandEntered(); }
		protected override void HandLeft() { left++; base.HandLeft(); }
		protected override void OnHandPressRelease(PlayerToolHand pth) { releases++; }
	}

	// A hand as the player rig holds it; kept inactive so it does not take the rig's static hand slots.
	static HandInteraction MakeHand(string name)
	{
		GameObject go = new GameObject(name);
		go.SetActive(false);
		PlayerToolHand toolHand = go.AddComponent<PlayerToolHand>();
		HandInteraction hand = go.AddComponent<HandInteraction>();
		TestKit.Set(hand, "toolHand", toolHand);
		return hand;
	}

	[Fact]
	public void AHandHoveringATriggerTwiceIsOneHandAndOnePressReleasesOnce()
	{
		CountingTrigger trigger = TestKit.Make<CountingTrigger>();
		HandInteraction right = MakeHand("right hand");
		HandInteraction left = MakeHand("left hand");

		trigger.OnStartActive(right);
		trigger.OnStartActive(right);
		trigger.OnHandPressed(right);
		trigger.OnHandReleased(right);
		trigger.OnHandReleased(right);
		Assert.Equal(1, trigger.releases);

		// Highlight changes only with the first hand in and the last hand out.
		trigger.OnStartActive(left);
		trigger.OnEndActive(right);
		Assert.Equal(1, trigger.entered);
		Assert.Equal(0, trigger.left);
		trigger.OnEndActive(left);
		Assert.Equal(1, trigger.left);

		Object.Destroy(right.gameObject);
		Object.Destroy(left.gameObject);
		Remove(trigger);
	}

	// PlayerTeleport's cage, as PlayerImmobilizer (the drones' and sentries' hold on the player) sets it: with more caging
	// sources than the rig has cage glows, the player is free again once every source lets go, in any order.
	[Fact]
	public void CagingSourcesBeyondTheGlowCountStillReleaseThePlayer()
	{
		object[] kept = TestKit.EnsureTeleportLists();
		FieldInfo glows = typeof(PlayerTeleport).GetField("immobilizingGlowIndex", BindingFlags.Static | BindingFlags.NonPublic);
		object keptGlows = glows.GetValue(null);
		glows.SetValue(null, new[] { 0 }); // a rig with one cage glow, as PlayerTeleport.Awake numbers them
		PlayerImmobilizer first = TestKit.Make<PlayerImmobilizer>(), second = TestKit.Make<PlayerImmobilizer>();
		try
		{
			first.ImmobilizePlayer(true);
			second.ImmobilizePlayer(true);
			Assert.Equal(2, PlayerTeleport.cagedCount);
			second.RemoveImmobilization();
			first.RemoveImmobilization();
			Assert.False(PlayerTeleport.isCaged);
			Assert.False(PlayerTeleport.immobilized);
		}
		finally
		{
			Object.Destroy(first.gameObject);
			Remove(second);
			glows.SetValue(null, keptGlows);
			TestKit.RestoreTeleportLists(kept);
		}
	}
}
