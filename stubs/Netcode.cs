// Stand-in for Unity Netcode for GameObjects (Unity.Netcode, Unity.Netcode.Components) and Unity
// Transport (Unity.Netcode.Transports.UTP). Every player is a World of the engine stand-in in this
// process; a client reaches the host through the Relay stand-in's allocation and is linked to it
// directly. Each spawned object keeps its copies, the server's first: NetworkVariables and
// NetworkTransforms reach the other copies at the end of every frame, and a Lib.Harmony prefix sends
// each [Rpc] call to the server's copy. Leaves out serialization, latency, interpolation, prefab
// lists, scene management, ownership checks and every RPC target but the server.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using Unity.Netcode.Components;
using Unity.Netcode.Transports.UTP;
using Unity.Services.Relay.Models;
using UnityEngine;

namespace Unity.Netcode.Transports.UTP
{
    public class UnityTransport : MonoBehaviour
    {
        internal RelayServerData Relay;

        public void SetRelayServerData(RelayServerData serverData) => Relay = serverData;
    }
}

namespace Unity.Netcode.Components
{
    /// <summary>Sends the authority's position and rotation to every other copy each frame.</summary>
    public class NetworkTransform : NetworkBehaviour
    {
        protected virtual bool OnIsServerAuthoritative() => true;

        internal bool ServerAuthoritative => OnIsServerAuthoritative();
    }
}

namespace Unity.Netcode
{
    public enum SendTo { Server }

    [AttributeUsage(AttributeTargets.Method)]
    public class RpcAttribute : Attribute
    {
        public bool RequireOwnership;

        public RpcAttribute(SendTo target) { }
    }

    public struct RpcReceiveParams
    {
        public ulong SenderClientId;
    }

    public struct RpcParams
    {
        public RpcReceiveParams Receive;
    }

    public enum NetworkVariableReadPermission { Everyone }

    public enum NetworkVariableWritePermission { Server }

    public abstract class NetworkVariableBase
    {
        internal abstract void CopyTo(NetworkVariableBase other);
    }

    public class NetworkVariable<T> : NetworkVariableBase
    {
        public T Value { get; set; }

        public NetworkVariable(T value, NetworkVariableReadPermission readPerm, NetworkVariableWritePermission writePerm) => Value = value;

        internal override void CopyTo(NetworkVariableBase other) => ((NetworkVariable<T>)other).Value = Value;
    }

    public abstract class NetworkBehaviour : MonoBehaviour
    {
        NetworkManager Manager => gameObject.world.Find<NetworkManager>();

        public NetworkObject NetworkObject => GetComponentInParent<NetworkObject>();
        public bool IsServer => Manager != null && Manager.IsServer;
        public bool IsSpawned => NetworkObject != null && NetworkObject.IsSpawned;
        public ulong OwnerClientId => NetworkObject.OwnerClientId;
        public bool IsOwner => IsSpawned && OwnerClientId == Manager.LocalClientId;

        public virtual void OnNetworkSpawn() { }

        public virtual void OnNetworkDespawn() { }
    }

    public class NetworkObject : MonoBehaviour
    {
        public bool IsSpawned { get; private set; }
        public ulong OwnerClientId { get; private set; }
        internal bool IsPlayerObject;
        /// <summary>Every world's copy of this object, the server's first; shared by all of them.</summary>
        internal List<NetworkObject> Copies;

        internal World World => gameObject.world;
        internal NetworkManager Manager => World.Find<NetworkManager>();

        internal NetworkBehaviour[] Behaviours() =>
            gameObject.TreeComponents.OfType<NetworkBehaviour>().ToArray();

        internal List<NetworkVariableBase> Variables() => Behaviours().SelectMany(b => b.GetType()
                .GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(f => typeof(NetworkVariableBase).IsAssignableFrom(f.FieldType))
                .Select(f => (NetworkVariableBase)f.GetValue(b)))
            .ToList();

