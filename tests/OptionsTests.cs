using System;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;

// Options and saved settings: Options, AudioOptions, the option slider UI and HintManager's saved bits.
public class OptionsTests
{
	// The options that GetCodeManagedOption answers for: the asset marks them code-managed.
	static readonly Options.AllOptions[] CodeManaged =
	{
		Options.AllOptions.QUALITY_PRESET, Options.AllOptions.SHADOW_TYPE, Options.AllOptions.SHADOW_DIST,
		Options.AllOptions.ANTIALIASING, Options.AllOptions.VSYNC, Options.AllOptions.VEGETATION_DISTANCE,
		Options.AllOptions.VEGETATION_ENABLE, Options.AllOptions.AMBIENT_OCCLUSION, Options.AllOptions.FULLSCREEN_MODE,
		Options.AllOptions.FX_QUALITY, Options.AllOptions.LANGUAGE, Options.AllOptions.TEXTURE_QUALITY
	};

	// What ExtraStartup.Start does with the scene's OptionDefinitions asset: Options.Init, then the asset (which loads
	// the values). If another test set the asset first, the entries these tests rely on are filled in it instead.
	internal static void EnsureOptions()
	{
		if (!Options.Initialized)
		{
			OptionDefinitions asset = ScriptableObject.CreateInstance<OptionDefinitions>();
			asset.name = "OptionDefinitions";
			var defs = new OptionDefinitions.OptionDefinition[(int)Options.AllOptions.COUNT];
			for (int i = 0; i < defs.Length; i++) defs[i] = Entry((Options.AllOptions)i);
			TestKit.Set(asset, "definitions", defs);
			Options.Init();
			Options.definitions = asset;
		}
		else
		{
			OptionDefinitions asset = Asset();
			var defs = TestKit.Get<OptionDefinitions.OptionDefinition[]>(asset, "definitions");
			foreach (Options.AllOptions o in new[] { Options.AllOptions.FX_QUALITY, Options.AllOptions.SHADOW_TYPE, Options.AllOptions.QUALITY_PRESET, Options.AllOptions.HINT_MODE, Options.AllOptions.MASTER_VOLUME, Options.AllOptions.MUSIC_VOLUME, Options.AllOptions.EFFECTS_VOLUME })
			{
				defs[(int)o] = Entry(o);
			}
		}
		Options.SetOption(Options.AllOptions.SHADOW_TYPE, (int)ShadowQuality.All);
		Options.SetOption(Options.AllOptions.HINT_MODE, 1);
	}

