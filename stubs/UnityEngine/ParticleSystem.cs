// Stand-in for the Unity engine: ParticleSystem (nothing is emitted; it is alive for a short fixed time once played).
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        const float Lifetime = 1f;

        float _startTime = Time.time;

        // Plays each time its object becomes active, as Unity's "play on awake" does.
        void OnEnable() { _startTime = Time.time; }

        public bool IsAlive(bool withChildren) { return Time.time - _startTime < Lifetime; }
    }
}
