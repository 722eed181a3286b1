namespace FactoryIO.Scripting
{
    /// <summary>
    /// The script console's "audio": sound on or off and the volume (0..1); reset, used by the Options window, puts
    /// both back to their defaults.
    /// </summary>
    public class AudioProxy
    {
        private readonly Audio _audio;

        internal AudioProxy(Audio audio)
        {
            _audio = audio;
        }

        public bool enabled
        {
            get { return _audio.EnableSound; }
            set { _audio.EnableSound = value; }
        }

        public float volume
        {
            get { return _audio.Volume; }
            set { _audio.Volume = value; }
        }

        internal void reset()
        {
            _audio.Reset();
        }
    }
}
