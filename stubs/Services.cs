// Stand-ins for Unity Gaming Services (Unity.Services.Core, .Authentication, .Relay, .Relay.Models).
// Sign-in and Relay can't be had here, so these are plain in-process stand-ins shared by every
// world, and every task completes at once. Allocations and join codes live in memory; there is no
// relay server, region, encryption or expiry: the Netcode stand-in connects the worlds directly.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unity.Services.Relay.Models;

namespace Unity.Services.Core
{
    public enum ServicesInitializationState { Uninitialized, Initialized }

    public static class UnityServices
    {
        public static ServicesInitializationState State { get; private set; }

        public static Task InitializeAsync()
        {
            State = ServicesInitializationState.Initialized;
            return Task.CompletedTask;
        }
    }
}

namespace Unity.Services.Authentication
{
    public class AuthenticationService
    {
        public static AuthenticationService Instance { get; } = new AuthenticationService();

        public bool IsSignedIn { get; private set; }

        /// <summary>
        /// Sign-in here only sets the flag, with no player id or access token, unlike the public
        /// service, which gives the player both.
        /// </summary>
        public Task SignInAnonymouslyAsync()
        {
            IsSignedIn = true;
            return Task.CompletedTask;
        }
    }
}

namespace Unity.Services.Relay
{
    public class RelayServiceException : Exception
    {
        public RelayServiceException(string message) : base(message) { }
    }

    public class RelayService
    {
        public static RelayService Instance { get; } = new RelayService();

        readonly Dictionary<Guid, Allocation> allocations = new Dictionary<Guid, Allocation>();
        readonly Dictionary<string, Allocation> joinCodes = new Dictionary<string, Allocation>();

        public Task<Allocation> CreateAllocationAsync(int maxConnections)
        {
            var allocation = new Allocation(maxConnections);
            allocations[allocation.AllocationId] = allocation;
            return Task.FromResult(allocation);
        }

        public Task<string> GetJoinCodeAsync(Guid allocationId)
        {
            const string letters = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
            string code = new string(Enumerable.Range(0, 6).Select(_ => letters[Random.Shared.Next(letters.Length)]).ToArray());
            joinCodes[code] = allocations[allocationId];
            return Task.FromResult(code);
        }

        public Task<JoinAllocation> JoinAllocationAsync(string joinCode)
        {
            if (!joinCodes.TryGetValue(joinCode, out Allocation allocation))
            {
                return Task.FromException<JoinAllocation>(new RelayServiceException($"Join code {joinCode} not found."));
            }
            if (allocation.Joined >= allocation.MaxConnections)
            {
                return Task.FromException<JoinAllocation>(new RelayServiceException("The allocation is full."));
            }
            allocation.Joined++;
            return Task.FromResult(new JoinAllocation(allocation));
        }
    }
}

namespace Unity.Services.Relay.Models
{
    public class Allocation
    {
        public Guid AllocationId { get; } = Guid.NewGuid();
        internal readonly int MaxConnections;
        internal int Joined;

        internal Allocation(int maxConnections) => MaxConnections = maxConnections;
    }

    public class JoinAllocation
    {
        internal readonly Allocation HostAllocation;

        internal JoinAllocation(Allocation hostAllocation) => HostAllocation = hostAllocation;
    }

    /// <summary>What a transport needs to reach the host's allocation.</summary>
    public class RelayServerData
    {
        internal readonly Guid AllocationId;

        internal RelayServerData(Guid allocationId) => AllocationId = allocationId;
    }

    public static class AllocationUtils
    {
        /// <summary>
        /// The connection type is ignored here and only the allocation id is kept. In the public
        /// utility, the connection type picks which of the allocation's endpoints, such as udp or
        /// dtls, the server data describes.
        /// </summary>
        public static RelayServerData ToRelayServerData(Allocation allocation, string connectionType) =>
            new RelayServerData(allocation.AllocationId);

        public static RelayServerData ToRelayServerData(JoinAllocation allocation, string connectionType) =>
            new RelayServerData(allocation.HostAllocation.AllocationId);
    }
}
