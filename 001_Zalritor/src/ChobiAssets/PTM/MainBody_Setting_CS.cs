/*
 * On start, finds the Rigidbody on this object or a parent, sets its solver iterations from SIC,
 * optionally zeroes its center of mass, and moves the object to the body layer. With soft landing
 * on, a coroutine raises damping and freezes rotation for Landing_Time seconds, then restores
 * them. Renderer visibility callbacks keep Visible_Flag current.
 */
using UnityEngine;
using System.Collections;

namespace ChobiAssets.PTM
{
	[RequireComponent(typeof(MeshFilter))]
	[RequireComponent(typeof(MeshRenderer))]

	public class MainBody_Setting_CS : MonoBehaviour 
	{
		public Mesh Body_Mesh;
		public Material[] Materials;
		public float Body_Mass = 2000f;
		public int Materials_Num = 1;
		public int Colliders_Num;
		public Mesh[] Colliders_Mesh;
		public Mesh Collider_Mesh;
		public Mesh Sub_Collider_Mesh;

		public int SIC = 14;
		public float Landing_Drag = 20f;
		public float Landing_Time = 1.5f;
		public float AI_Upper_Offset = 1.5f;
		public float AI_Lower_Offset = 0.3f;

		public bool Soft_Landing_Flag;
		public bool Use_Damage_Control = true;
		public bool Mass_Center_Zero;
		public bool Has_Changed;
		public bool Visible_Flag;

		void Start()
		{
			Rigidbody tempRigidbody = GetComponent<Rigidbody>();
			// Falls back to the nearest parent Rigidbody when this object has none.
			if (tempRigidbody == null)
			{
				tempRigidbody = GetComponentInParent<Rigidbody>();
			}
			tempRigidbody.solverIterations = SIC;
			if (Mass_Center_Zero)
			{
				tempRigidbody.centerOfMass = Vector3.zero;
			}

			if (Soft_Landing_Flag)
			{
				StartCoroutine("Soft_Landing", tempRigidbody);
			}

			gameObject.layer = Layer_Settings_CS.Body_Layer;
		}

		IEnumerator Soft_Landing(Rigidbody tempRigidbody)
		{
			// Saves the current damping so the coroutine can put it back after the wait.
			float defaultDrag = tempRigidbody.linearDamping;
			tempRigidbody.linearDamping = Landing_Drag;
			tempRigidbody.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezeRotationZ;
			yield return new WaitForSeconds(Landing_Time);
			tempRigidbody.linearDamping = defaultDrag;
			// Clears every constraint, not just the rotation freezes set above.
			tempRigidbody.constraints = RigidbodyConstraints.None;
		}

		void OnBecameVisible()
		{
			Visible_Flag = true;
		}

		void OnBecameInvisible()
		{
			Visible_Flag = false;
		}
	}
}
