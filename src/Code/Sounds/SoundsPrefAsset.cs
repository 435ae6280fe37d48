/*
 * Asset of id-to-clip pairs; GetSoundById returns the clip of the first entry whose id matches
 * exactly, or null when none matches.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Code.Sounds
{
  public class SoundsPrefAsset : ScriptableObject
  {
    public List<SoundPref> Sounds;
    
    public AudioClip GetSoundById(string id)
    {
      return Sounds
        .Where((sound) => sound.Id == id)
        .Select((sound) => sound.Sound)
        .FirstOrDefault();
    }
    
    [System.Serializable]
    public class SoundPref
    {
      public string Id;
      public AudioClip Sound;
    }
  }
}
