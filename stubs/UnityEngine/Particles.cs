// Stand-in for UnityEngine's ParticleSystem (engine stand-in; see README).
namespace UnityEngine
{
    /// <summary>Plain: Play and Stop switch the playing state (of the children too); nothing is emitted.</summary>
    public class ParticleSystem : Component
    {
        bool playing;

        public void Play(bool withChildren = true)
        {
            foreach (ParticleSystem ps in Targets(withChildren)) ps.playing = true;
        }

        public void Stop(bool withChildren = true)
        {
            foreach (ParticleSystem ps in Targets(withChildren)) ps.playing = false;
        }

        ParticleSystem[] Targets(bool withChildren)
        {
            return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        }
    }
}
