/*
 * Scales a target once at Start to match a ward's radius, e.g. radius 20 over a default of 10
 * doubles it.
 */
using RoR2;
using UnityEngine;

namespace ChampionsRingCore
{
    public class SyncWardSize : MonoBehaviour
    {
        public GameObject target;
        public BuffWard ward;
        public float defaultRadius;

        public void Start()
        {
            target.transform.localScale *= (ward.radius / defaultRadius);
        }
    }
}
