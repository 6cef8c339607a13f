/*
 * Snapshots every MasterAudio group bus volume at Awake, so later lookups return each bus's
 * starting volume by name.
 */
using UnityEngine;
using System.Collections.Generic;
using DarkTonic.MasterAudio;


public class SoundBuses : Singleton<SoundBuses> {

  Dictionary<string, float> busVolumes = new Dictionary<string, float>();

  void Awake() {
    foreach(var bus in MasterAudio.Instance.groupBuses) {
      busVolumes[bus.busName] = bus.volume;
    }
  }

  public float GetDefaultBusVolume(string busName) {
    if(busVolumes.ContainsKey(busName)) {
      return busVolumes[busName];
    }
  
    // Unknown bus names give zero instead of throwing.
    return 0f;
  }
}