        /// <summary>Joins the copies of a spawned object (a new list for the server's copy) and runs OnNetworkSpawn here.</summary>
        internal void Spawn(List<NetworkObject> copies, ulong owner, bool isPlayer)
        {
            Copies = copies;
            copies.Add(this);
            OwnerClientId = owner;
            IsPlayerObject = isPlayer;
            IsSpawned = true;
            World.Do(() => Array.ForEach(Behaviours(), b => b.OnNetworkSpawn()));
        }

        /// <summary>Runs OnNetworkDespawn here and leaves the copies; a player object is destroyed.</summary>
        internal void Despawn()
        {
            World.Do(() => Array.ForEach(Behaviours(), b => b.OnNetworkDespawn()));
            IsSpawned = false;
            Copies.Remove(this);
            if (IsPlayerObject) gameObject.Destroy();
        }
    }

    public class NetworkManager : MonoBehaviour
    {
        /// <summary>Servers by the Relay allocation they listen on.</summary>
        static readonly Dictionary<Guid, NetworkManager> Listening = new Dictionary<Guid, NetworkManager>();
        static bool rpcsPatched;
        [ThreadStatic] static bool dispatching;

        static NetworkManager() => World.FrameEnded += Replicate;

        public static NetworkManager Singleton => World.Current?.Find<NetworkManager>();

        /// <summary>The object each connecting client gets (Unity keeps it in NetworkConfig).</summary>
        public GameObject PlayerPrefab;
        public bool IsServer { get; private set; }
        public bool IsClient { get; private set; }
        public bool IsHost => IsServer && IsClient;
        public ulong LocalClientId { get; private set; }
        public event Action<ulong> OnClientDisconnectCallback;

        NetworkManager server;
        /// <summary>On the server: every connected client, itself first.</summary>
        readonly List<NetworkManager> clients = new List<NetworkManager>();
        /// <summary>On the server: its copy of every spawned object.</summary>
        readonly List<NetworkObject> spawned = new List<NetworkObject>();
        ulong nextClientId;

        RelayServerData Relay => GetComponent<UnityTransport>().Relay;

        List<NetworkObject> SceneObjects() =>
            gameObject.world.Components.OfType<NetworkObject>().Where(n => !n.IsSpawned).ToList();

        public bool StartHost()
        {
            if (IsClient || IsServer) return false;
            PatchRpcs();
            Listening[Relay.AllocationId] = this;
            IsServer = IsClient = true;
            LocalClientId = 0;
            nextClientId = 1;
            server = this;
            clients.Add(this);
            foreach (NetworkObject n in SceneObjects())
            {
                n.Spawn(new List<NetworkObject>(), LocalClientId, false);
                spawned.Add(n);
            }
            SpawnPlayer(LocalClientId);
            return true;
        }

        /// <summary>Connects through the join allocation on the transport; false when no host is reached.</summary>
        public bool StartClient()
        {
            if (IsClient || IsServer || Relay == null || !Listening.TryGetValue(Relay.AllocationId, out NetworkManager host))
            {
                return false;
            }
            PatchRpcs();
            IsClient = true;
            server = host;
            LocalClientId = host.nextClientId++;
            host.clients.Add(this);
            List<NetworkObject> mine = SceneObjects(), hosts = host.spawned.Where(n => !n.IsPlayerObject).ToList();
            for (int i = 0; i < Math.Min(mine.Count, hosts.Count); i++)
            {
                mine[i].Spawn(hosts[i].Copies, hosts[i].OwnerClientId, false);
            }
            foreach (NetworkObject player in host.spawned.Where(n => n.IsPlayerObject).ToList())
            {
                NewPlayer().Spawn(player.Copies, player.OwnerClientId, true);
            }
            host.SpawnPlayer(LocalClientId);
            return true;
        }

        void SpawnPlayer(ulong owner)
        {
            NetworkObject first = NewPlayer();
            first.Spawn(new List<NetworkObject>(), owner, true);
            spawned.Add(first);
            foreach (NetworkManager client in clients.Skip(1))
            {
                client.NewPlayer().Spawn(first.Copies, owner, true);
            }
        }

        NetworkObject NewPlayer()
        {
            GameObject player = null;
            gameObject.world.Do(() => player = GameObject.Instantiate(PlayerPrefab));
            return player.GetComponent<NetworkObject>();
        }

