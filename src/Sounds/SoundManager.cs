/*
 * Singleton that plays sound effects and music by id, creating one AudioSource per id on its own
 * GameObject from clips in the SoundsPrefAsset and caching them in two dictionaries. Static
 * methods forward to the instance and do nothing, or return 0 or false, when none exists. Muting
 * works through volume: each source gets its category volume when that category's flag is on and 0
 * otherwise, so muted sources keep playing silently. Volumes and flags load from
 * PreviewLabs.PlayerPrefs in Awake and are written back only through Save.
 */
using System.Collections.Generic;
using Code.Sounds;
using UnityEngine;

namespace Sounds
{
  public class SoundManager : MonoBehaviour
  {
    /// <summary>
    /// Converts a delay in seconds to the sample count that AudioSource.Play(ulong) takes, e.g. 0.5
    /// s becomes 22050 samples.
    /// </summary>
    public const int SampleRate = 44100; 

    private static SoundManager _instance;

    public bool IsSoundPlaying;
    public bool IsMusicPlaying;

    public SoundsPrefAsset Asset;

    public float SoundVolume = 1;
    public float MusicVolume = 1;

    private Dictionary<string, AudioSource> _Sounds = new Dictionary<string, AudioSource>();
    private Dictionary<string, AudioSource> _Musics = new Dictionary<string, AudioSource>();

    /// <summary>
    /// Lazily finds a SoundManager in the scene when none has registered yet, e.g. when accessed
    /// before any Awake ran, and keeps it across scene loads.
    /// </summary>
    public static SoundManager Instance
    {
      get
      {
        if (_instance == null)
        {
          _instance = FindObjectOfType<SoundManager>();
          if (_instance != null)
          {
            DontDestroyOnLoad(_instance.gameObject);
          }
        }
    
        return  _instance; 
      }
    }
    
    public static void PlaySound(string soundId)
    {
      if (Instance == null)
      {
        return;
      }

      Instance.playSound(soundId);
    }

    public static void PlaySoundWithDelay(string soundId, float delay)
    {
      if (Instance == null)
      {
        return;
      }
      
      Instance.playSound(soundId, delay);
    }
    
    public static void PlayMusic(string soundId)
    {
      if (Instance == null)
      {
        return;
      }

      Instance.playMusic(soundId);
    }

    public static void PlayMusicWithDelay(string soundId, float delay)
    {
      if (Instance == null)
      {
        return;
      }
      
      Instance.playMusic(soundId, delay);
    }

    public static void SetSoundVolume(float volume)
    {
      if (Instance == null)
      {
        return;
      }
      
      Instance.setSoundVolume(volume);
    }
    
    public static void SetMusicVolume(float volume)
    {
      if (Instance == null)
      {
        return;
      }
      
      Instance.setMusicVolume(volume);
    }

    public static void SetSoundPlaying(bool playing)
    {
      if (Instance == null)
      {
        return;
      }
      
      Instance.setSoundPlaying(playing);
    }
    
    public static void SetMusicPlaying(bool playing)
    {
      if (Instance == null)
      {
        return;
      }
      
      Instance.setMusicPlaying(playing);
    }
    
    public static float GetSoundVolume()
    {
      if (Instance == null)
      {
        return 0;
      }
      
      return Instance.SoundVolume;
    }
    
    public static float GetMusicVolume()
    {
      if (Instance == null)
      {
        return 0;
      }
      
      return Instance.MusicVolume;
    }

    public static bool GetSoundPlaying()
    {
      if (Instance == null)
      {
        return false;
      }
      
      return Instance.IsSoundPlaying;
    }
    
    public static bool GetMusicPlaying()
    {
      if (Instance == null)
      {
        return false;
      }
      
      return Instance.IsMusicPlaying;
    }

    public static void Save()
    {
      if (Instance == null)
      {
        return;
      }
      
      Instance.SaveSettings();
    }
    
    /// <summary>
    /// The first instance to wake becomes the singleton and survives scene loads; any later one
    /// destroys its GameObject.
    /// </summary>
    private void Awake()
    {
      if (_instance == null)
      {
        _instance = this;
        DontDestroyOnLoad(this);
      }
      else if (this != _instance)
      {
        Destroy(gameObject); 
      }
      
      LoadSettings();
    }

