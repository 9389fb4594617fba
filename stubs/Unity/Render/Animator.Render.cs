// Stand-in for UnityEngine.Animator's state part and AnimatorStateInfo (plain: the state is the one last played; nothing moves).
namespace UnityEngine
{
    public partial class Animator
    {
        AnimatorStateInfo m_State;

        public float speed { get; set; } = 1f;

        // The state named "Layer.State" or just "State" (on the base layer) becomes the current one.
        public void Play(string stateName)
        {
            string full = stateName.Contains('.') ? stateName : "Base Layer." + stateName;
            m_State = new AnimatorStateInfo(StringToHash(full), StringToHash(full.Substring(full.LastIndexOf('.') + 1)));
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => m_State;
    }

    public partial struct AnimatorStateInfo
    {
        readonly int m_Full, m_Short;
        internal AnimatorStateInfo(int fullPathHash, int shortNameHash) { m_Full = fullPathHash; m_Short = shortNameHash; }

        public bool IsName(string name)
        {
            int h = Animator.StringToHash(name);
            return m_Full != 0 && (h == m_Full || h == m_Short);
        }
    }
}
