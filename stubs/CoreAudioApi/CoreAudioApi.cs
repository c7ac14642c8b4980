// Stand-in for the Windows Core Audio wrapper (namespace CoreAudioApi) that volume calls, for
// machines without Windows audio. It holds only the members volume uses. The audio device is a
// text file of the active render endpoints, one a line, "ID level muted" (invariant culture), the
// first line the default endpoint. Its path is COREAUDIO_ENDPOINTS, else endpoints.txt beside
// this assembly.
namespace CoreAudioApi
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Text;

    public enum EDataFlow
    {
        eRender
    }

    public enum ERole
    {
        eMultimedia
    }

    public enum EDeviceState
    {
        DEVICE_STATE_ACTIVE = 1
    }

    public class AudioVolumeNotificationData
    {
    }

    public delegate void AudioEndpointVolumeNotificationDelegate(AudioVolumeNotificationData data);

    /// <summary>
    /// The level and mute of one endpoint. There is one per endpoint in the process, whichever
    /// MMDevice hands it out, so a handler stays attached when the endpoint is fetched again.
    /// </summary>
    public class AudioEndpointVolume
    {
        private float level;
        private bool mute;

        public event AudioEndpointVolumeNotificationDelegate OnVolumeNotification;

        public float MasterVolumeLevelScalar
        {
            get
            {
                lock (Endpoints.All)
                {
                    return this.level;
                }
            }
            set
            {
                Endpoints.Set(this, value, this.mute);
            }
        }

        public bool Mute
        {
            get
            {
                lock (Endpoints.All)
                {
                    return this.mute;
                }
            }
            set
            {
                Endpoints.Set(this, this.level, value);
            }
        }

        /// <summary>
        /// Takes a new level and mute, and notifies only when either really changed.
        /// </summary>
        internal void Take(float level, bool mute)
        {
            bool changed = level != this.level || mute != this.mute;
            this.level = level;
            this.mute = mute;
            AudioEndpointVolumeNotificationDelegate handler = this.OnVolumeNotification;
            if (changed && handler != null)
            {
                handler(new AudioVolumeNotificationData());
            }
        }

        internal string Line(string id)
        {
            return id + " " + this.level.ToString("R", CultureInfo.InvariantCulture) + " " + this.mute;
        }
    }

    public class MMDevice
    {
        private readonly string id;
        private readonly AudioEndpointVolume volume;

        internal MMDevice(string id, AudioEndpointVolume volume)
        {
            this.id = id;
            this.volume = volume;
        }

        public string ID
        {
            get { return this.id; }
        }

        public AudioEndpointVolume AudioEndpointVolume
        {
            get { return this.volume; }
        }
    }

    public class MMDeviceCollection
    {
        private readonly List<MMDevice> devices;

        internal MMDeviceCollection(List<MMDevice> devices)
        {
            this.devices = devices;
        }

        public int Count
        {
            get { return this.devices.Count; }
        }

        public MMDevice this[int index]
        {
            get { return this.devices[index]; }
        }
    }

    public class MMDeviceEnumerator
    {
        public MMDevice GetDefaultAudioEndpoint(EDataFlow dataFlow, ERole role)
        {
            return Endpoints.Read()[0];
        }

        public MMDeviceCollection EnumerateAudioEndPoints(EDataFlow dataFlow, EDeviceState dwStateMask)
        {
            return new MMDeviceCollection(Endpoints.Read());
        }
    }

    /// <summary>
    /// The endpoints file and the one AudioEndpointVolume of each endpoint ID, in file order.
    /// </summary>
    internal static class Endpoints
    {
        internal static readonly Dictionary<string, AudioEndpointVolume> All =
            new Dictionary<string, AudioEndpointVolume>();

        private static readonly string FilePath = Environment.GetEnvironmentVariable("COREAUDIO_ENDPOINTS")
            ?? Path.Combine(Path.GetDirectoryName(typeof(Endpoints).Assembly.Location), "endpoints.txt");

        private static List<string> order = new List<string>();

        private static FileSystemWatcher watcher;

        /// <summary>
        /// Reads the file, creating it when missing, and hands each endpoint its level and mute.
        /// From the first read on, a change that another process writes into the file (the
        /// system mixer's stand-in) is read too, and notifies the endpoints it changed.
        /// </summary>
        internal static List<MMDevice> Read()
        {
            lock (All)
            {
                if (!File.Exists(FilePath))
                {
                    File.WriteAllText(FilePath, "Speakers 0.5 False\nHeadphones 0.5 False\n");
                }
                if (watcher == null)
                {
                    string full = Path.GetFullPath(FilePath);
                    watcher = new FileSystemWatcher(Path.GetDirectoryName(full), Path.GetFileName(full));
                    watcher.Changed += (sender, e) => Read();
                    watcher.EnableRaisingEvents = true;
                }
                order = new List<string>();
                foreach (string line in File.ReadAllLines(FilePath))
                {
                    string[] parts = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length != 3)
                    {
                        continue;
                    }
                    AudioEndpointVolume volume;
                    if (!All.TryGetValue(parts[0], out volume))
                    {
                        volume = All[parts[0]] = new AudioEndpointVolume();
                    }
                    order.Add(parts[0]);
                    volume.Take(float.Parse(parts[1], CultureInfo.InvariantCulture), bool.Parse(parts[2]));
                }
                return order.ConvertAll(id => new MMDevice(id, All[id]));
            }
        }

        internal static void Set(AudioEndpointVolume volume, float level, bool mute)
        {
            lock (All)
            {
                volume.Take(level, mute);
                StringBuilder text = new StringBuilder();
                foreach (string id in order)
                {
                    text.Append(All[id].Line(id)).Append('\n');
                }
                File.WriteAllText(FilePath, text.ToString());
            }
        }
    }
}
