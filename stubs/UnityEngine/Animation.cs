// Stand-in for the Unity engine (UnityEngine core): legacy Animation and Animator (they record what plays).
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
        string m_State;
        // Host-facing: the state last passed to Play.
        public string currentState => m_State;
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) => m_State = stateName;
        // Leaves recorder playback mode, which this stand-in never enters.
        public void StopPlayback() { }
    }
}
