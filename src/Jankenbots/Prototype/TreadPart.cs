using UnityEngine.InputSystem;
using Unity.Netcode;
using UnityEngine;

namespace Jankenbots.Prototype
{
    /// <summary>
    /// One tread of the two-tread bot. It never pushes on a Rigidbody of its own; every tread
    /// pushes on the single shared chassis Rigidbody from its own world position, which is what
    /// makes the bot pivot.
    ///
    /// Discreet-digital-snap design (NOT an analog potentiometer):
    ///   (a) Throttle   — a full-forward stick pushes cruiseForce at once; the tread SNAPS to
    ///                    that cruise state and holds it while the key is held.
    ///   (b) Lock-pivot — holding the hold-in key (Shift) turns the tread into an ANCHOR: it
    ///                    DAMPS its own pivot-point velocity (resists sliding) and damps the
    ///                    chassis angular velocity, so the planted tread pivots the hull AROUND
    ///                    itself while the driven tread out-thrusts to spin. No separate pivot
    ///                    mode — same code, just planted instead of powered.
    ///   (c) Passive lean — sideways stick applies a torque about this tread's forward axis,
    ///                     scaled by leanTorque.
    /// </summary>
    [DisallowMultipleComponent]
    public class TreadPart : NetworkBehaviour
    {
        public enum Side { Left, Right }

        [Header("Identity")]
        [Tooltip("Which tread this is → which SeatManager seat it maps to, and (via its world " +
                 "position) which side of the chassis it pushes.")]
        public Side side = Side.Left;

        [Header("Shared body")]
        [Tooltip("The ONE simulated chassis Rigidbody every tread pushes on. Leave empty to " +
                 "auto-find on a parent.")]
        public Rigidbody chassis;

        // ---------------------------------------------------------------- (a) Throttle —
        // snap-to-cruise.
        [Header("(a) Throttle — snap-to-cruise")]
        [Tooltip("Force (Newtons) applied at full-forward stick. This is the 'cruise' the tread " +
                 "snaps to.")]
        public float cruiseForce = 1200f;
        [Tooltip("Below this stick magnitude we treat throttle as zero.")]
        [Range(0f, 0.5f)]
        public float throttleDeadzone = 0.08f;

        // ---------------------------------------------------------------- (b) Lock-pivot —
        // planted-anchor. Same tread code, but while _pivotHeld the tread does not push: instead
        // it damps its own world-space velocity and the chassis's angular velocity, so it acts as
        // the pivot ANCHOR while the other tread spins it.
        [Header("(b) Lock-pivot — plant this tread as an anchor")]
        [Tooltip("How hard the planted tread resists the chassis sliding at its position.")]
        public float pivotAnchorStrength = 2500f;
        [Tooltip("Extra angular damping (torque opposing spin) while planting.")]
        public float pivotAngularResistance = 400f;

        // ---------------------------------------------------------------- (c) Passive lean —
        // anti-tip ballast. Each tread applies a torque about its FORWARD (drive) axis from its
        // lateral stick.
        [Header("(c) Passive lean — anti-tip ballast")]
        [Tooltip("Ballast torque (N·m) at full sideways stick, applied along the drive (forward) " +
                 "axis.")]
        public float leanTorque = 800f;
        [Tooltip("Below this sideways magnitude, no lean torque.")]
        [Range(0f, 0.5f)]
        public float leanDeadzone = 0.08f;

        [Header("Debug / testing")]
        [Tooltip("HOST ONLY: when true, this tread ignores seat/input and drives at full cruise " +
                 "every FixedUpdate. Lets ONE machine feel two-tread coordination — the host " +
                 "auto-drives one tread while a friend/clone drives the other. Leave OFF for real " +
                 "play.")]
        public bool debugAutoDriveFull;

        /// <summary>
        /// Found on a parent at Awake; when missing, Update sends nothing and FixedUpdate treats
        /// the seat as empty.
        /// </summary>
        SeatManager _seats;

        // Latest input, written by SubmitTreadInputRpc and READ in FixedUpdate.
        float _throttle;                 // 0..1 forward intent
        /// <summary>
        /// Pivot takes priority in FixedUpdate: while held, throttle and lean are ignored for this
        /// tread.
        /// </summary>
        bool _pivotHeld;                 // hold-key: planted anchor, zero output
        float _lean;                     // -1..1 sideways intent

        SeatManager.Seat MySeat => side == Side.Left ? SeatManager.Seat.Left : SeatManager.Seat.Right;

        void Awake()
        {
            if (chassis == null)
            {
                // Falls back to the nearest Rigidbody on this object or its parents; if none is
                // found, FixedUpdate does nothing.
                chassis = GetComponentInParent<Rigidbody>();
            }

            _seats = GetComponentInParent<SeatManager>();
        }

