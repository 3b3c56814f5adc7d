using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Jankenbots.Net
{
    /// <summary>
    /// Networked capsule mover for the smoke-test arena.
    ///
    /// Ownership model (host-authoritative, server applies forces):
    ///   - The OWNING client samples Input System and calls a server RPC to submit its
    ///     movement intent.
    ///   - The SERVER/HOST receives that input and applies ALL physics (AddForce) —
    ///     no prediction, no reconciliation.
    ///   - Non-server instances keep their Rigidbody kinematic and only follow the
    ///     replicated transform.
    /// </summary>
    [RequireComponent(typeof(Rigidbody))]
    public class PlayerDriver : NetworkBehaviour
    {
        [Header("Drive feel (host applies these as literal forces)")]
        [Tooltip("Force pushing the capsule along the input direction, in Newtons-ish. " +
                 "Tune for a floaty, cartoony glide — this is a party game, not a sim.")]
        [SerializeField] private float moveForce = 40f;

        [Tooltip("Extra damping the host applies when there's no input, so the capsule " +
                 "coasts to a stop instead of drifting forever on the frictionless-ish floor.")]
        [SerializeField] private float idleDamping = 4f;

        [Tooltip("Clamp on horizontal speed so a friend can't rocket the capsule off the arena.")]
        [SerializeField] private float maxSpeed = 8f;

        private Rigidbody rb;

        // Only meaningful on the server — set when SubmitMoveInputRpc arrives,
        // consumed during physics in FixedUpdate.
        private Vector2 cachedInput;

        private void Awake()
        {
            rb = GetComponent<Rigidbody>();
        }

        // ------------------------------------------------------------------
        // Spawn: only the server simulates physics; every other instance is
        // made kinematic and just follows the replicated transform.
        // ------------------------------------------------------------------
        public override void OnNetworkSpawn()
        {
            // Clients turn kinematic so local physics cannot fight the replicated transform; only
            // the server instance stays dynamic.
            if (!IsServer)
            {
                rb.isKinematic = true;
            }
        }

        // ------------------------------------------------------------------
        // Client: sample keyboard (New Input System) and submit intent to host.
        // Only the owner does this.
        // ------------------------------------------------------------------
        private void Update()
        {
            // Every instance runs Update, so without this check non-owners would send input for
            // capsules they don't control.
            if (!IsOwner) return;

            var kb = Keyboard.current;
            float x = 0f, z = 0f;

            if (kb != null)
            {
                if (kb.aKey.isPressed || kb.leftArrowKey.isPressed) x -= 1f;
                if (kb.dKey.isPressed || kb.rightArrowKey.isPressed) x += 1f;
                if (kb.wKey.isPressed || kb.upArrowKey.isPressed) z += 1f;
                if (kb.sKey.isPressed || kb.downArrowKey.isPressed) z -= 1f;
            }

            var stickMove = new Vector2(x, z);
            // Diagonals give a magnitude near 1.41; normalizing keeps them as fast as a single
            // axis. Values up to 1 pass through unchanged.
            if (stickMove.sqrMagnitude > 1f) stickMove.Normalize();

            // [Rpc(SendTo.Server)] method; its body executes on the host, not here.
            SubmitMoveInputRpc(stickMove);
        }

        // ------------------------------------------------------------------
        // Host-side: receive the client's desired move direction.
        // We only cache it here — actual force application happens in FixedUpdate
        // so it stays in lockstep with Unity's physics timestep on the authority.
        // ------------------------------------------------------------------
        [Rpc(SendTo.Server)]
        private void SubmitMoveInputRpc(Vector2 input, RpcParams rpcParams = default)
        {
            // Overwrites with the latest value; the RPC is sent every frame, so a missed message
            // is replaced on the next one.
            cachedInput = input;
        }

        // ------------------------------------------------------------------
        // Host-only: apply forces from the latest cached input.
        // ------------------------------------------------------------------
        private void FixedUpdate()
        {
            // Only the server runs forces; client bodies are kinematic and would ignore them
            // anyway.
            if (!IsServer) return;

            var direction = new Vector3(cachedInput.x, 0f, cachedInput.y);

            // Small threshold treats near-zero input as idle so damping, not a tiny force, handles
            // it.
            if (direction.sqrMagnitude > 0.0001f)
            {
                rb.AddForce(direction * moveForce, ForceMode.Force);
            }
            else
            {
                // No input — ease horizontal velocity toward zero instead of coasting
                // forever, without touching vertical velocity (gravity / jumps stay intact).
                Vector3 v = rb.linearVelocity;
                Vector3 horizontal = new Vector3(v.x, 0f, v.z);
                // Removes at most idleDamping × fixedDeltaTime of speed per step; with 4 and a
                // 0.02 s step, 0.08 m/s each step, so 8 m/s needs 100 steps to stop.
                horizontal = Vector3.MoveTowards(horizontal, Vector3.zero, idleDamping * Time.fixedDeltaTime);
                rb.linearVelocity = new Vector3(horizontal.x, v.y, horizontal.z);
            }

            // Clamp horizontal speed so a capsule can't be flung off the arena floor.
            Vector3 vel = rb.linearVelocity;
            Vector3 horiz = new Vector3(vel.x, 0f, vel.z);
            // Runs after both branches so force and damping results are both capped; vertical
            // velocity is kept so falling is unaffected.
            if (horiz.magnitude > maxSpeed)
            {
                horiz = horiz.normalized * maxSpeed;
                rb.linearVelocity = new Vector3(horiz.x, vel.y, horiz.z);
            }
        }
    }
}
