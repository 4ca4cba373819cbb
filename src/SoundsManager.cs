/*
 * Keeps the sound and music on/off flags, saved as 1 or 0 through PlayerPrefsManager's OnLoad and
 * OnSave, and raises an event whenever either changes. OnAwake builds a lookup from SoundAction to
 * prefab and one inactive instance per action, which PlaySound then reuses, re-parents, scales and
 * plays. Music is switched by a coroutine that fades the current clip out and a clip loaded from
 * Resources in. SoundEnabled and MusicEnabled are shared by MuteCheck, PlaySound and the music
 * coroutine to decide muting.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using GameSparks.Core;

public class SoundsManager: PlayerPrefsManager<SoundsManager>
{
  const string SoundEnabledKey = "SoundEnabled";
  const string MusicEnabledKey = "MusicEnabled";

  public bool SoundEnabled { get; private set; }
  public bool MusicEnabled { get; private set; }

  public event UnityAction<bool> OnSoundEnabledChanged
  {
    add{ onSoundEnabledChanged.AddListener(value); }
    remove{ onSoundEnabledChanged.RemoveListener(value); }
  }
  public event UnityAction<bool> OnMusicEnabledChanged
  {
    add{ onMusicEnabledChanged.AddListener(value); }
    remove{ onMusicEnabledChanged.RemoveListener(value); }
  }

  [SerializeField] AudioSource musicPlayer           = null;
  SoundMusic                   currentMusic          = SoundMusic.None;

  [SerializeField] bool        defaultSoundEnabled   = true;
  [SerializeField] bool        defaultMusicEnabled   = true;

  /// <summary>
  /// Multiplier applied to a sound's maximum volume when it is attached to a boat owned by a
  /// non-local user.
  /// </summary>
  [SerializeField][Range(0, 1)] float                    ratioVolumeNonLocal  = 1;
  [SerializeField] List<SoundPlayer>                     soundPlayerPrefabs   = new List<SoundPlayer>();
  /// <summary>
  /// When several prefabs share a SoundAction, the last one in the list wins here (OnAwake
  /// overwrites).
  /// </summary>
  Dictionary<SoundAction, SoundPlayer>                   prefabs              = new Dictionary<SoundAction, SoundPlayer>();
  [SerializeField] UnityEventBool                        onSoundEnabledChanged = new UnityEventBool();
  [SerializeField] UnityEventBool                        onMusicEnabledChanged = new UnityEventBool();
  /// <summary>
  /// Holds one reusable instance per SoundAction; OnAwake keeps the first instance created for an
  /// action, and PlaySound replaces an entry that has become null.
  /// </summary>
  Dictionary<SoundAction, SoundPlayer>                   preSounds             = new Dictionary<SoundAction, SoundPlayer>();

  /// <summary>
  /// Acts only on a real change, so listeners fire once per transition; MuteCheck then applies the
  /// new mute state to every active SoundPlayer and to the music player.
  /// </summary>
  public void SetupSoundEnabled(bool enabled)
  {
    if (enabled != this.SoundEnabled)
    {
      Debug.Log("Changing SoundEnabled from " + this.SoundEnabled + " to " + enabled);
      this.SoundEnabled = enabled;
      this.onSoundEnabledChanged.Invoke(enabled);
      this.MuteCheck();
    }
  }

  public void SetupMusicEnabled(bool enabled)
  {
    if (enabled != this.MusicEnabled)
    {
      Debug.Log("Changing MusicEnabled from " + this.MusicEnabled + " to " + enabled);
      this.MusicEnabled = enabled;
      this.onMusicEnabledChanged.Invoke(enabled);

      this.MuteCheck();
      // Turning music on restarts the last requested track through the fade coroutine.
      if (this.MusicEnabled)
      {
        this.SetupMainMusic(this.currentMusic);
      }
      else
      {
      }
    }
  }

  protected override void OnLoad()
  {
    // A stored value above zero means enabled; the inspector default applies when no key exists.
    // Because the properties start false, loading false raises no event.
    int soundEnabled = this.GetInt(SoundEnabledKey, this.defaultSoundEnabled ? 1 : 0);
    bool boolSound = soundEnabled > 0;

    int musicEnabled = this.GetInt(MusicEnabledKey, this.defaultMusicEnabled ? 1 : 0);
    bool boolMusic = musicEnabled > 0;

    this.SetupSoundEnabled(boolSound);
    this.SetupMusicEnabled(boolMusic);
  }

  protected override void OnSave()
  {
    this.SetInt(SoundEnabledKey, this.SoundEnabled ? 1 : 0);
    this.SetInt(MusicEnabledKey, this.MusicEnabled ? 1 : 0);
  }

  protected override void OnAwake()
  {
    base.OnAwake();
    foreach (SoundPlayer prefab in this.soundPlayerPrefabs)
    {
      if (prefab != null && prefab.SoundAction != SoundAction.None)
      {
        prefabs[prefab.SoundAction] = prefab;
        
        // The instance is kept inactive under this manager so PlaySound can reuse it instead of
        // instantiating on every call.
        SoundPlayer instance = UnityEngine.Object.Instantiate<SoundPlayer>(prefab);

        instance.gameObject.SetActive(false);
        instance.transform.SetParent(this.transform, false);

        if(!preSounds.ContainsKey(prefab.SoundAction)){
          preSounds.Add(prefab.SoundAction, instance);
        }
      }
    }
  }

  /// <summary>
  /// Returns null for SoundAction.None, an action with no prefab, or a prefab without a
  /// SoundPlayer; otherwise returns the reused or new instance.
  /// </summary>
  public SoundPlayer PlaySound(SoundAction soundAction, Transform parent = null, bool canStopAndPlay=true, float volume = 1)
  {
    SoundPlayer prefab;
    if (soundAction != SoundAction.None && prefabs.TryGetValue(soundAction, out prefab) && prefab != null)
    {
      SoundPlayer instance = prefab.GetComponent<SoundPlayer>();
      if(instance == null){
        return null;
      }
      // A stored instance that is null (including a destroyed Unity object) is replaced by a fresh
      // instantiation.
      if(preSounds.ContainsKey(soundAction) && preSounds[soundAction] != null){
        instance = preSounds[soundAction];
      } else {
        instance = UnityEngine.Object.Instantiate<SoundPlayer>(prefab);
        if(preSounds.ContainsKey(soundAction)){
          preSounds[soundAction] = instance;
        } else {
          preSounds.Add(soundAction, instance);
        }
      }
      // Mute is reapplied here because MuteCheck only reaches active objects. MaxVolume is reset
      // from the prefab on each call, so the non-local ratio doesn't compound: with a ratio of
      // 0.5, repeated calls stay at 0.5 instead of 0.25.
      instance.GetComponent<AudioSource>().mute = !this.SoundEnabled;
      instance.MaxVolume = prefab.MaxVolume;

      if (parent == null)
      {
        instance.transform.SetParent(this.transform, false);
      }
      else
      {
        instance.transform.SetParent(parent, false);
        var boat = parent.GetComponent<Boat>();
        if (boat != null && boat.User != null && !boat.User.IsLocal)
        {
          // The prefab's MaxVolume is lowered for boats of other players: with a ratio of 0.5, a
          // MaxVolume of 1 becomes 0.5.
          instance.MaxVolume *= this.ratioVolumeNonLocal;
        }
      }
      // The final volume is volume times MaxVolume, e.g. 0.8 × 0.5 gives 0.4.
      SetUpVolume(instance, volume);
      
      // With canStopAndPlay false, a sound already playing is left running rather than restarted.
      if (canStopAndPlay || !instance.IsPlaying){
        instance.Play();
      }
      return instance;
    }
    return null;
  }

  /// <summary>
  /// Deactivates rather than destroys, so the instance stays in preSounds for reuse.
  /// </summary>
  public void StopSound(SoundPlayer player)
  {
    if (player != null)
    {
      player.gameObject.SetActive(false);
    }
  }

  public void SetUpVolume(SoundPlayer player, float ratio)
  {
    if (player == null)
    {
      return;
    }
    AudioSource source = player.GetComponent<AudioSource>();
    if (source != null)
    {
      float newVolume;
      // The AudioSource volume is assigned only when the computed value differs.
      if ((newVolume = ratio * player.MaxVolume) != source.volume)
      {
        source.volume = newVolume;
      }
    }
  }

  void MuteCheck(){
    // FindObjectsOfType returns only active objects; inactive pooled instances get their mute
    // state in PlaySound.
    SoundPlayer[] players = FindObjectsOfType<SoundPlayer>();
    foreach(SoundPlayer player in players){
      player.GetComponent<AudioSource>().mute = !this.SoundEnabled;
    }
    this.musicPlayer.mute = !this.MusicEnabled;
  }

  public void KillAll2DSounds()
  {
    // Without includeInactive this finds only active players under this manager; sounds parented
    // elsewhere, such as to a boat, are not stopped.
    SoundPlayer[] players = this.transform.GetComponentsInChildren<SoundPlayer>();
    foreach (SoundPlayer player in players)
    {
      if (player != null)
      {
        player.gameObject.SetActive(false);
      }
    }
    this.musicPlayer.Stop();
  }

  /// <summary>
  /// currentMusic is recorded even when the object is inactive, so enabling music later can restart
  /// it; StopAllCoroutines cancels a fade in progress along with any other coroutine on this
  /// component.
  /// </summary>
  public void SetupMainMusic(SoundMusic soundMusic)
  {
    this.currentMusic = soundMusic;
    if (this.gameObject.activeInHierarchy)
    {
      base.StopAllCoroutines();
      base.StartCoroutine(this.SetupMainMusicCoroutine(soundMusic));
    }
  }

  /// <summary>
  /// Each fade advances timer by twice the frame time, so it lasts about half a second, about 30
  /// frames at 60 fps. With music disabled only one frame is yielded and the clip is untouched.
  /// </summary>
  System.Collections.IEnumerator SetupMainMusicCoroutine(SoundMusic newMusic)
  {
    if (this.MusicEnabled)
    {
      this.musicPlayer.mute = !this.MusicEnabled;
      //fade down
      float timer = 0;
      while (timer < 1)
      {
        this.musicPlayer.volume = 1 - timer;
        timer += Time.deltaTime * 2;
        yield return null;
      }

      this.musicPlayer.clip = null;
      if (newMusic != SoundMusic.None)
      {
        // The clip path is "Music/" followed by the enum member name.
        this.musicPlayer.clip = Resources.Load<AudioClip>("Music/" + newMusic);
        this.musicPlayer.Play();

        //fade up
        timer = 0;
        while (timer < 1)
        {
          this.musicPlayer.volume = timer;
          timer += Time.deltaTime * 2;
          yield return null;
        }

        // The loop exits once timer reaches 1, after last assigning a value below 1, so full
        // volume is set explicitly.
        this.musicPlayer.volume = 1;
      }
    }
    yield return null;
  }

  /// <summary>
  /// Sets Mute on the toggle's PlaySound component; a null toggle or a toggle without that
  /// component is ignored, as in UnmuteToggle.
  /// </summary>
  public void MuteToggle(Toggle toggle)
  {
    if (toggle != null)
    {
      PlaySound sound = toggle.GetComponent<PlaySound>();
      if (sound != null)
      {
        sound.Mute = true;
      }
    }
  }

  public void UnmuteToggle(Toggle toggle)
  {
    if (toggle != null)
    {
      PlaySound sound = toggle.GetComponent<PlaySound>();
      if (sound != null)
      {
        sound.Mute = false;
      }
    }
  }
}
