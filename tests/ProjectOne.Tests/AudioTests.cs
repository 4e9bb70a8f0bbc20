using System;
using System.IO;
using Microsoft.Xna.Framework;
using RPG;
using Xunit;

namespace ProjectOne.Tests
{
	/// <summary>
	/// A sound whose file is absent must leave the game running: nothing throws and the sound
	/// manager still knows what should be playing. Runs without a window or a sound card (the
	/// missing files fail before any device is touched); with ALSOFT_DRIVERS=null it runs the same.
	/// </summary>
	[Collection("Globals")]
	public class AudioTests
	{
		static SoundManager NewSound()
		{
			Cache.Content ??= new MyContentManager(new GameServiceContainer(), "Content", false);
			Cache.SElist ??= new SDictionary<string, RPG.Resource>();
			Cache.MElist ??= new SDictionary<string, RPG.Resource>();
			Cache.BGMlist ??= new SDictionary<string, RPG.Resource>();
			Cache.BGSlist ??= new SDictionary<string, RPG.Resource>();
			return AudioFile.Sound = new SoundManager();
		}

		[Fact]
		public void Missing_files_play_nothing_and_the_state_stays_sane()
		{
			var sound = NewSound();
			var bgm = new BGM { name = "NoSuchSong" };
			var bgs = new BGS { name = "NoSuchRain" };

			bgm.play();
			bgs.play();
			new ME { name = "NoSuchFanfare" }.play();
			new SE { name = "NoSuchBang" }.play();
			sound.play_SE("Audio/SE/NoSuchBang", 90, 0);
			sound.play_decision();
			sound.play_buzzer();
			sound.update(1f / 60);

			// The missing ME did not take over: the BGM is still the one to play and resume.
			Assert.Same(bgm, sound.LastBGM);
			Assert.Same(bgs, sound.LastBGS);

			BGM.Pause(); BGS.Pause();
			sound.OnGameDeActivated();
			sound.OnGameActivated();
			sound.CheckResume();
			BGM.Unpause(); BGS.Unpause();
			SE.Stop();
			Assert.Same(bgm, sound.LastBGM);

			BGM.fade(800); BGS.fade(800); ME.fade(800);
			sound.update(1f);
			Assert.Null(sound.LastBGM);
			Assert.Null(sound.LastBGS);

			sound.OnGameDeActivated();
			sound.dispose();
		}

		[Fact]
		public void An_empty_sound_from_a_save_reads_back_silent_and_stops_the_music()
		{
			var sound = NewSound();
			var ms = new MemoryStream();
			var bw = new BinaryWriter(ms);
			AudioFile.WriteEmpty(bw);
			new BGM { name = "Town", volume = 80, pitch = 90 }.binary_write(bw);
			ms.Position = 0;
			var br = new BinaryReader(ms);
			var empty = new BGM(br);
			var town = new BGM(br);
			Assert.Equal(("", 100, 100), (empty.name, empty.volume, empty.pitch));
			Assert.Equal(("Town", 80, 90), (town.name, town.volume, town.pitch));

			town.play();
			Assert.Same(town, sound.LastBGM);
			empty.play();
			Assert.Null(sound.LastBGM);
		}
	}
}
