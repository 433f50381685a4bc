// Stand-in for the engine's Android services (Millipede.Droid audio, resource loader, orientation) and Millipede's interface orientation.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Millipede.Core;

namespace Millipede
{
    public static class InterfaceOrient
    {
        public enum Orientations { Landscape }
    }
}

namespace Millipede.Droid
{
    public class Orientation
    {
    }

    /// <summary>Lists the audio files under Assets/audio of the app folder.</summary>
    public class TK421ResourceLoader : ITK421ResourceLoader
    {
        public IEnumerable<string> AudioResourceNames
        {
            get
            {
                var folder = Path.Combine(AppContext.BaseDirectory, "Assets", "audio");
                return Directory.Exists(folder) ? Directory.GetFiles(folder).Select(Path.GetFileNameWithoutExtension).ToList() : new List<string>();
            }
        }

        public void LogResource(string name, string kind)
        {
            Logger.Warn("TK421ResourceLoader", "missing {0} resource {1}", kind, name);
        }
    }

    /// <summary>Records loaded sounds and logs what is played ("[Audio] play name"); the sound files are absent, so durations are 0 and only looping voices stay playing until cleared.</summary>
    public class AudioEngine : IAudioEngine
    {
        class Sound
        {
            public string Name, Group;
            public AudioPlayMode Mode;
        }

        class Voice : IAudioVoice
        {
            public Sound Sound;
            public double GetDuration() { return 0; }
        }

        readonly TK421ResourceLoader loader;
        readonly Dictionary<string, Sound> sounds = new Dictionary<string, Sound>();
        readonly List<Voice> playing = new List<Voice>();

        public AudioEngine(TK421ResourceLoader loader)
        {
            this.loader = loader;
            Enabled = true;
        }

        public bool Enabled { get; set; }

        public bool IsLoaded(string name) { return sounds.ContainsKey(name); }

        public object Load(string name, string group, bool stream, AudioPlayMode mode, int voiceCount)
        {
            var sound = new Sound { Name = name, Group = group, Mode = mode };
            sounds[name] = sound;
            return sound;
        }

        /// <summary>Null for a sound never loaded; interrupt stops the sound's voices still playing.</summary>
        public IAudioVoice Play(string name, float volume = 1, float pan = 0, bool interrupt = true)
        {
            if (!sounds.TryGetValue(name, out var sound))
            {
                Console.WriteLine("[Audio] play " + name + " (not loaded)");
                return null;
            }
            if (interrupt) Stop(playing.Where(v => v.Sound == sound));
            var voice = new Voice { Sound = sound };
            if (!Enabled) return voice;
            Console.WriteLine("[Audio] play " + name + (sound.Mode == AudioPlayMode.Loop ? " (loop)" : ""));
            if (sound.Mode == AudioPlayMode.Loop) playing.Add(voice);
            return voice;
        }

        public void ClearSound(string name)
        {
            Stop(playing.Where(v => v.Sound.Name == name));
            sounds.Remove(name);
        }

        public void ClearGroup(string group)
        {
            Stop(playing.Where(v => v.Sound.Group == group));
        }

        /// <summary>
        /// Pausing and resuming only write a log line here and leave the looping voices in the
        /// playing list, unlike a sounding engine, which silences and restarts its output.
        /// </summary>
        public void PauseOutput() { Console.WriteLine("[Audio] output paused"); }

        public void ResumeOutput() { Console.WriteLine("[Audio] output resumed"); }

        void Stop(IEnumerable<Voice> voices)
        {
            foreach (var voice in voices.ToList())
            {
                playing.Remove(voice);
                Console.WriteLine("[Audio] stop " + voice.Sound.Name);
            }
        }
    }
}
