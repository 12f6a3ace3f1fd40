// Stand-in for the Unity engine: AudioSource (no sound; keeps the play state and position in game time).
namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool loop;
        public bool mute;
        public bool playOnAwake = true;
        public float spatialBlend;
        public float dopplerLevel = 1f;

        bool _playing;
        bool _paused;
        float _startTime;   // Time.time at which the clip's position was 0, while playing
        float _position;    // seconds into the clip, while stopped or paused

        // A clip that doesn't loop stops once its length has passed; no clip, nothing plays.
        void CheckEnd()
        {
            if (_playing && !_paused && (clip == null || (!loop && Time.time - _startTime >= clip.length)))
                Stop();
        }

        float Position
        {
            get
            {
                CheckEnd();
                if (!_playing || _paused)
                    return _position;
                float elapsed = Time.time - _startTime;
                return clip.length > 0f ? elapsed % clip.length : 0f;
            }
        }

        // False once stopped, finished or paused.
        public bool isPlaying
        {
            get
            {
                CheckEnd();
                return _playing && !_paused;
            }
        }

        // The position in samples; setting it seeks.
        public int timeSamples
        {
            get { return clip != null ? (int)(Position * clip.frequency) : 0; }
            set
            {
                float position = clip != null ? (float)value / clip.frequency : 0f;
                CheckEnd();
                if (_playing && !_paused)
                    _startTime = Time.time - position;
                else
                    _position = position;
            }
        }

        // Restarts a playing clip; otherwise plays from the set or paused position.
        public void Play()
        {
            if (clip == null)
                return;
            CheckEnd();
            float position = _playing && !_paused ? 0f : _position;
            _playing = true;
            _paused = false;
            _startTime = Time.time - position;
        }

        public void Stop()
        {
            _playing = false;
            _paused = false;
            _position = 0f;
        }

        public void Pause()
        {
            if (!isPlaying)
                return;
            _position = Position;
            _paused = true;
        }

        public void UnPause()
        {
            if (!_paused)
                return;
            _paused = false;
            _startTime = Time.time - _position;
        }
    }
}
