/*
 * Keeps a two-seat pilot registry for a bot. Each seat holds a connection's client id or the
 * NoPilot marker. Clients never write seats directly: the Claim and Leave buttons send server
 * RPCs, the server checks the sender's id and writes the two network variables, and every peer
 * reads them. The server subscribes to client disconnects at spawn and unsubscribes at despawn, so
 * a dropped client's seat is freed.
 */
using Unity.Netcode;
using UnityEngine;

namespace Jankenbots.Prototype
{
    [RequireComponent(typeof(NetworkObject))]
    public class SeatManager : NetworkBehaviour
    {
        public enum Seat { Left, Right }

        /// <summary>
        /// ulong.MaxValue is the empty marker; OwnsSeat excludes it explicitly, so asking with this
        /// id never counts as owning an empty seat.
        /// </summary>
        public const ulong NoPilot = ulong.MaxValue;

        /// <summary>
        /// Only the server may write, so clients change seats solely through ClaimSeatRpc and
        /// ReleaseSeatRpc.
        /// </summary>
        public readonly NetworkVariable<ulong> LeftPilot = new NetworkVariable<ulong>(
            NoPilot,
            NetworkVariableReadPermission.Everyone,
            NetworkVariableWritePermission.Server);

        public readonly NetworkVariable<ulong> RightPilot = new NetworkVariable<ulong>(
            NoPilot,
            NetworkVariableReadPermission.Everyone,
            NetworkVariableWritePermission.Server);

        public override void OnNetworkSpawn()
        {
            if (IsServer)
            {
                NetworkManager.Singleton.OnClientDisconnectCallback += HandleClientDisconnect;
            }
        }

        public override void OnNetworkDespawn()
        {
            // Unlike the subscribe in OnNetworkSpawn, this null-checks the singleton, so a despawn
            // during teardown does not throw.
            if (IsServer && NetworkManager.Singleton != null)
            {
                NetworkManager.Singleton.OnClientDisconnectCallback -= HandleClientDisconnect;
            }
        }

        private void HandleClientDisconnect(ulong clientId)
        {
            // Both seats are checked independently. ClaimSeatRpc keeps a client in at most one
            // seat, but clearing both costs nothing.
            if (LeftPilot.Value == clientId)
            {
                LeftPilot.Value = NoPilot;
            }
            if (RightPilot.Value == clientId)
            {
                RightPilot.Value = NoPilot;
            }
        }

        [Rpc(SendTo.Server, RequireOwnership = false)]
        public void ClaimSeatRpc(RpcParams rpcParams = default)
        {
            // The id comes from the received message, not from a caller argument, so a client can
            // only claim or release for itself.
            ulong clientId = rpcParams.Receive.SenderClientId;

            // Already seated somewhere? leave them be.
            if (LeftPilot.Value == clientId || RightPilot.Value == clientId)
            {
                return;
            }

            // Left fills first. The first claimant gets Left and the second gets Right. A third
            // claim finds both taken and is dropped without a reply.
            if (LeftPilot.Value == NoPilot)
            {
                LeftPilot.Value = clientId;
            }
            else if (RightPilot.Value == NoPilot)
            {
                RightPilot.Value = clientId;
            }
        }

        [Rpc(SendTo.Server, RequireOwnership = false)]
        public void ReleaseSeatRpc(RpcParams rpcParams = default)
        {
            ulong clientId = rpcParams.Receive.SenderClientId;

            if (LeftPilot.Value == clientId)
            {
                LeftPilot.Value = NoPilot;
            }
            if (RightPilot.Value == clientId)
            {
                RightPilot.Value = NoPilot;
            }
        }

        public bool OwnsSeat(Seat seat, ulong clientId)
        {
            // Without the NoPilot check, OwnsSeat(seat, NoPilot) would return true for an empty
            // seat.
            return PilotOf(seat) == clientId && clientId != NoPilot;
        }

        /// <summary>Returns the pilot's clientId for a seat, or NoPilot if the seat is empty.</summary>
        public ulong PilotOf(Seat seat)
        {
            return seat == Seat.Left ? LeftPilot.Value : RightPilot.Value;
        }

        // Which seat is this client's own connection holding, if any.
        private Seat? LocalSeat()
        {
            if (NetworkManager.Singleton == null)
            {
                return null;
            }

            ulong localId = NetworkManager.Singleton.LocalClientId;
            if (LeftPilot.Value == localId)
            {
                return Seat.Left;
            }
            if (RightPilot.Value == localId)
            {
                return Seat.Right;
            }
            return null;
        }

        private void OnGUI()
        {
            if (!IsSpawned)
            {
                return;
            }

            Seat? local = LocalSeat();
            string localLabel = local.HasValue ? local.Value.ToString() : "none (spectator)";

            GUI.Box(new Rect(10, 300, 260, 78), "JANKENBOTS · seat");
            GUI.Label(new Rect(20, 322, 240, 20), "You hold: " + localLabel);
            GUI.Label(new Rect(20, 342, 240, 20),
                "Left: " + SeatLabel(LeftPilot.Value) + "   Right: " + SeatLabel(RightPilot.Value));

            // Both buttons share one rect. A spectator sees Claim and a seated client sees Leave.
            // The label changes only after the server's write replicates back.
            if (!local.HasValue)
            {
                if (GUI.Button(new Rect(200, 320, 55, 20), "Claim"))
                {
                    ClaimSeatRpc();
                }
            }
            else
            {
                if (GUI.Button(new Rect(200, 320, 55, 20), "Leave"))
                {
                    ReleaseSeatRpc();
                }
            }
        }

        private static string SeatLabel(ulong pilot)
        {
            // For example, pilot 3 shows "#3" and an empty seat shows "free".
            return pilot == NoPilot ? "free" : "#" + pilot;
        }
    }
}
