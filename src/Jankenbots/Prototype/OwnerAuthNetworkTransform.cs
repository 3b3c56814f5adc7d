using Unity.Netcode.Components;
using UnityEngine;

namespace Jankenbots.Prototype
{
    /// <summary>
    /// NetworkTransform that is OWNER-AUTHORITATIVE instead of the server-authoritative default:
    /// the owning client moves the object locally and the transform is replicated to the other peers.
    /// </summary>
    [DisallowMultipleComponent]
    public class OwnerAuthNetworkTransform : NetworkTransform
    {
        /// <summary>
        /// Returning false hands transform authority to the owning client instead of the server.
        /// </summary>
        protected override bool OnIsServerAuthoritative() => false;
    }
}