        public void Shutdown()
        {
            if (IsServer)
            {
                clients.Skip(1).ToList().ForEach(c => c.Shutdown());
                spawned.ForEach(n => n.Despawn());
                spawned.Clear();
                clients.Clear();
                Listening.Remove(Relay.AllocationId);
            }
            else if (IsClient)
            {
                foreach (NetworkObject n in server.spawned.ToList())
                {
                    if (n.IsPlayerObject && n.OwnerClientId == LocalClientId)
                    {
                        n.Copies.ToList().ForEach(c => c.Despawn());
                        server.spawned.Remove(n);
                    }
                    else
                    {
                        n.Copies.FirstOrDefault(c => c.World == gameObject.world)?.Despawn();
                    }
                }
                server.clients.Remove(this);
                NetworkManager host = server;
                host.gameObject.world.Do(() => host.OnClientDisconnectCallback?.Invoke(LocalClientId));
            }
            IsServer = IsClient = false;
            server = null;
        }

        /// <summary>End of frame: the server's NetworkVariables and each authority's transform reach the other copies.</summary>
        static void Replicate()
        {
            foreach (NetworkObject n in Listening.Values.SelectMany(host => host.spawned))
            {
                List<NetworkVariableBase> variables = n.Variables();
                foreach (NetworkObject copy in n.Copies.Skip(1))
                {
                    List<NetworkVariableBase> theirs = copy.Variables();
                    for (int i = 0; i < variables.Count; i++) variables[i].CopyTo(theirs[i]);
                }

                NetworkTransform nt = n.GetComponent<NetworkTransform>();
                if (nt == null) continue;
                Transform authority = (nt.ServerAuthoritative ? n : n.Copies.First(c => c.Manager.LocalClientId == n.OwnerClientId)).transform;
                foreach (NetworkObject copy in n.Copies.Where(c => c.transform != authority))
                {
                    copy.transform.position = authority.position;
                    copy.transform.rotation = authority.rotation;
                }
            }
        }

        /// <summary>Unity rewrites [Rpc] methods when it compiles; here a prefix does their sending.</summary>
        static void PatchRpcs()
        {
            if (rpcsPatched) return;
            rpcsPatched = true;
            var harmony = new Harmony("jankenbots.netcode-stand-in");
            var prefix = new HarmonyMethod(typeof(NetworkManager).GetMethod(nameof(RpcPrefix), BindingFlags.Static | BindingFlags.NonPublic));
            string stubs = typeof(RpcAttribute).Assembly.GetName().Name;
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies()
                         .Where(a => a.GetReferencedAssemblies().Any(r => r.Name == stubs)))
            {
                foreach (MethodInfo m in assembly.GetTypes().SelectMany(t => t.GetMethods(BindingFlags.Instance |
                             BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)))
                {
                    if (m.IsDefined(typeof(RpcAttribute))) harmony.Patch(m, prefix);
                }
            }
        }

        /// <summary>Runs the call's body on the server's copy of the same behaviour, in the server's world,
        /// with the caller's id as the sender; the local call itself does nothing.</summary>
        static bool RpcPrefix(object __instance, MethodBase __originalMethod, object[] __args)
        {
            if (dispatching)
            {
                dispatching = false;
                return true;
            }
            var caller = (NetworkBehaviour)__instance;
            NetworkObject obj = caller.NetworkObject;
            if (obj == null || !obj.IsSpawned) return false;
            NetworkObject serverCopy = obj.Copies[0];
            NetworkBehaviour target = serverCopy.Behaviours()[Array.IndexOf(obj.Behaviours(), caller)];
            object[] args = (object[])__args.Clone();
            int p = Array.FindIndex(__originalMethod.GetParameters(), x => x.ParameterType == typeof(RpcParams));
            if (p >= 0)
            {
                args[p] = new RpcParams { Receive = new RpcReceiveParams { SenderClientId = obj.Manager.LocalClientId } };
            }
            serverCopy.World.Do(() =>
            {
                dispatching = true;
                try { __originalMethod.Invoke(target, args); }
                finally { dispatching = false; }
            });
            return false;
        }
    }
}
