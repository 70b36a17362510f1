using UnityEngine;

namespace CheatboxPlusPlus
{
    /// <summary>The mod's component in the scene; coroutines run on it.</summary>
    internal class Runner : MonoBehaviour
    {
        internal static Runner instance;

        private void Awake()
        {
            instance = this;
        }
    }
}
