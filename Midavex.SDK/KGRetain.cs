/*
 * Keeps one game object alive across scene loads: each instance marks itself persistent when it
 * wakes, then destroys its own object if another instance already exists.
 */
using Midavex.Base;
using Midavex.Impl;
using Midavex.SDK;
using UnityEngine;

namespace Midavex.SDK
{
    /**
     * @if English
     * @brief MonoBehavior class that does not delete the game object in the switch scene.
     * @elseif Korean
     * @brief 씬 전환시 게임 오브젝트를 삭제하지 않는 MonoBehavior 클래스
     * @endif
     */
    [DisallowMultipleComponent]
    public sealed class KGRetain : MonoBehaviour
    {
        private static KGRetain instance;

        private void Awake()
        {
            KGDebug.Verbose("KGRetain::Awake()");

            DontDestroyOnLoad(gameObject);

            // Checking duplication
            if(instance != null && instance != this)
            {
                // An earlier copy is already retained.
                Destroy(gameObject);
                return;
            }

            instance = this;
        }
    }
}
