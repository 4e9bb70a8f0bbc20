using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;

namespace RPG
{
	/// <summary>
	/// Plays the game's audio through MonoGame: BGM and ME share the MediaPlayer (an ME replaces
	/// the BGM, which restarts when the ME ends), the BGS is one looped SoundEffectInstance, SEs are
	/// one-shot instances. Files come from Cache; a missing or unplayable file plays nothing.
	/// Volumes are 0–100, scaled by music_volume for the music and by SoundEffect.MasterVolume for
	/// the rest (both set from the options); pitch 100 is normal, 50 an octave down, 150 half an
	/// octave up. Nothing plays while Preferences mute.
	/// </summary>
	public class SoundManager
	{
		float _music_volume = 1f;
		/// <summary>The options' music volume, 0–1; the playing song follows a change at once.</summary>
		public float music_volume
		{
			get { return _music_volume; }
			set { _music_volume = value; if (current_song != null && music_fade <= 0) MediaPlayer.Volume = value * song_level; }
		}
		/// <summary>The BGM playing, or to restart after an ME; null once stopped or faded.</summary>
		public BGM LastBGM;
		public BGS LastBGS;

		ME current_me;
		Song current_song;
		float song_level, bgs_volume;
		SoundEffectInstance bgs_instance;
		List<SoundEffectInstance> se_instances = new List<SoundEffectInstance>();
		/// <summary>System sounds kept loaded here, as Cache releases what a scene leaves unused.</summary>
		Dictionary<string, SoundEffect> system_sounds = new Dictionary<string, SoundEffect>();
		// Seconds left and total of the running fades; 0 = none.
		float music_fade, music_fade_time, bgs_fade, bgs_fade_time;
		bool bgm_paused, bgs_paused, deactivated;

		static bool muted { get { return Preferences.instance != null && Preferences.IsMuted; } }

		#region Music (BGM and ME)
		internal void play_bgm(BGM bgm)
		{
			if (string.IsNullOrEmpty(bgm.name)) { stop_BGM(); return; }
			bool same = LastBGM != null && LastBGM.name == bgm.name;
			LastBGM = bgm;
			if (current_me != null || muted) return;
			if (same && current_song != null && music_fade <= 0 && MediaPlayer.State != MediaState.Stopped)
			{ set_song_volume(bgm.volume); return; }
			start_song(Cache.BGM("Audio/BGM/" + bgm.name), bgm.volume, true);
		}

		internal void play_me(ME me)
		{
			if (string.IsNullOrEmpty(me.name) || muted) return;
			Song song = Cache.ME("Audio/ME/" + me.name);
			if (song == null) return;
			current_me = me;
			start_song(song, me.volume, false);
		}

		void start_song(Song song, int volume, bool repeat)
		{
			music_fade = 0;
			if (song == null) { stop_song(); return; }
			try
			{
				MediaPlayer.IsRepeating = repeat;
				set_song_volume(volume);
				MediaPlayer.Play(song);
				current_song = song;
				if (bgm_paused || deactivated) MediaPlayer.Pause();
			}
			catch (Exception e) { report(e, song.Name); current_song = null; current_me = null; }
		}

		void set_song_volume(int volume)
		{
			song_level = MathHelper.Clamp(volume / 100f, 0f, 1f);
			MediaPlayer.Volume = _music_volume * song_level;
		}

		void stop_song()
		{
			music_fade = 0;
			current_me = null;
			if (current_song == null) return;
			current_song = null;
			try { MediaPlayer.Stop(); } catch (Exception e) { report(e, "MediaPlayer.Stop"); }
		}

		internal void fade_bgm(int time)
		{
			LastBGM = null;
			if (current_me == null) fade_music(time);
		}

		internal void fade_me(int time)
		{
			if (current_me != null) fade_music(time);
		}

		void fade_music(int time)
		{
			if (current_song == null) return;
			if (time <= 0) { stop_song(); return; }
			music_fade = music_fade_time = time / 1000f;
		}

		internal void pause_bgm(bool pause)
		{
			bgm_paused = pause;
			pause_song();
		}

		void pause_song()
		{
			if (current_song == null) return;
			if (bgm_paused || deactivated) MediaPlayer.Pause(); else MediaPlayer.Resume();
		}

		public void stop_BGM()
		{
			LastBGM = null;
			if (current_me == null) stop_song();
		}

		public void stop_ME()
		{
			if (current_me == null) return;
			stop_song();
			if (LastBGM != null) play_bgm(LastBGM);
		}
		#endregion

		#region Background sound
		internal void play_bgs(BGS bgs)
		{
			if (string.IsNullOrEmpty(bgs.name)) { stop_BGS(); return; }
			bool same = LastBGS != null && LastBGS.name == bgs.name;
			LastBGS = bgs;
			if (muted) return;
			if (same && bgs_instance != null && bgs_fade <= 0 && bgs_instance.State != SoundState.Stopped)
			{ bgs_instance.Volume = volume_of(bgs.volume); return; }
			stop_bgs_instance();
			bgs_instance = play_effect(Cache.BGS("Audio/BGS/" + bgs.name), bgs.volume, bgs.pitch, true);
		}

		internal void fade_bgs(int time)
		{
			LastBGS = null;
			if (bgs_instance == null) return;
			if (time <= 0) stop_bgs_instance();
			else { bgs_volume = bgs_instance.Volume; bgs_fade = bgs_fade_time = time / 1000f; }
		}

