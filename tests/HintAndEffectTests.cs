using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;

using Object = UnityEngine.Object;

public class HintAndEffectTests
{
	// SpawnPrefabOnEnableMulti rule: with spawnOnce a re-enable spawns nothing more; without it a
	// re-enable runs the sequence again. (The flag was never read, so every re-enable spawned again.)
	// It also checks that a re-enable drops the leftover countdown before the spawn-once return, so that Update
	// spawns nothing more (src/SpawnPrefabOnEnableMulti.cs:64-67, 166-171).
	[Fact]
	public void SpawnOnceMultiSpawnsOnlyOnceAcrossReEnables()
	{
		GameObject spark = EngineLoop.CreatePrefab("Spark");
		foreach (bool once in new[] { true, false })
		{
			GameObject target = new GameObject("SpawnTarget");
			SpawnPrefabOnEnableMulti spawner = TestKit.Make<SpawnPrefabOnEnableMulti>(s =>
			{
				TestKit.Set(s, "spawnOnce", once);
				TestKit.Set(s, "infos", new[] { new SpawnPrefabOnEnableMulti.MultiInfo { prefab = spark, count = 2 } });
				TestKit.Set(s, "targets", new[] { target.transform });
				TestKit.Set(s, "spawnInterval", 0.5f);
			});
			try
			{
				Assert.Equal(1, target.transform.childCount);
				TestKit.Run(0.6f);
				Assert.Equal(2, target.transform.childCount);
				Assert.False(spawner.enabled);

				spawner.enabled = true;
				TestKit.Run(0.6f);
				Assert.Equal(once ? 2 : 4, target.transform.childCount);
			}
			finally
			{
				Object.Destroy(spawner.gameObject);
				Object.Destroy(target);
				EngineLoop.RunFrame();
			}
		}
	}

	// SoundPlayer rule: FadeOut fades and stops the sound that is playing; it does not start it again
	// first (FadeCoroutine called Play(), which left the playing sound running and faded a fresh copy).
	[Fact]
	public void SoundPlayerFadeOutStopsThePlayingSoundWithoutRestartingIt()
	{
		if (AudioManager.instance == null)
		{
			AudioManagerData data = ScriptableObject.CreateInstance<AudioManagerData>();
			data.defaultSnapshot = new AudioMixerSnapshot();
			TestKit.Make<AudioManager>(a => a.audioManagerData = data);
		}
		// The sound group as a scene holds it: two variations, so a second play takes the one not playing.
		GameObject group = new GameObject("fountain_water_test");
		group.SetActive(false);
		for (int i = 0; i < 2; i++)
		{
			GameObject variation = new GameObject("fountain_water_" + i);
			variation.transform.SetParent(group.transform, false);
			variation.AddComponent<AudioSource>();
			variation.AddComponent<SoundGroupVariation>();
		}
		group.AddComponent<MasterAudioGroup>();
		group.SetActive(true);
		SoundPlayer player = TestKit.Make<SoundPlayer>(s => s.soundGroup = "fountain_water_test");
		try
		{
			EngineLoop.RunFrame();
			player.Play();
			SoundGroupVariation playing = TestKit.Get<PlaySoundResult>(player, "playSoundResult").ActingVariation;
			Assert.True(playing.IsPlaying);
			player.FadeOut(0.5f);
			TestKit.Run(0.6f);
			Assert.False(playing.IsPlaying, "the sound that was playing is still playing after its fade-out");
			Assert.False(player.IsPlaying);
		}
		finally
		{
			Object.Destroy(player.gameObject);
			Object.Destroy(group);
			EngineLoop.RunFrame();
		}
	}

	// EmissiveAnimator: an animation with a random start, played on a stopped animator, starts part way through its
	// gradient, not at its start (the enable that Play does reset the time after the random start was set).
	[Fact]
	public void ARandomStartAnimationPlayedOnAStoppedAnimatorStartsPartWay()
	{
		EmissiveAnimator animator = TestKit.Make<EmissiveAnimator>(a =>
		{
			TestKit.Set(a, "renderers", new Renderer[0]);
			TestKit.Set(a, "animations", new[] { new EmissiveAnimator.EmissiveAnimation { name = "Glow", gradient = new Gradient(), duration = 10f, randomStart = true, loop = true } });
		});
		try
		{
			animator.enabled = false;
			animator.Play("Glow");
			Assert.True(animator.enabled);
			Assert.NotEqual(0f, TestKit.Get<float>(animator, "currentTime"));
		}
		finally
		{
			Object.Destroy(animator.gameObject);
		}
	}
}
