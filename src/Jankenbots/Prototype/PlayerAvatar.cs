using Unity.Netcode;
using Unity.Netcode.Components;
using UnityEngine;

namespace Jankenbots.Prototype
{
    /// <summary>
    /// Owner-driven player avatar.
    ///
    /// The owner reads WASD/arrow keys and moves its own CharacterController directly, so it sees
    /// zero latency on its own avatar; other peers just read the replicated transform. Every peer
    /// estimates the avatar's horizontal ground speed from its actual movement and feeds it to the
    /// Animator's Speed float.
    /// </summary>
    [RequireComponent(typeof(CharacterController))]
    public class PlayerAvatar : NetworkBehaviour
    {
        [Header("Movement")]
        [Tooltip("Run speed in m/s.")]
        public float moveSpeed = 5f;             // m/s
        [Tooltip("How fast the avatar ramps UP to full speed (m/s^2). Lower = floatier start.")]
        public float acceleration = 45f;         // m/s^2 — ramp UP to full speed
        [Tooltip("How fast the avatar ramps DOWN to a stop (m/s^2). Higher = snappier stop.")]
        public float deceleration = 60f;         // m/s^2 — ramp DOWN to a stop
        [Tooltip("How fast the avatar turns to face its movement direction (deg/s).")]
        public float turnSpeed = 720f;           // deg/s toward movement facing
        [Tooltip("Gravity (m/s^2, negative). Keeps the CharacterController grounded.")]
        public float gravity = -20f;

        [Header("Animation")]
        [Tooltip("Speed value the Animator treats as full-run, for normalising the blend.")]
        public float runAnimSpeed = 5f;

        static readonly int SpeedHash = Animator.StringToHash("Speed");

        CharacterController _cc;
        Animator _anim;
        float _vy;
        Vector3 _horizVel;   // ramped horizontal velocity the CC + facing are driven from
        Vector3 _lastPos;
        float _animSpeed;    // smoothed speed handed to the Animator

        void Awake()
        {
            _cc = GetComponent<CharacterController>();
            _anim = GetComponentInChildren<Animator>();
            _lastPos = transform.position;
        }

        public override void OnNetworkSpawn()
        {
            _lastPos = transform.position;

            // Stagger each player to a unique ground spot at spawn so two players don't
            // start stacked on top of each other.
            if (IsOwner)
            {
                // Each client id gets its own angle and radius, for example id 1 lands 3 m out at
                // 1.3 rad.
                float angle = OwnerClientId * 1.3f;
                transform.position += new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * (2f + OwnerClientId);
                // _lastPos is reset after the jump so the teleport does not show up as a burst of
                // running speed.
                _lastPos = transform.position;
            }
        }

        void Update()
        {
            if (!IsSpawned)
            {
                return;
            }

            // Owner drives its own CharacterController; non-owners just read the replicated transform.
            if (IsOwner)
            {
                OwnerMove();
            }

            // Continuous lateral-speed estimate from actual movement (CC, owner, or remote NT).
            // Horizontal only, so falling doesn't count as running; the magnitude is what the
            // Animator's Speed blend wants (direction comes from the model's
            // transform, not from this float).
            Vector3 delta = transform.position - _lastPos;
            delta.y = 0f;
            // The floor on deltaTime avoids dividing by zero on a zero-length frame.
            float horizSpeed = delta.magnitude / Mathf.Max(Time.deltaTime, 0.0001f);
            _lastPos = transform.position;

            // Smooth it so the run ↔ idle blend eases instead of flickering.
            _animSpeed = Mathf.Lerp(_animSpeed, horizSpeed, 12f * Time.deltaTime);
            if (_anim != null)
            {
                _anim.SetFloat(SpeedHash, _animSpeed);
            }
        }

        void OwnerMove()
        {
            var kb = UnityEngine.InputSystem.Keyboard.current;
            float x = 0f, z = 0f;
            if (kb != null)
            {
                if (kb.aKey.isPressed || kb.leftArrowKey.isPressed) x -= 1f;
                if (kb.dKey.isPressed || kb.rightArrowKey.isPressed) x += 1f;
                if (kb.wKey.isPressed || kb.upArrowKey.isPressed) z += 1f;
                if (kb.sKey.isPressed || kb.downArrowKey.isPressed) z -= 1f;
            }

            Vector3 input = new Vector3(x, 0f, z);
            // Diagonals are normalised so they are not about 1.41 times faster; single axes are
            // left alone.
            if (input.sqrMagnitude > 1f) input.Normalize();

            // Asymmetric ramp toward the target on the horizontal plane —
            // tunable: raise `acceleration`/`deceleration` to taste.
            Vector3 target = input * moveSpeed;
            // Deceleration is used whenever there is no input, so releasing a key stops faster
            // than the start ramps up.
            float rate = input.sqrMagnitude > 0.001f ? acceleration : deceleration;
            _horizVel = Vector3.MoveTowards(_horizVel, target, rate * Time.deltaTime);

            // Keep CC grounded with a small downward force.
            if (_cc.isGrounded && _vy < 0f) _vy = -2f;
            _vy += gravity * Time.deltaTime;

            // Horizontal and vertical motion go in one Move call so collisions handle both
            // together.
            _cc.Move((_horizVel + new Vector3(0f, _vy, 0f)) * Time.deltaTime);

            // Face the direction the avatar is ACTUALLY moving (ramped velocity), so
            // rotation and travel ease in/out together instead of snapping — including
            // the brief glide after the key is released.
            if (_horizVel.sqrMagnitude > 0.05f)
            {
                Quaternion facing = Quaternion.LookRotation(
                    new Vector3(_horizVel.x, 0f, _horizVel.z));
                transform.rotation = Quaternion.RotateTowards(
                    transform.rotation, facing, turnSpeed * Time.deltaTime);
            }
        }
    }
}
