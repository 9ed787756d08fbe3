// Stand-in for the game, which can't be had here: the hand, the base of held objects and the pinned
// grenade with its rings, with only what the plugin, the example and the tests call. The ring's
// FVRUpdate is the game's plain pull step: one ring, one pin.
using System.Collections.Generic;
using UnityEngine;

namespace FistVR
{
    public struct HandInput
    {
        public bool TriggerPressed, GripPressed;
        public Vector3 VelLinearWorld;
    }

    public class FVRViveHand : MonoBehaviour
    {
        public HandInput Input;
    }

    public class FVRInteractiveObject : MonoBehaviour
    {
        public FVRViveHand m_hand;
        public bool IsHeld => m_hand != null;
        public void ForceBreakInteraction() => m_hand = null;
        public virtual void FVRUpdate() { }
    }

    public class PinnedGrenadePin : MonoBehaviour
    {
        public Rigidbody RootRigidbody;
    }

    public class PinnedGrenade : MonoBehaviour
    {
        public List<PinnedGrenadeRing> m_rings = new List<PinnedGrenadeRing>();
    }

    public class PinnedGrenadeRing : FVRInteractiveObject
    {
        public PinnedGrenade G;
        public PinnedGrenadePin Pin;
        public bool UsesSwapPin;
        public Mesh SwapPin;
        private float m_posMin = 0f;
        private float m_posMax = 0.1f;
        private float m_posCurrent;
        private bool m_hasPinDetached;
        private bool m_hasSwapped;

        public bool HasPinDetached() => m_hasPinDetached;

        // While held with its pin in, the ring follows the hand; at m_posMax the pin has detached.
        public override void FVRUpdate()
        {
            if (!IsHeld || m_hasPinDetached) return;
            m_posCurrent = Mathf.Clamp(m_hand.transform.localPosition.z, m_posMin, m_posMax);
            Vector3 lp = transform.localPosition;
            transform.localPosition = new Vector3(lp.x, lp.y, m_posCurrent);
            if (m_posCurrent >= m_posMax) m_hasPinDetached = true;
        }
    }
}
