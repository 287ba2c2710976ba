/*
 * Plays short sounds through Android's native SoundPool on a fixed set of channels, with all state
 * held in static fields set up by the first instance. Load opens an .mp3 asset, uses a MediaPlayer
 * only to read its length, and registers it with the pool. Play stops whatever a channel held,
 * then starts a clip on it and records its remaining time. Update counts these times down so that
 * IsPlaying can report whether a clip is still sounding. After EndLoad releases the MediaPlayer,
 * Load does nothing more.
 */
using UnityEngine;
using System.Collections.Generic;

public class AudioPlayer : MonoBehaviour
{
	/// <summary>
	/// Per-clip and per-channel state: id is the SoundPool sound id in clips and the
	/// stream id in a channel slot (0 means none); time is the clip length or seconds left.
	/// </summary>
	struct AudioPlayerData
	{
		public int id;
		public float time;
		public bool flag;
	}
	
	static AudioPlayer instance = null;
	
	static Dictionary<string, AudioPlayerData> clips = null;
	static AudioPlayerData[] streams = null;

	static AndroidJavaObject androidSoundPool = null;
	static AndroidJavaObject androidMediaPlayer = null;

	/// <summary>
	/// This sets both the number of channel slots and the pool's limit on simultaneous streams, and
	/// it is read once in Initialize; channel arguments must lie from 0 to numChannels-1.
	/// </summary>
	public int numChannels = 4;
	public bool sound = true;

	static bool paused = false;

	void Awake()
	{
		// Later instances skip setup and never count down or release the shared state.
		if (instance == null)
		{
			// Khai bao gia tri mac dinh 
			instance = this;
			
			Initialize();
		}
	}

	public static bool GetSound()
	{
		return instance.sound;
	}

	public static void SetSound(bool sound)
	{
		instance.sound = sound;
	}
	
	void Initialize()
	{
		clips = new Dictionary<string, AudioPlayerData>();
		streams = new AudioPlayerData[numChannels];
		
		int maxStreams = numChannels;
		int streamType = 3;
		int srcQuality = 0;
		androidSoundPool = new AndroidJavaObject("android.media.SoundPool", maxStreams, streamType, srcQuality);
		
		androidMediaPlayer = new AndroidJavaObject("android.media.MediaPlayer");
	}
	
	void OnDestroy()
	{
		// Only the instance that made the shared pool releases it.
		if (instance != this)
		{
			return;
		}
		if (androidMediaPlayer != null)
		{
			androidMediaPlayer.Call("release");
			androidMediaPlayer.Dispose();
			androidMediaPlayer = null;
		}
		
		if (androidSoundPool != null)
		{
			androidSoundPool.Call("release");
			androidSoundPool.Dispose();
			androidSoundPool = null;
		}
		
		streams = null;
		clips = null;
	}
	
	void Update()
	{
		// Only the instance counts down the shared channels, once a frame.
		if (instance == this && instance.sound && !paused)
		{
			float deltaTime = Time.deltaTime;
			if (deltaTime == 0.0f)
			{
				return;
			}

			for (int channel = 0; channel < instance.numChannels; channel++)
			{
				if (streams[channel].id != 0)
				{
					streams[channel].time -= deltaTime;
					// The time is clamped at 0 so that IsPlaying turns false once the clip length
					// has run out; a looping clip stays at infinity.
					if (streams[channel].time < 0.0f)
					{
						streams[channel].time = 0.0f;
					}
				}
			}
		}
	}

	public static void Load(string name)
	{
		// A name that is already loaded is skipped, and loading needs both native objects.
		if (androidSoundPool != null && androidMediaPlayer != null && !clips.ContainsKey(name))
		{
			using (AndroidJavaClass cls = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				using (AndroidJavaObject activity = cls.GetStatic<AndroidJavaObject>("currentActivity"))
				{
					using (AndroidJavaObject assetManager = activity.Call<AndroidJavaObject>("getAssets"))
					{
						using (AndroidJavaObject fd = assetManager.Call<AndroidJavaObject>("openFd", name + ".mp3"))
						{
							float time = 1.0f;
							long start = fd.Call<long>("getStartOffset");
							long length = fd.Call<long>("getLength");
							using (AndroidJavaObject file = fd.Call<AndroidJavaObject>("getFileDescriptor"))
							{
								androidMediaPlayer.Call("reset");
								androidMediaPlayer.Call("setDataSource", file, start, length);
								androidMediaPlayer.Call("prepare");
								int duration = androidMediaPlayer.Call<int>("getDuration");
								// getDuration returns milliseconds, so 2350 becomes 2.35 seconds.
								time = duration / 1000.0f;
							}

							// When load returns 0 the clip is not stored, so Play later plays
							// nothing for that name.
							int id = androidSoundPool.Call<int>("load", fd, 1);
							fd.Call("close");
							if (id != 0)
							{
								AudioPlayerData data = new AudioPlayerData();
								data.id = id;
								data.time = time;
								data.flag = true;
								clips.Add(name, data);
							}
						}
					}
				}
			}
		}
	}
	
	public static void Play(int channel, string name, float volume = 1.0f, bool loop = false)
	{
		if (androidSoundPool != null)
		{
			// Stopping first means a channel only ever holds one stream, even when the clip is not
			// found below.
			Stop(channel);

			AudioPlayerData data;
			if (Configuration.instance.SoundIsOn() && clips.TryGetValue(name, out data) && data.flag)
			{
				int priority = 0;
				int loopInt;
				if (loop)
				{
					// A value of -1 repeats forever, and the time is set to infinity so IsPlaying
					// stays true until Stop.
					loopInt = -1;
				}
				else
				{
					loopInt = 0;
				}
				float rate = 1.0f;
				int streamId = androidSoundPool.Call<int>("play", data.id, volume, volume, priority, loopInt, rate);
				if (streamId != 0)
				{
					streams[channel].id = streamId;
					streams[channel].time = loop ? float.PositiveInfinity : data.time;
				}
			}
		}
	}
	
	public static void Stop(int channel)
	{
		if (androidSoundPool != null)
		{
			if (streams[channel].id != 0)
			{
				androidSoundPool.Call("stop", streams[channel].id);
				streams[channel].id = 0;
				streams[channel].time = 0.0f;
			}
		}
	}
	
	public static bool IsPlaying(int channel)
	{
		if (androidSoundPool != null)
		{
			// This reads the countdown rather than asking the pool, so a paused clip still counts
			// as playing.
			return streams[channel].time != 0.0f;
		}

		return false;
	}

	public static void Pause()
	{
		if (androidSoundPool != null)
		{
			// The paused flag keeps repeated calls harmless and also freezes Update's countdown.
			if (!paused)
			{
				paused = true;
				androidSoundPool.Call("autoPause");
			}
		}
	}

	public static void Resume()
	{
		if (androidSoundPool != null)
		{
			if (paused)
			{
				paused = false;
				// If sound was turned off during the pause, the channels are stopped instead of
				// resumed.
				if (instance.sound)
				{
					androidSoundPool.Call("autoResume");
				}
				else
				{
					for (int channel = 0; channel < instance.numChannels; channel++)
					{
						Stop(channel);
					}
				}
			}
		}
	}
	
	public static void EndLoad()
	{
		if (androidMediaPlayer != null)
		{
			androidMediaPlayer.Call("release");
			androidMediaPlayer.Dispose();
			androidMediaPlayer = null;
		}
	}
}