    private void LoadSettings()
    {
      // Missing keys give sound volume 1, music volume 0.3 and both categories off; the
      // dictionaries are still empty here, so the setters only store the values.
      setSoundVolume(PreviewLabs.PlayerPrefs.GetFloat("SoundVolume", 1));
      setMusicVolume(PreviewLabs.PlayerPrefs.GetFloat("MusicVolume", 0.3f));
      setSoundPlaying(PreviewLabs.PlayerPrefs.GetBool("IsSoundPlaying", false));
      setMusicPlaying(PreviewLabs.PlayerPrefs.GetBool("IsMusicPlaying", false));
    }
    
    private void SaveSettings()
    {
      PreviewLabs.PlayerPrefs.SetFloat("SoundVolume", SoundVolume);
      PreviewLabs.PlayerPrefs.SetFloat("MusicVolume", MusicVolume);
      PreviewLabs.PlayerPrefs.SetBool("IsSoundPlaying", IsSoundPlaying);
      PreviewLabs.PlayerPrefs.SetBool("IsMusicPlaying", IsMusicPlaying);
      PreviewLabs.PlayerPrefs.Flush();
    }
    
    /// <summary>
    /// Each id gets one cached AudioSource, so a request for an id whose source is still playing is
    /// ignored, neither overlapped nor restarted. An id missing from the asset is dropped silently.
    /// </summary>
    private void playSound(string soundId, float delay = 0)
    {
      AudioSource sound = null;
      
      if (!_Sounds.ContainsKey(soundId))
      {
        sound = CreateAudioSource(soundId, false, SoundVolume);
        if (sound == null)
        {
          return;
        }

        _Sounds[soundId] = sound;
      }
      else
      {
        sound = _Sounds[soundId];
      }

      if (sound.isPlaying)
      {
        return;
      }
      
      sound.Play((ulong)(delay * SampleRate));

      // The new source was created at SoundVolume even when sounds are off; reapplying the current
      // flag sets every sound source, this one included, to 0 in that case.
      setSoundPlaying(IsSoundPlaying);
    }

    private void playMusic(string soundId, float delay = 0)
    {
      AudioSource sound = null;

      if (!_Musics.ContainsKey(soundId))
      {
        sound = CreateAudioSource(soundId, true, MusicVolume);
        if (sound == null)
        {
          return;
        }
        
        _Musics[soundId] = sound;
      }
      else
      {
        sound = _Musics[soundId];
      }
      
      if (sound.isPlaying)
      {
        return;
      }

      // Stops every music source so only one track plays; the requested one is already known not
      // to be playing.
      foreach (var s in _Musics.Values)
      {
        s.Stop();
      }
      
      sound.Play((ulong)(delay * SampleRate));
      
      setMusicPlaying(IsMusicPlaying);
    }

    private AudioSource CreateAudioSource(string soundId, bool loop, float volume)
    {
      var soundClip = Asset.GetSoundById(soundId);
      if (soundClip == null)
      {
        return null;
      }
      
      // Sources are added as components on this GameObject and are not removed here, one per
      // distinct id played.
      var audioSource = gameObject.AddComponent<AudioSource>();
      audioSource.clip = soundClip;
      audioSource.loop = loop;
      audioSource.volume = volume;
      
      return audioSource;
    }

    /// <summary>
    /// The stored volume is kept while muted, so turning the category back on restores it; e.g.
    /// volume 0.6 with sounds off gives sources 0, then 0.6 once enabled.
    /// </summary>
    private void setSoundVolume(float volume)
    {
      SoundVolume = volume;
      foreach (var sound in _Sounds.Values)
      {
        sound.volume = IsSoundPlaying ? SoundVolume : 0;
      }
    }

    private void setMusicVolume(float volume)
    {
      MusicVolume = volume;
      foreach (var music in _Musics.Values)
      {
        music.volume = IsMusicPlaying ? MusicVolume : 0;
      }
    }
    
    private void setSoundPlaying(bool playing)
    {
      IsSoundPlaying = playing;
      foreach (var sound in _Sounds.Values)
      {
        sound.volume = IsSoundPlaying ? SoundVolume : 0;
      }
    }
    
    private void setMusicPlaying(bool playing)
    {
      IsMusicPlaying = playing;
      foreach (var music in _Musics.Values)
      {
        music.volume = IsMusicPlaying ? MusicVolume : 0;
      }
    }
  }
}
