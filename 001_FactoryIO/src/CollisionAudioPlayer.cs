/*
 * Plays 3D collision sounds from a fixed pool of audio sources that Awake creates as child
 * objects, so Awake must run before any sound is queued. QueueCollisionSound first drops a contact
 * whose two objects already have a sound playing. It then takes an idle normal probe, or else a
 * flash probe, places it at the contact point, scales its volume by impact speed and plays a clip
 * picked by the unordered material pair. The material-to-clips map is copied into pairClips before
 * serialization and rebuilt from it afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;

public class CollisionAudioPlayer : MonoBehaviour, ISerializationCallbackReceiver
{
	[Serializable]
	public struct MaterialPair
	{
		public SoundMaterial material0;
		public SoundMaterial material1;
		/// <summary>
		/// Stores the two materials in ascending order, so (B, A) and (A, B) give equal keys and
		/// the lookup ignores which object came first.
		/// </summary>
		public MaterialPair(SoundMaterial soundMaterial0, SoundMaterial soundMaterial1)
		{
			if (soundMaterial1 < soundMaterial0)
			{
				var temp = soundMaterial0;
				soundMaterial0 = soundMaterial1;
				soundMaterial1 = temp;
			}
			material0 = soundMaterial0;
			material1 = soundMaterial1;
		}
	}

	[Serializable]
	public struct PairClips
	{
		public MaterialPair Pair;
		// List instead of array to be serializable
		public List<AudioClip> Clips;
	}

	/// <summary>
	/// A pooled audio source with full spatial blend, plus the two objects whose contact it last
	/// played, which the duplicate check compares against.
	/// </summary>
	private class CollisionProbe
	{
		public AudioSource Source { get; private set; }
		public Transform Transform { get; private set; }

		public GameObject ContactGO0 { get; set; }

		public GameObject ContactGO1 { get; set; }

		public CollisionProbe(Transform parent, string name, AudioMixerGroup output)
		{
			var go = new GameObject(name);
			Source = go.AddComponent<AudioSource>();
			Transform = go.transform;
			Source.spatialBlend = 1.0f;
			Source.outputAudioMixerGroup = output;
			Transform.parent = parent;
		}
	}

	public int normalProbeCount = 25;
	public AudioMixerGroup audioMixer;
	public float soundInverseGain = 35f;
	public float minSqrRelVelocity = 0.4f;

	public int flashProbeCount;

	[HideInInspector]
	public List<PairClips> pairClips = new List<PairClips>();

	/// <summary>
	/// Unity does not serialize dictionaries, so pairClips mirrors this map through the two
	/// serialization callbacks.
	/// </summary>
	Dictionary<MaterialPair, AudioClip[]> _clipsForMaterials = new Dictionary<MaterialPair, AudioClip[]>();

	int _normalProbeIndex;
	int _flashProbeIndex;

	CollisionProbe[] _normalProbes;
	CollisionProbe[] _flashProbes;

	public void OnBeforeSerialize()
	{
		pairClips.Clear();
		foreach (var keyValue in _clipsForMaterials)
		{
			pairClips.Add(new PairClips { Pair = keyValue.Key, Clips = keyValue.Value.ToList()});
		}
	}

	public void OnAfterDeserialize()
	{
		_clipsForMaterials.Clear();
		foreach (var pair in pairClips)
		{
			// Add throws if pairClips holds the same pair twice.
			_clipsForMaterials.Add(pair.Pair, pair.Clips.ToArray());
		}
	}

	private void Awake()
	{
		_normalProbes = new CollisionProbe[normalProbeCount];
		for (int i = 0; i < _normalProbes.Length; i++)
		{
			_normalProbes[i] = new CollisionProbe(transform, string.Format("Normal Probe {0}", i), audioMixer);
		}

		_flashProbes = new CollisionProbe[flashProbeCount];
		for (int i = 0; i < _flashProbes.Length; i++)
		{
			_flashProbes[i] = new CollisionProbe(transform, string.Format("Flash Probe {0}", i), audioMixer);
		}
	}

	public void QueueCollisionSound(BtCollisionSoundProducer.ContactData data)
	{
		var contactGO0 = data.Obj0.gameObject;
		var contactGO1 = data.Obj1.gameObject;

		if (CheckIfCollisionSoundAlreadyPlaying(contactGO0, contactGO1))
			return;

		CollisionProbe selectedProbe = null;
		// Checks each normal probe at most once, starting where the last search stopped. The index
		// stays on the chosen probe, so the next call finds it busy and moves on.
		for (int i = 0; i < _normalProbes.Length; i++)
		{
			if (!_normalProbes[_normalProbeIndex].Source.isPlaying)
			{
				selectedProbe = _normalProbes[_normalProbeIndex];
				break;
			}
			_normalProbeIndex = (_normalProbeIndex + 1) % normalProbeCount;
		}

		// When all normal probes are busy, a flash probe is taken in turn and cut off; with zero
		// flash probes the sound is skipped.
		if (selectedProbe == null && _flashProbes.Length > 0)
			selectedProbe = _flashProbes[_flashProbeIndex = (_flashProbeIndex + 1) % _flashProbes.Length];
		if (selectedProbe == null)
			return;

		selectedProbe.ContactGO0 = contactGO0;
		selectedProbe.ContactGO1 = contactGO1;

		selectedProbe.Transform.position = data.Point;

		// Volume follows the speed along the contact normal. For example, velocity (3,0,0) against
		// normal (1,0,0) gives 1 × 9 = 9, and 9/35 ≈ 0.26 gives a volume of about 0.33. Lerp
		// clamps, so values at or above soundInverseGain play at full volume.
		float velocityDirection = Mathf.Abs(Vector3.Dot(data.Velocity.normalized, data.Normal));
		float relVelocity = velocityDirection * data.Velocity.sqrMagnitude;
		float volume = Mathf.Lerp(0.1f, 1f, relVelocity / soundInverseGain);
		selectedProbe.Source.volume = volume;
		selectedProbe.Source.pitch = UnityEngine.Random.Range(0.9f, 1.1f);
		// The clip is null when no clips are registered for the material pair.
		selectedProbe.Source.clip = GetCollisionAudio(data.Obj0.collisionMaterial, data.Obj1.collisionMaterial);
		selectedProbe.Source.Play();
	}

	AudioClip GetCollisionAudio(SoundMaterial material0, SoundMaterial material1)
	{
		AudioClip[] clips;
		if (_clipsForMaterials.TryGetValue(new MaterialPair(material0, material1), out clips))
		{
			// The integer Random.Range excludes the upper bound, so every clip index can be
			// picked.
			return clips[UnityEngine.Random.Range(0, clips.Length)];
		}
		return null;
	}

	/// <summary>
	/// Matches the pair in either order and only on probes still playing, so objects from a
	/// finished sound never block a new one.
	/// </summary>
	bool CheckIfCollisionSoundAlreadyPlaying(GameObject contactGO0, GameObject contactGO1)
	{
		foreach (var normalProbe in _normalProbes)
		{
			if (normalProbe.Source.isPlaying)
			{
				if (normalProbe.ContactGO0 == contactGO0 && normalProbe.ContactGO1 == contactGO1)
					return true;

				if (normalProbe.ContactGO0 == contactGO1 && normalProbe.ContactGO1 == contactGO0)
					return true;
			}
		}

		foreach (var flashProbe in _flashProbes)
		{
			if (flashProbe.Source.isPlaying)
			{
				if (flashProbe.ContactGO0 == contactGO0 && flashProbe.ContactGO1 == contactGO1)
					return true;

				if (flashProbe.ContactGO0 == contactGO1 && flashProbe.ContactGO1 == contactGO0)
					return true;
			}
		}

		return false;
	}
}