	static OptionDefinitions Asset() => (OptionDefinitions)typeof(Options).GetField("_definitions", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

	// A new run: Options starts without its asset, and the asset set again loads the saved values.
	static void NewRun()
	{
		OptionDefinitions asset = Asset();
		typeof(Options).GetField("_definitions", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		Options.definitions = asset;
	}

	static OptionDefinitions.OptionDefinition Entry(Options.AllOptions o)
	{
		var d = new OptionDefinitions.OptionDefinition
		{
			optionType = OptionDefinitions.OptionType.LIST,
			maxValue = 2,
			requiredOption = Options.AllOptions.INVALID,
			localizedOptionList = new I2.Loc.LocalizedString[0],
			isCodeManagedOption = Array.IndexOf(CodeManaged, o) >= 0
		};
		switch (o)
		{
			case Options.AllOptions.MASTER_VOLUME:
			case Options.AllOptions.MUSIC_VOLUME:
			case Options.AllOptions.EFFECTS_VOLUME:
				d.optionType = OptionDefinitions.OptionType.SLIDER;
				d.sliderType = OptionDefinitions.SliderType.RAW;
				d.maxValue = 10;
				d.defaultValue = 10;
				break;
			case Options.AllOptions.SHADOW_TYPE: d.defaultValue = (int)ShadowQuality.All; break;
			case Options.AllOptions.SHADOW_DIST: d.defaultValue = 50; d.maxValue = 150; break;
			case Options.AllOptions.HINT_MODE: d.defaultValue = 1; break;
		}
		return d;
	}

	static float Db(AudioMixer mixer, string name)
	{
		Assert.True(mixer.GetFloat(name, out float v), name + " not set on the mixer");
		return v;
	}

	// The FX quality chosen in the menu is the one that GetOption (GameObjectAwakener, GameObjectAwakeManager) reads.
	[Fact]
	public void FxQualitySetThroughOptionsIsReadBack()
	{
		EnsureOptions();
		Options.SetOption(Options.AllOptions.FX_QUALITY, 2, true);
		Assert.Equal(2, Options.GetOption(Options.AllOptions.FX_QUALITY));
		Options.SetOption(Options.AllOptions.FX_QUALITY, 0, true);
		Assert.Equal(0, Options.GetOption(Options.AllOptions.FX_QUALITY));

		// With shadows off, effects are capped at 1, both when set and when read.
		Options.SetOption(Options.AllOptions.SHADOW_TYPE, (int)ShadowQuality.Disable);
		Options.SetOption(Options.AllOptions.FX_QUALITY, 2, true);
		Assert.Equal(1, Options.GetOption(Options.AllOptions.FX_QUALITY));
		Options.SetOption(Options.AllOptions.SHADOW_TYPE, (int)ShadowQuality.All);
		Assert.Equal(1, Options.GetOption(Options.AllOptions.FX_QUALITY));
		Assert.Equal(0, Options.GetOption(Options.AllOptions.QUALITY_PRESET)); // a quality change selects Custom
	}

	// A quality preset's vegetation, occlusion and effects values are what GetOption reads, at the menu and
	// at the next start; a quality change from a preset keeps them under Custom, and Custom brings back the player's.
	[Fact]
	public void QualityPresetValuesAreReadBack()
	{
		EnsureOptions();
		string[] names = QualitySettings.names;
		QualitySettings.names = new[] { "Custom", "VR - Low", "VR - Good", "NonVR - Fantastic" };
		Options.Init(); // as at start, with the project's quality levels
		int[] Extras() => new[] { Options.GetOption(Options.AllOptions.VEGETATION_DISTANCE), Options.GetOption(Options.AllOptions.VEGETATION_ENABLE), Options.GetOption(Options.AllOptions.AMBIENT_OCCLUSION), Options.GetOption(Options.AllOptions.FX_QUALITY) };
		try
		{
			Options.SetOption(Options.AllOptions.QUALITY_PRESET, 3);
			Assert.Equal(new[] { 20, 1, 1, 2 }, Extras());
			Options.SetOption(Options.AllOptions.SHADOW_DIST, 40); // selects Custom, starting from the preset's values
			Assert.Equal(0, Options.GetOption(Options.AllOptions.QUALITY_PRESET));
			Assert.Equal(new[] { 20, 1, 1, 2 }, Extras());
			Options.SetOption(Options.AllOptions.VEGETATION_DISTANCE, 8);
			Assert.Equal(8, Options.GetOption(Options.AllOptions.VEGETATION_DISTANCE));

			Options.SetOption(Options.AllOptions.QUALITY_PRESET, 2);
			Options.SaveOptions();
			NewRun(); // reads the saved preset
			Assert.Equal(new[] { 14, 1, 1, 1 }, Extras());

			Options.SetOption(Options.AllOptions.QUALITY_PRESET, 0);
			Assert.Equal(8, Options.GetOption(Options.AllOptions.VEGETATION_DISTANCE));
		}
		finally
		{
			Options.SetOption(Options.AllOptions.QUALITY_PRESET, 0);
			Options.SaveOptions();
			QualitySettings.names = names;
			Options.Init();
		}
	}

	// Job: the options menu's volume slider dragged to half reaches the mixer as about -6 dB.
	[Fact]
	public void VolumeSliderAtHalfReachesTheMixerAsMinusSixDecibels()
	{
		EnsureOptions();
		Options.SetOption(Options.AllOptions.EFFECTS_VOLUME, 10);
		var mixer = new AudioMixer { name = "MainMixer" };
		AudioOptions.Init(mixer);
		Assert.Equal(0f, Db(mixer, "EffectsVolume"), 2); // the stored full volume is pushed at start-up

		OptionElementSliderSlider handle = null;
		OptionElementSlider slider = TestKit.Make<OptionElementSlider>(s =>
		{
			handle = TestKit.Make<OptionElementSliderSlider>(h =>
			{
				TestKit.Set(h, "minX", -1f);
				TestKit.Set(h, "maxX", 1f);
				TestKit.Set(h, "defaultIndicator", new GameObject("Default").transform);
			}, "Handle", s.transform);
			TestKit.Set(s, "slider", handle);
			TestKit.Set(s, "bar", new GameObject("Bar").AddComponent<MeshRenderer>());
			TestKit.Set(s, "valueField", new GameObject("Value").AddComponent<TextMeshPro>());
			TestKit.Set(s, "labelField", new GameObject("Label").AddComponent<TextMeshPro>());
		}, "EffectsVolumeSlider");
		try
		{
			slider.Init(Options.AllOptions.EFFECTS_VOLUME);
			slider.SetFraction(0.5f);

			Assert.Equal(5, Options.GetOption(Options.AllOptions.EFFECTS_VOLUME));
			Assert.Equal(-6.02f, Db(mixer, "EffectsVolume"), 1);
			Assert.Equal(0f, handle.transform.localPosition.x, 3); // the handle sits mid-track
		}
		finally
		{
			Options.SetOption(Options.AllOptions.EFFECTS_VOLUME, 10);
			UnityEngine.Object.Destroy(slider.gameObject);
			EngineLoop.RunFrame();
		}
	}

	// AudioOptions' rules: only the master gets the mixer's starting level as a boost; zero is silence (-120 dB);
	// the music's extra scale multiplies the slider's fraction.
	[Fact]
	public void VolumeMappingRules()
	{
		EnsureOptions();
		var mixer = new AudioMixer();
		mixer.SetFloat("MasterVolume", 3f);
		AudioOptions.Init(mixer);
		try
		{
			Options.SetOption(Options.AllOptions.MASTER_VOLUME, 10);
			Assert.Equal(3f, Db(mixer, "MasterVolume"), 2);
			Options.SetOption(Options.AllOptions.MASTER_VOLUME, 5);
			Assert.Equal(3f - 6.02f, Db(mixer, "MasterVolume"), 1);
			Options.SetOption(Options.AllOptions.MASTER_VOLUME, 0);
			Assert.Equal(-120f, Db(mixer, "MasterVolume"), 2);
			Options.SetOption(Options.AllOptions.EFFECTS_VOLUME, 20); // a slider is clamped to its range
			Assert.Equal(10, Options.GetOption(Options.AllOptions.EFFECTS_VOLUME));
			Assert.Equal(0f, Db(mixer, "EffectsVolume"), 2);

			Options.SetOption(Options.AllOptions.MUSIC_VOLUME, 10);
			AudioOptions.SetMusicExtraScale(0.5f);
			Assert.Equal(-6.02f, Db(mixer, "MusicVolume"), 1);
		}
		finally
		{
			AudioOptions.SetMusicExtraScale(1f);
			Options.SetOption(Options.AllOptions.MASTER_VOLUME, 10);
		}
	}

	// Saved settings: SaveOptions writes OPTIONS.opt; the next start-up (the asset set on a fresh Options) reads it back,
	// and the asset can't be set twice in one run.
	[Fact]
	public void SavedOptionsComeBackAtTheNextStartup()
	{
		EnsureOptions();
		OptionDefinitions asset = Asset();
		Assert.Throws<Exception>(() => Options.definitions = asset);

		Options.SetOption(Options.AllOptions.MUSIC_VOLUME, 3);
		Options.SetOption(Options.AllOptions.HINT_MODE, 2);
		Options.SaveOptions();
		Options.SetOption(Options.AllOptions.MUSIC_VOLUME, 8); // changed but not saved
		Assert.Equal(4 * (int)Options.AllOptions.COUNT, new System.IO.FileInfo(System.IO.Path.Combine(Application.persistentDataPath, "OPTIONS.opt")).Length);

		NewRun();
		try
		{
			Assert.Equal(3, Options.GetOption(Options.AllOptions.MUSIC_VOLUME));
			Assert.Equal(2, Options.GetOption(Options.AllOptions.HINT_MODE));
		}
		finally
		{
			Options.SetOption(Options.AllOptions.MUSIC_VOLUME, 10);
			Options.SetOption(Options.AllOptions.HINT_MODE, 1);
			Options.SaveOptions();
		}
	}

	// A hint the player has cleared stays cleared after a save and a reload through GameSave.
	[Fact]
	public void ClearedHintStaysClearedAfterSaveAndReload()
	{
		EnsureOptions();
		SaveTests.EnsureGameSave();
		string slot = GameSave.GetSaveSlot();
		GameSave.SetSaveSlot("HINTS_TEST");
		try
		{
			HintManager hints = HintManager.instance;
			EngineLoop.RunFrame(); // its first-update load
			hints.Initialize(); // as ExtraStartup does
			hints.ResetAllHints();
			hints.ClearHint(HintManager.Hints.WHISTLE);
			hints.ClearHint(HintManager.Hints.WHISTLE); // clearing twice leaves it off
			Assert.False(hints.IsEnabled(HintManager.Hints.WHISTLE));

			SaveTests.SaveAndWait();
			hints.ResetAllHints();
			SaveTests.RereadSlot("HINTS_TEST");
			((GameSave.IGameSaveReload)hints).Reload();

			Assert.False(hints.IsEnabled(HintManager.Hints.WHISTLE));
			Assert.True(hints.IsEnabled(HintManager.Hints.TELEPORT));
		}
		finally
		{
			HintManager.instance.ResetAllHints();
			GameSave.SetSaveSlot(slot);
		}
	}
}
