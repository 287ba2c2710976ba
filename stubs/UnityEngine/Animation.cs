// Stand-in for the Unity engine (UnityEngine core): legacy Animation (it records whether it plays) and Animator.
namespace UnityEngine
{
    public class Animation : Behaviour
    {
        bool m_Playing;
        public bool isPlaying => m_Playing;
        public bool Play() { m_Playing = true; return true; }
        public void Stop() => m_Playing = false;
    }

    public class Animator : Behaviour
    {
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) { }
        // Leaves recorder playback mode, which this stand-in never enters.
        public void StopPlayback() { }
    }
}
