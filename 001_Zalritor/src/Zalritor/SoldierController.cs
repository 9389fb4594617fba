/*
 * Walks the soldier. The local player's input (Vertical/Horizontal axes, Jump, LeftShift to sprint,
 * LeftControl to crouch) is read into the input* fields, which mgNetPlayer sends to and writes on
 * the other players' copies. Each physics step a ray down from the feet finds the ground: isGrounded,
 * the surface's tag as curStandingOnMaterial ("Air" while airborne; Footsteps picks its clips by it),
 * onStairCol on a "Stairs" surface, and prevLandTime when a fall ends. Only the local player's body is
 * moved here: walk, sprint or crouch speed along its facing, and a jump from the ground.
 */
using UnityEngine;

namespace Zalritor
{
    [RequireComponent(typeof(Rigidbody))]
    public class SoldierController : MonoBehaviour
    {
        public CapsuleCollider bodyCol;
        public float walkSpeed = 5f, sprintSpeed = 9f, crouchSpeed = 2.5f, jumpSpeed = 6f;
        public float groundCheckDist = 0.35f;

        [System.NonSerialized] public float capsuleColStartHeight;
        [System.NonSerialized] public float inputVertical, inputSideways;
        [System.NonSerialized] public bool inputIsJumping, inputIsSprinting, inputIsCrouching;
        [System.NonSerialized] public bool isGrounded, curJumping, onStairCol;
        [System.NonSerialized] public float prevLandTime;
        [System.NonSerialized] public string curStandingOnMaterial = "Air";

        Rigidbody rb;
        mgSoldier soldier;

        void Awake()
        {
            rb = GetComponent<Rigidbody>();
            soldier = GetComponent<mgSoldier>();
            if (bodyCol == null) bodyCol = GetComponent<CapsuleCollider>();
            if (bodyCol) capsuleColStartHeight = bodyCol.height;
        }

        bool isLocalWalker => soldier && soldier.player != null && soldier.player.isClient && soldier.isAlive && !soldier.player.isInCar;

        void Update()
        {
            if (!isLocalWalker) return;
            bool typing = Game.s && Game.s.isChatFocused;
            inputVertical = typing ? 0f : Input.GetAxis("Vertical");
            inputSideways = typing ? 0f : Input.GetAxis("Horizontal");
            inputIsJumping = !typing && Input.GetButton("Jump");
            inputIsSprinting = !typing && Input.GetKey(KeyCode.LeftShift);
            inputIsCrouching = !typing && Input.GetKey(KeyCode.LeftControl);
        }

        void FixedUpdate()
        {
            checkGround();
            if (!isLocalWalker) return;

            float speed = inputIsCrouching ? crouchSpeed : inputIsSprinting ? sprintSpeed : walkSpeed;
            Vector3 move = transform.forward.ClampY0().normalized * inputVertical + transform.right.ClampY0().normalized * inputSideways;
            if (move.sqrMagnitude > 1f) move = move.normalized;
            Vector3 vel = move * speed;
            vel.y = rb.linearVelocity.y;
            if (isGrounded && inputIsJumping && !curJumping)
            {
                vel.y = jumpSpeed;
                curJumping = true;
                isGrounded = false;
                curStandingOnMaterial = "Air";
            }
            rb.linearVelocity = vel;
        }

        void checkGround()
        {
            Vector3 origin = transform.position + Vector3.up * 0.2f;
            RaycastHit ground = default;
            bool found = false;
            foreach (var hit in Physics.RaycastAll(origin, Vector3.down, 0.2f + groundCheckDist, ~0, QueryTriggerInteraction.Ignore))
            {
                if (hit.collider == bodyCol || (rb && hit.rigidbody == rb)) continue;
                if (!found || hit.distance < ground.distance) { ground = hit; found = true; }
            }

            bool wasGrounded = isGrounded;
            isGrounded = found && !(curJumping && rb.linearVelocity.y > 0.1f);
            if (isGrounded)
            {
                if (!wasGrounded) { prevLandTime = Time.time; curJumping = false; }
                curStandingOnMaterial = ground.collider.tag;
                onStairCol = ground.collider.tag == "Stairs";
            }
            else
            {
                curStandingOnMaterial = "Air";
                onStairCol = false;
            }
        }
    }
}
