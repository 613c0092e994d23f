/*
 * Plays sound cues from sound banks that load on first use, all on one static audio engine, and
 * keeps each started cue with its optional world position in a shared list. Update must be called
 * each frame with the camera. It advances the engine, drops stopped cues and re-applies 3D
 * positions relative to that camera. PlayCue reads the effects volume from the options on every
 * call and positions a new cue against the last camera that Update saw. An options-change handler
 * keeps the cached effects volume in step.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using ZalteVan.ModelSpace.GameOptions;
using ZalteVan.ViewSpace.Cameras;
using System.Linq;

namespace ZalteVan.Controllers.Reports.Observers
{
  public static class AudioCentral
  {
    private static AudioCategory _DefaultCategory;
    private static readonly AudioEngine _AudioEngine;
    private static WaveBank _waveBank;

    /// <summary>
    /// Pairs a started cue with the world position it was played at; a null Pos means the cue is
    /// not placed in 3D.
    /// </summary>
    private class CueAndPos
    {
      public Cue Cue { get; private set; }
      public Vector3? Pos { get; private set; }

      public CueAndPos(Cue cue, Vector3? pos)
      {
        Cue = cue;
        Pos = pos;
      }
    }

    /// <summary>
    /// Holds each cue started here until Update or StopCue removes it; IsPlayingCue and StopCue
    /// search it by cue name.
    /// </summary>
    private static readonly List<CueAndPos> _CueList = new List<CueAndPos>();
    /// <summary>
    /// Caches one SoundBank per bank name, so each .xsb file is loaded once and then reused.
    /// </summary>
    private static readonly Dictionary<string, SoundBank> _SoundBankDict = new Dictionary<string, SoundBank>();

    /// <summary>
    /// The wave banks are created right after the engine, before GetCue can load any SoundBank. The
    /// handler subscription lasts for the life of the process.
    /// </summary>
    static AudioCentral()
    {
      _AudioEngine = new AudioEngine("Content/Audio/COH Audio Project.xgs");
      _waveBank = new WaveBank(_AudioEngine, "Content/Audio/CohWaves.xwb");
      _germanBank = new WaveBank(_AudioEngine, "Content/Audio/GermanVos.xwb");
      _russianBank = new WaveBank(_AudioEngine, "Content/Audio/RussianVos.xwb");
      _musicBank = new WaveBank(_AudioEngine, "Content/Audio/MusicBank.xwb");
      _DefaultCategory = _AudioEngine.GetCategory("Default");

      OptionManager.ChangingHandler += OptionManager_ChangingHandler;
    }

    private static void OptionManager_ChangingHandler()
    {
      // The option volume is scaled by 100, e.g. 0.6 becomes 60, which is the value later written
      // to each cue's Volume variable.
      _sfxVolume = OptionManager.Instance.SfxVolume() * 100;
    }

    private static ZalteVan.ViewSpace.Cameras.ICamera _lastCamera;
    private static float DefaultVolume = 1f;

    private static WaveBank _germanBank;
    private static WaveBank _russianBank;
    private static WaveBank _musicBank;

    public static void Update(ZalteVan.ViewSpace.Cameras.ICamera camera)
    {
      if (_AudioEngine == null) return;
      if(camera == null)return;
      _AudioEngine.Update();

      // Stopped cues are pruned first, so position updates and name lookups only see cues that are
      // still live.
      _CueList.RemoveAll(x => x.Cue.IsStopped);
      // Positions are re-applied only on the first call or when _lastCamera.AreEqual(camera)
      // returns true; otherwise this frame only records the new camera.
      if (_lastCamera == null || _lastCamera.AreEqual(camera))
      {
        _CueList.ForEach(x => UpdateSoundAndPos(x, camera));
      }

      _lastCamera = camera;
    }

    private static void UpdateSoundAndPos(CueAndPos x, ICamera camera)
    {
      if (x.Cue.IsPlaying)
      {
        UpdateSoundPosition(x.Cue, x.Pos, camera.GetPosition(), camera.GetForward(), camera.GetUp());
      }      
    }

    private static void UpdateSoundPosition(Cue cue, Vector3? soundPos, Vector3 camPos,
      Vector3 camForward, Vector3 camUp)
    {
      // Cues started without a position are left unplaced.
      if (!soundPos.HasValue) return;

      AudioEmitter emitter = new AudioEmitter {Position = soundPos.Value};

      AudioListener listener = new AudioListener
      {
        Position = camPos,
        Forward = camForward,
        Up = camUp
      };

      Vector3.Distance(soundPos.Value, camPos);

      cue.Apply3D(listener, emitter);
    }

    public static Cue GetCue(String soundBankName, String cueName)
    {
      if (soundBankName == null) return null;
      if (cueName == null) return null;

      SoundBank soundBank;
      // The bank name becomes a file path, e.g. "Voices" loads Content/Audio/Voices.xsb.
      if (!_SoundBankDict.TryGetValue(soundBankName, out soundBank))
      {
        soundBank = new SoundBank(_AudioEngine, "Content/Audio/" + soundBankName + ".xsb");
        _SoundBankDict[soundBankName] = soundBank;
      }
      _AudioEngine.Update();
      
      Cue cue = null;
      // An ArgumentException from SoundBank.GetCue is swallowed, so the caller gets null instead.
      try
      {
        cue = soundBank.GetCue(cueName);        
      }
      catch(ArgumentException)
      {}
      
      return cue;
    }

    public static void PlayCueIfNew(String soundBankName, String cueName, Vector3? pos)
    {
      if (IsPlayingCue(soundBankName, cueName)) return;
      PlayCue(soundBankName, cueName, pos);
    }

    public static void PlayCue(String soundBankName, String cueName, Vector3? pos)
    {
      // The volume is re-read on every play, so a zero effects volume skips the cue entirely
      // without creating it.
      _sfxVolume = OptionManager.Instance.SfxVolume()*100;
      if (_sfxVolume <= 0)
        return;
      
      Cue cue = GetCue(soundBankName, cueName);
      if (cue != null)
      {

        // Applying 3D before Play makes the cue start at its position instead of waiting for the
        // next Update; before the first Update there is no camera, so the cue plays unplaced.
        if (_lastCamera != null)
        {
          UpdateSoundPosition(cue, pos, _lastCamera.GetPosition(), _lastCamera.GetForward(), _lastCamera.GetUp());
        }

        _CueList.Add(new CueAndPos(cue, pos));
        cue.SetVariable("Volume", _sfxVolume);
        cue.Play();
      }
    }

    /// <summary>
    /// Unlike PlayCue, this uses the caller's volume as given instead of the option value and never
    /// places the cue in 3D.
    /// </summary>
    public static void PlayCueIfNew(String soundBankName, String cueName, float volume)
    {
      if (volume <= 0) return;
      if (IsPlayingCue(soundBankName, cueName)) return;

      Cue cue = GetCue(soundBankName, cueName);
      if (cue != null)
      {
        _CueList.Add(new CueAndPos(cue, null));
        cue.SetVariable("Volume", volume);
        cue.Play();
      }
    }
    
    /// <summary>
    /// Matches on cue name only; soundBankName is not consulted, so a cue with the same name from
    /// any bank counts as playing.
    /// </summary>
    public static bool IsPlayingCue(string soundBankName, string cueName)
    {
      return _CueList.Any(x => x.Cue.Name == cueName);
    }

    public static void StopCue(string soundBankName, string cueName)
    {
      // Each live cue with that name is stopped before the list is pruned, so the loop never walks
      // a list it is changing.
      foreach(CueAndPos c in _CueList)
      {
        if (c.Cue.Name == cueName)
        {
          c.Cue.Stop(AudioStopOptions.AsAuthored);          
        }
      }

      _CueList.RemoveAll(x => x.Cue.Name == cueName);
    }

    /// <summary>
    /// Starts at 100 until PlayCue or the options handler overwrites it.
    /// </summary>
    private static float _sfxVolume = 100;

    private static float? _updateLastVolume;
  }
}