		internal void pause_bgs(bool pause)
		{
			bgs_paused = pause;
			pause_bgs_instance();
		}

		void pause_bgs_instance()
		{
			if (bgs_instance == null) return;
			if (bgs_paused || deactivated) bgs_instance.Pause(); else bgs_instance.Resume();
		}

		public void stop_BGS()
		{
			LastBGS = null;
			stop_bgs_instance();
		}

		void stop_bgs_instance()
		{
			bgs_fade = 0;
			if (bgs_instance == null) return;
			bgs_instance.Dispose();
			bgs_instance = null;
		}
		#endregion

		#region Sound effects
		/// <summary>
		/// Plays a sound effect given as "Audio/SE/name" with volume 0–100 and pitch 100 = normal.
		/// </summary>
		public void play_SE(string path, int volume, int pitch)
		{
			if (muted) return;
			play_se_effect(Cache.SE(path), volume, pitch);
		}

		void play_se_effect(SoundEffect effect, int volume, int pitch)
		{
			var instance = play_effect(effect, volume, pitch, false);
			if (instance != null) se_instances.Add(instance);
		}

		public void stop_SE()
		{
			foreach (var instance in se_instances) instance.Dispose();
			se_instances.Clear();
		}

		SoundEffectInstance play_effect(SoundEffect effect, int volume, int pitch, bool loop)
		{
			if (effect == null) return null;
			try
			{
				var instance = effect.CreateInstance();
				instance.IsLooped = loop;
				instance.Volume = volume_of(volume);
				instance.Pitch = MathHelper.Clamp((pitch - 100) / 100f, -1f, 1f);
				instance.Play();
				if (loop && (bgs_paused || deactivated)) instance.Pause();
				return instance;
			}
			catch (Exception e) { report(e, effect.Name); return null; }
		}

		static float volume_of(int volume) { return MathHelper.Clamp(volume / 100f, 0f, 1f); }

		void play_system(string name)
		{
			if (muted) return;
			SoundEffect effect;
			if (!system_sounds.TryGetValue(name, out effect))
				system_sounds[name] = effect = Cache.SE("Audio/SE/" + name);
			play_se_effect(effect, 100, 100);
		}

		public void play_cursor() { play_system("Cursor"); }
		public void play_decision() { play_system("Decision"); }
		public void play_cancel() { play_system("Cancel"); }
		public void play_buzzer() { play_system("Buzzer"); }
		public void play_equip() { play_system("Equip"); }
		public void play_save() { play_system("Save"); }
		public void play_load() { play_system("Load"); }
		public void play_shop() { play_system("Shop"); }
		public void play_use_item() { play_system("Item"); }
		public void play_use_skill() { play_system("Skill"); }
		public void play_actor_damage() { play_system("ActorDamage"); }
		public void play_actor_collapse() { play_system("ActorCollapse"); }
		public void play_enemy_damage() { play_system("EnemyDamage"); }
		public void play_enemy_collapse() { play_system("EnemyCollapse"); }
		public void play_recovery() { play_system("Recovery"); }
		public void play_miss() { play_system("Miss"); }
		public void play_evasion() { play_system("Evasion"); }

		/// <summary>
		/// Forgets the system sounds kept here, so they load again (after new content arrived).
		/// </summary>
		public void ClearDictionaries()
		{
			system_sounds.Clear();
		}
		#endregion

		/// <summary>
		/// Runs the fades, restarts the BGM when an ME has ended and drops finished sound effects.
		/// </summary>
		public void update(float elapsed)
		{
			if (music_fade > 0)
			{
				music_fade -= elapsed;
				if (music_fade <= 0) stop_song();
				else MediaPlayer.Volume = _music_volume * song_level * music_fade / music_fade_time;
			}
			if (bgs_fade > 0)
			{
				bgs_fade -= elapsed;
				if (bgs_fade <= 0) stop_bgs_instance();
				else bgs_instance.Volume = bgs_volume * bgs_fade / bgs_fade_time;
			}
			if (current_me != null && !deactivated && MediaPlayer.State == MediaState.Stopped)
				stop_ME();
			se_instances.RemoveAll(i => { if (i.State != SoundState.Stopped) return false; i.Dispose(); return true; });
		}

		/// <summary>
		/// Pauses music and background sound while the game is in the background.
		/// </summary>
		public void OnGameDeActivated()
		{
			deactivated = true;
			pause_song();
			pause_bgs_instance();
		}

		public void OnGameActivated()
		{
			deactivated = false;
			pause_song();
			pause_bgs_instance();
		}

		/// <summary>
		/// Restarts the BGM and BGS that should be playing but were stopped while the game was away
		/// (the platform may release the players).
		/// </summary>
		public void CheckResume()
		{
			if (LastBGM != null && current_me == null && (current_song == null || MediaPlayer.State == MediaState.Stopped))
			{ current_song = null; play_bgm(LastBGM); }
			if (LastBGS != null && (bgs_instance == null || bgs_instance.IsDisposed || bgs_instance.State == SoundState.Stopped))
			{ stop_bgs_instance(); play_bgs(LastBGS); }
		}

		public void dispose()
		{
			stop_SE();
			stop_BGS();
			LastBGM = null;
			stop_song();
			system_sounds.Clear();
		}

		static void report(Exception e, string name)
		{
			InsightsPool.AddMessage(e).Parameters["Message"] = "++   Sound " + name + " could not play";
		}
	}
}
