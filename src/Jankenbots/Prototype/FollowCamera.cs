using UnityEngine;

namespace Jankenbots.Prototype
{
    /// <summary>
    /// Third-person chase camera for the dev bot. Plain MonoBehaviour, no UI.
    ///
    /// NAUSEA NOTE (deliberate): the camera follows at a fixed WORLD-space offset and only
    /// rate-limits its orientation toward the target, instead of locking to the target's own
    /// frame. Locking would reproject every small rocking motion of the bot onto the view as
    /// wobble; the smoothed follow reads as a stable camera, at the cost of visibly trailing
    /// hard turns.
    /// </summary>
    public class FollowCamera : MonoBehaviour
    {
        [Header("Target")]
        [Tooltip("The bot chassis to follow. Leave empty to auto-find at Start (by name 'Bot', " +
                 "falling back to any SeatManager in the scene) — handy if the bot ends up spawned " +
                 "rather than placed in-scene.")]
        public Transform target;

        [Tooltip("Name to search for if Target is empty. Matches the in-scene Bot chassis " +
                 "GameObject.")]
        public string targetFallbackName = "Bot";

        [Header("Framing — fixed WORLD-space offset from the target")]
        [Tooltip("Offset from the target's position, in WORLD axes (NOT the bot's local axes — " +
                 "see the nausea note in the class doc). Default sits behind and above a bot-scale body.")]
        public Vector3 worldOffset = new Vector3(0f, 8f, -12f);

        [Header("Smoothing")]
        [Tooltip("Approximate time (seconds) for the camera position to catch up to the target. " +
                 "Bigger = lazier/smoother, smaller = snappier/closer to rigid.")]
        [Range(0.02f, 2f)]
        public float positionSmoothTime = 0.25f;

        [Tooltip("Degrees/sec cap the look-at direction can rotate. Keeps a sudden bot lurch from " +
                 "whip-panning the view.")]
        public float lookAtDegreesPerSecond = 180f;

        [Tooltip("Extra height added to the look-at point above the target's pivot, so we frame " +
                 "the bot's body rather than staring at its feet.")]
        public float lookAtHeightOffset = 1f;

        // SmoothDamp state
        Vector3 _positionVelocity;
        Quaternion _currentLookRotation;

        void Start()
        {
            if (target == null)
            {
                // Done in Start so a target placed in the scene wins; a missing one is retried
                // every LateUpdate.
                target = FindTarget();
            }

            if (target != null)
            {
                // Snap to a sane initial framing instead of sitting wherever the camera was
                // placed in the scene and lerping in from there.
                transform.position = target.position + worldOffset;
                // The rotation state is seeded here so RotateTowards starts from the real view
                // instead of identity.
                _currentLookRotation = Quaternion.LookRotation(LookPoint() - transform.position, Vector3.up);
                transform.rotation = _currentLookRotation;
            }
        }

        void LateUpdate()
        {
            if (target == null)
            {
                // Target may spawn after this camera (multiplayer spawn timing) — retry until found.
                target = FindTarget();
                if (target == null)
                {
                    return;
                }
                // Found late: seed the rotation state from the camera's current view, so RotateTowards
                // never starts from an all-zero rotation.
                _currentLookRotation = transform.rotation;
            }

            // 1) Position: smooth follow of (target + FIXED WORLD offset).
            Vector3 desiredPosition = target.position + worldOffset;
            // SmoothDamp keeps velocity across frames in _positionVelocity, which is why it is a
            // field.
            transform.position = Vector3.SmoothDamp(transform.position, desiredPosition,
                ref _positionVelocity, positionSmoothTime);

            // 2) Orientation: ALWAYS look at the target, but rate-limited toward the target's look
            //    direction rather than snapped — this is the nausea fix. Never adopt the target's
            //    forward directly.
            Vector3 toLookPoint = LookPoint() - transform.position;
            // Skips LookRotation when the camera sits on the look point, where the direction would
            // be zero.
            if (toLookPoint.sqrMagnitude > 0.0001f)
            {
                Quaternion desiredRotation = Quaternion.LookRotation(toLookPoint, Vector3.up);
                // Rate limit per frame, for example 180 °/s at 60 fps turns at most 3° per frame.
                _currentLookRotation = Quaternion.RotateTowards(_currentLookRotation, desiredRotation,
                    lookAtDegreesPerSecond * Time.deltaTime);
                transform.rotation = _currentLookRotation;
            }
        }

        Vector3 LookPoint() => target.position + Vector3.up * lookAtHeightOffset;

        /// <summary>Find a chase target: by name fallback first, then any SeatManager in the scene
        /// (which lives on the bot). Returns null if the bot hasn't spawned/been placed yet.</summary>
        Transform FindTarget()
        {
            if (!string.IsNullOrEmpty(targetFallbackName))
            {
                // GameObject.Find only returns active objects, so a disabled bot falls through to
                // the SeatManager search.
                var byName = GameObject.Find(targetFallbackName);
                if (byName != null)
                {
                    return byName.transform;
                }
            }

            // Any SeatManager in the scene is accepted; with several bots the one returned is not
            // chosen here.
            var seats = UnityEngine.Object.FindFirstObjectByType<SeatManager>();
            return seats != null ? seats.transform : null;
        }
    }
}
