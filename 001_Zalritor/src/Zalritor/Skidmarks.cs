/*
 * Watches one wheel's ground contact each physics step and drives its tyre smoke, skid audio and
 * skid trail from how far the tyre slips. Awake resolves the WheelCollider, falling back to one on
 * the same object and disabling the component if none exists. Start removes the component on maps
 * where skidmarks are turned off. FixedUpdate compares both slip values with m_SlipLimit.
 */
using UnityEngine;

namespace Zalritor {
    public class Skidmarks : MonoBehaviour
    {
        public float skidmarkWidth = 1f;
        public int maxMarks = 64;                   // maximum number of skidmarks before wrapping
        public float groundOffset = 0.02f;
        public float minDistance = 1f;              // distance traveled before updating
        public float addVelocityPos = 0.05f;        // how much velocity moves the point in world space
        [SerializeField] float m_SlipLimit;
        /// <summary>
        /// Latch so that PlayAudio and StopAudio each run once per skid rather than on every
        /// physics step.
        /// </summary>
        public bool PlayingAudio = false;
        int indexShift = 0;
        int numMarks = 0;
        Mesh mesh = null;
        GameObject meshObj = null;
        int cframe = 0;
        WheelEffects wheelFX;
        bool updated = false;
        public WheelCollider wheelCol;               // the wheel collider
        public bool isMudWater;
        public Material mat;
        Transform tf;
        Transform worldTF;
        Vector3 prevPos;        // previous position in world space
        PlayerEntity car;

        void Awake()
        {
            tf = this.transform;
            car = tf.root.GetComponent<PlayerEntity>();
            // A collider assigned in the Inspector is kept; only an empty field is filled from
            // this object.
            if (!wheelCol)
            {
                wheelCol = GetComponent<WheelCollider>();
            }
            wheelFX = GetComponent<WheelEffects>();
            if (wheelCol == null) 
            {
                enabled = false;
            }
        }

        void Start()
        {
            if (!GameData.s.curMapInfo.skidmarksEnabled)
            {
                GameObject.Destroy(this);
                return;
            }
        }

        void FixedUpdate()
        {
            WheelHit wheelHit;
            wheelCol.GetGroundHit(out wheelHit);
                
            // Slip in either direction alone is enough. With m_SlipLimit at 0 this test always
            // passes, so smoke is emitted on every step.
            if (Mathf.Abs(wheelHit.forwardSlip) >= m_SlipLimit || Mathf.Abs(wheelHit.sidewaysSlip) >= m_SlipLimit)
            {
                wheelFX.EmitTyreSmoke();
                if (!PlayingAudio)
                {
                    wheelFX.PlayAudio();
                    PlayingAudio = true;
                }
            }
            else
            {
                if (PlayingAudio)
                {
                    wheelFX.StopAudio();
                    PlayingAudio = false;
                }
                wheelFX.EndSkidTrail();
            }
        }
    }
}
