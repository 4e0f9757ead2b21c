using UnityEngine;

public class AudioVolumeUtil : MonoBehaviour {

	public bool mute = false;

	public float _volume = 1f;
	public float volume {
		// Muting reports zero without touching _volume, so unmuting restores the previous level.
		get{ return mute?0:_volume; }
		set{ _volume = value; }
	}

	public void UpdateVolume(float volume){
		_volume = volume;
		UpdateVolume();
	}

	public void UpdateVolume(bool mute){
		this.mute = mute;
		UpdateVolume();
	}

	/// <summary>
	/// Effective volume is this value times every AudioVolumeUtil directly above it, e.g. 0.5 under
	/// a parent at 0.4 plays at 0.2. Children are refreshed recursively so a parent change cascades
	/// down.
	/// </summary>
	public void UpdateVolume(){
		var audioSource = GetComponent<AudioSource>();
		if(audioSource != null) {
			audioSource.volume = volume;

			var curTransform = transform.parent;
			while(curTransform != null){
				var vol = curTransform.GetComponent<AudioVolumeUtil>();
				
				// only the unbroken chain of volume components above this one is taken into account
				if(vol==null) break; // stop at the first parent without a volume component
				
				audioSource.volume *= vol.volume; // multiply volumes to set the correct one
				
				curTransform = curTransform.parent;
			}
		}

		// Children are updated even when this object has no AudioSource, so a pure grouping node
		// still propagates.
		foreach(Transform n in this.transform){
			var childVolume = n.GetComponent<AudioVolumeUtil>();
			if(childVolume != null) childVolume.UpdateVolume();
		}
	}
}
