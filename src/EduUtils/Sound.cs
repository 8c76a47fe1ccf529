/*
 * Plays game sounds grouped by tag. SoundManager is a replaceable singleton holding every
 * SoundClip it made and one GameObject per tag. A SoundClip asks its manager for an AudioSource on
 * its first Play and keeps that source, so each clip gets its own source on its tag's object.
 * reset stops everything, destroys those objects and starts a fresh manager.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EduUtils.Sound
{
    public static class SoundTagsNames
    {
        public const string VOICE = "VOICE";
        public const string SFX = "SFX";
    }

    /// <summary>Keeps the sounds of the running game; each tag plays through AudioSources on its own object.</summary>
    public class SoundManager
    {
        private static SoundManager instance;

        private readonly List<SoundClip> sounds = new List<SoundClip>();
        private readonly Dictionary<string, GameObject> players = new Dictionary<string, GameObject>();

        public static void reset()
        {
            if (instance != null)
            {
                // Stops the old clips before their objects are destroyed. Clips kept from the old
                // manager still point at it, not at the new one.
                instance.StopAll();
                foreach (GameObject player in instance.players.Values)
                {
                    if (player != null)
                    {
                        Object.Destroy(player);
                    }
                }
            }
            instance = new SoundManager();
        }

        public static SoundManager getInstance()
        {
            if (instance == null)
            {
                instance = new SoundManager();
            }
            return instance;
        }

        public SoundClip addSound(AudioClip clip, string tag)
        {
            SoundClip sound = new SoundClip(this, clip, tag);
            sounds.Add(sound);
            return sound;
        }

        public List<SoundClip> addSounds(AudioClip[] clips, string tag)
        {
            List<SoundClip> added = new List<SoundClip>();
            // A null array adds nothing and returns an empty list rather than null.
            if (clips == null)
            {
                return added;
            }
            foreach (AudioClip clip in clips)
            {
                added.Add(addSound(clip, tag));
            }
            return added;
        }

        public bool IsPlaying(SoundClip sound)
        {
            return sound.IsPlaying;
        }

        public void StopAll()
        {
            foreach (SoundClip sound in sounds)
            {
                sound.Stop();
            }
        }

        internal AudioSource CreateSource(string tag)
        {
            GameObject player;
            // The null test uses Unity's equality, so a tag object destroyed elsewhere is replaced
            // by a new one.
            if (!players.TryGetValue(tag, out player) || player == null)
            {
                player = new GameObject("Sounds " + tag);
                players[tag] = player;
            }
            // Adds another AudioSource on each call, so clips of one tag can play at once, each
            // through its own source.
            return player.AddComponent<AudioSource>();
        }
    }

    /// <summary>One AudioClip of a SoundManager, played through its own AudioSource.</summary>
    public class SoundClip
    {
        private readonly SoundManager manager;
        private readonly AudioClip clip;
        private readonly string tag;
        private AudioSource source;

        internal SoundClip(SoundManager manager, AudioClip clip, string tag)
        {
            this.manager = manager;
            this.clip = clip;
            this.tag = tag;
        }

        public string Name
        {
            get { return clip.name; }
        }

        internal bool IsPlaying
        {
            // False until the clip's first Play, since the source is only made then.
            get { return source != null && source.isPlaying; }
        }

        public AudioSource Play()
        {
            if (source == null)
            {
                source = manager.CreateSource(tag);
            }
            source.clip = clip;
            // Set on each Play, so looping switched on through the returned source lasts only
            // until the next Play.
            source.loop = false;
            source.Play();
            return source;
        }

        internal void Stop()
        {
            if (source != null)
            {
                source.Stop();
            }
        }
    }
}