        void Update()
        {
            if (!IsSpawned || _seats == null)
            {
                return;
            }

            // Only the client actually sitting in MY seat talks to the server about it.
            ulong local = NetworkManager.Singleton.LocalClientId;
            ulong pilot = _seats.PilotOf(MySeat);
            // Spectators and the other seat's pilot return here, so each tread gets input from at
            // most one client.
            if (pilot != local)
            {
                return;
            }

            float throttle = ReadThrottle();
            bool pivotHeld = ReadPivotHeld();
            float lean = ReadLean();

            // Input is sent every rendered frame, not only on change; the server keeps the latest
            // values until the next one arrives.
            SubmitTreadInputRpc(throttle, pivotHeld, lean);
        }

        [Rpc(SendTo.Server, RequireOwnership = false)]
        void SubmitTreadInputRpc(float throttle, bool pivotHeld, float lean, RpcParams rpcParams = default)
        {
            // The sender is checked again on the server because the RPC allows non-owners and the
            // seat may have changed in flight.
            if (_seats == null || !_seats.OwnsSeat(MySeat, rpcParams.Receive.SenderClientId))
            {
                return;
            }

            // Values are clamped on the server so a client cannot send more than full cruise or
            // full lean.
            _throttle = Mathf.Clamp01(throttle);
            _pivotHeld = pivotHeld;
            _lean = Mathf.Clamp(lean, -1f, 1f);
        }

        void FixedUpdate()
        {
            // Forces are applied only on the server; clients see the chassis through replication.
            if (!IsServer || chassis == null)
            {
                return;
            }

            // -------------------------------------------------- Debug auto-drive (host only)
            // Shim: force-feed a steady full cruise so a single host can feel two-tread coordination
            // without a second client. Bypasses seat + input entirely.
            if (debugAutoDriveFull)
            {
                // Auto-drive runs before the seat check, so it pushes even when nobody is seated.
                chassis.AddForceAtPosition(transform.forward * cruiseForce, transform.position, ForceMode.Force);
                return;
            }

            // No pilot in this seat → this tread does nothing and forgets any stale input.
            if (_seats == null || _seats.PilotOf(MySeat) == SeatManager.NoPilot)
            {
                // Stored input is zeroed so a pilot who disconnects mid-throttle does not leave
                // the tread driving.
                _throttle = 0f;
                _pivotHeld = false;
                _lean = 0f;
                return;
            }

            // Forces land at the tread's own position; an off-centre push on the shared body is
            // what turns it.
            Vector3 pivotPoint = transform.position;

            // ------------------------------------------- (b) Lock-pivot as a true PLANTED ANCHOR
            // Holding the hold-key MUTES this tread's own drive and instead damps the chassis's
            // world-space velocity at this pivot point AND the chassis's angular velocity, so the
            // OTHER (still-driving) tread out-thrusts it and the chassis rotates about this tread.
            if (_pivotHeld)
            {
                // (1) Damp the chassis velocity at this tread's pivot point — force opposing WORLD motion
                Vector3 pointVelocity = chassis.GetPointVelocity(pivotPoint);
                // The force grows with the local slide speed, for example 0.2 m/s × 2500 gives 500
                // N against the slide.
                chassis.AddForceAtPosition(-pointVelocity * pivotAnchorStrength, pivotPoint, ForceMode.Force);

                // (2) This tread also damps the chassis's global spin
                chassis.AddTorque(-chassis.angularVelocity * pivotAngularResistance, ForceMode.Force);
                // Returning here skips both throttle and lean while the tread is planted.
                return;
            }

            // ---------------------------------------------------------------- (a) Drive cruise throttle
            if (_throttle > throttleDeadzone)
            {
                Vector3 thrust = transform.forward * (_throttle * cruiseForce);
                chassis.AddForceAtPosition(thrust, pivotPoint, ForceMode.Force);
            }

            // -------------------------------------------------- (c) Passive lean — anti-tip ballast
            // Sideways intent becomes a torque about this tread's forward axis.
            if (Mathf.Abs(_lean) > leanDeadzone)
            {
                // Torque about the forward axis rolls the chassis; its sign follows the lean
                // direction.
                chassis.AddTorque(transform.forward * (_lean * leanTorque), ForceMode.Force);
            }
        }

        float ReadThrottle()
        {
            var kb = Keyboard.current;
            if (kb == null)
            {
                return 0f;
            }
            bool fwd = kb.wKey.isPressed || kb.upArrowKey.isPressed;
            float stick = fwd ? 1f : 0f;
            // Keyboard input is digital 0 or 1, so the deadzone only matters if the range check
            // ever sees a partial value.
            return stick < throttleDeadzone ? 0f : stick;
        }

        bool ReadPivotHeld()
        {
            var kb = Keyboard.current;
            if (kb == null)
            {
                return false;
            }
            return kb.leftShiftKey.isPressed || kb.rightShiftKey.isPressed;
        }

        float ReadLean()
        {
            var kb = Keyboard.current;
            if (kb == null)
            {
                return 0f;
            }
            float stick = 0f;
            if (kb.aKey.isPressed || kb.leftArrowKey.isPressed) stick -= 1f;
            if (kb.dKey.isPressed || kb.rightArrowKey.isPressed) stick += 1f;
            // Holding left and right together cancels to zero.
            return Mathf.Abs(stick) < leanDeadzone ? 0f : stick;
        }
    }
}
