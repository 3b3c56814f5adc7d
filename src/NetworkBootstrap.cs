/*
 * Connects this instance to a Netcode session through the Relay service, either as host or as
 * client, driven by on-screen IMGUI buttons. Start finds the UnityTransport and begins service
 * initialization and anonymous sign-in. HostGame and JoinGame each repeat that step, obtain a
 * Relay allocation, pass its server data to the transport and only then start Netcode, because the
 * transport connects using that data. Both share the _busy flag so only one attempt runs at a
 * time, and both report progress through _status, which OnGUI draws every frame.
 */
using System;
using System.Threading.Tasks;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using Unity.Services.Authentication;
using Unity.Services.Core;
using Unity.Services.Relay;
using Unity.Services.Relay.Models;
using UnityEngine;

/// <summary>
/// Minimal Relay connectivity harness.
///
/// Self-contained: one component, IMGUI buttons, Relay config in serialized fields, logs join code
/// and errors.
///
/// Attach this to the SAME GameObject that carries the NetworkManager component in the
/// test scene. Flow: Play → press "Host" → join code is logged to the console and shown
/// on screen → press "Join" on a second client and paste the code.
///
/// Prerequisites (done by you, not by this script):
///   - Project has Relay + Authentication services linked (menu: Services > Relay / Authentication).
///   - NetworkManager in the scene uses the UTP transport (UnityTransport), living on the
///     NetworkManager GameObject or on this same GameObject.
/// </summary>
public class NetworkBootstrap : MonoBehaviour
{
    // -------------------------------------------------------------------------
    // Relay config — centralized here so it's not sprayed across the codebase.
    // -------------------------------------------------------------------------
    [Header("Relay")]
    [SerializeField] private int maxConnections = 4;
    // "dtls" | "wss" | "udp" — must match the transport's Connection Data config.
    [SerializeField] private string connectionType = "dtls";

    /// <summary>
    /// Receives the Relay server data; it is resolved once in Start and then used by both HostGame
    /// and JoinGame.
    /// </summary>
    private UnityTransport _utp;
    /// <summary>
    /// Last code returned by GetJoinCodeAsync; OnGUI shows it only while this instance is host, and
    /// Disconnect clears it.
    /// </summary>
    private string _hostJoinCode = "";
    private string _joinCodeInput = "";
    private string _status = "Idle — Host or Join to begin.";
    /// <summary>
    /// True for the whole span of a Host or Join attempt; both methods return early while it is set
    /// and OnGUI disables the buttons, so a second click can't start an overlapping allocation.
    /// </summary>
    private bool _busy;

    // =========================================================================
    // Lifecycle
    // =========================================================================
    private async void Start()
    {
        // Uses the transport on the NetworkManager singleton when one exists, and falls back to
        // this GameObject only when there is no singleton yet.
        _utp = NetworkManager.Singleton != null
            ? NetworkManager.Singleton.GetComponent<UnityTransport>()
            : GetComponent<UnityTransport>();

        // Only logs and carries on, so Host and Join can still be clicked afterwards.
        if (_utp == null)
        {
            Debug.LogError("[NetworkBootstrap] No UnityTransport found on the NetworkManager GameObject.");
        }

        // Starts sign-in early so a later Host or Join usually finds services already ready; those
        // methods call this again anyway.
        await EnsureServicesReady();
    }

    /// <summary>
    /// Initializes Unity Services and signs in anonymously. Safe to call repeatedly.
    /// </summary>
    private async Task EnsureServicesReady()
    {
        try
        {
            // Each check skips work already done, so repeat calls are cheap: once Start has
            // initialized and signed in, the calls from HostGame or JoinGame pass straight
            // through.
            if (UnityServices.State != ServicesInitializationState.Initialized)
            {
                await UnityServices.InitializeAsync();
            }

            if (!AuthenticationService.Instance.IsSignedIn)
            {
                await AuthenticationService.Instance.SignInAnonymouslyAsync();
            }
        }
        catch (Exception ex)
        {
            Debug.LogError($"[NetworkBootstrap] Services init/sign-in failed: {ex}");
            _status = "Services init failed — see console.";
            // Rethrown so the caller's catch blocks overwrite _status with their own message and
            // return failure.
            throw;
        }
    }

    // =========================================================================
    // Host
    // =========================================================================
    public async Task<string> HostGame()
    {
        // Returns null instead of a code while another attempt is running, without changing
        // _status.
        if (_busy) return null;
        _busy = true;
        _status = "Hosting…";

        try
        {
            await EnsureServicesReady();

            Allocation allocation = await RelayService.Instance.CreateAllocationAsync(maxConnections);

            // Must come before StartHost, since the transport reads this data when it starts;
            // connectionType has to be one the transport is configured for.
            _utp.SetRelayServerData(AllocationUtils.ToRelayServerData(allocation, connectionType));

            // The code is derived from this allocation's id; clients pass it to
            // JoinAllocationAsync to reach the same relay.
            _hostJoinCode = await RelayService.Instance.GetJoinCodeAsync(allocation.AllocationId);

            // On false, the fetched code stays in _hostJoinCode, but OnGUI only shows it when
            // IsHost is true.
            if (!NetworkManager.Singleton.StartHost())
            {
                Debug.LogError("[NetworkBootstrap] StartHost() returned false.");
                _status = "StartHost failed — see console.";
                return null;
            }

            _status = $"Hosting. Join code: {_hostJoinCode}";
            Debug.Log($"[NetworkBootstrap] Hosting with join code {_hostJoinCode}");
            return _hostJoinCode;
        }
        catch (RelayServiceException ex)
        {
            Debug.LogError($"[NetworkBootstrap] Relay error while hosting: {ex}");
            _status = "Relay error while hosting — see console.";
            return null;
        }
        catch (Exception ex)
        {
            Debug.LogError($"[NetworkBootstrap] Unexpected error while hosting: {ex}");
            _status = "Host failed — see console.";
            return null;
        }
        finally
        {
            // Runs on every exit path, including early returns and caught exceptions, so the guard
            // never stays stuck.
            _busy = false;
        }
    }

    // =========================================================================
    // Join
    // =========================================================================
    public async Task<bool> JoinGame(string joinCode)
    {
        // Like HostGame, a busy instance rejects the call silently and leaves _status alone.
        if (_busy) return false;

        // Checked before _busy is set, so a blank code never engages the guard.
        if (string.IsNullOrWhiteSpace(joinCode))
        {
            Debug.LogError("[NetworkBootstrap] JoinGame called with an empty code.");
            _status = "Enter a join code first.";
            return false;
        }

        _busy = true;
        _status = "Joining…";

        try
        {
            await EnsureServicesReady();

            // Trim drops whitespace pasted around the code; an unknown or expired code surfaces as
            // the RelayServiceException caught below.
            JoinAllocation joinAlloc = await RelayService.Instance.JoinAllocationAsync(joinCode.Trim());

            _utp.SetRelayServerData(AllocationUtils.ToRelayServerData(joinAlloc, connectionType));

            // Same order as hosting: relay data first, then the client start.
            if (!NetworkManager.Singleton.StartClient())
            {
                Debug.LogError("[NetworkBootstrap] StartClient() returned false.");
                _status = "StartClient failed — see console.";
                return false;
            }

            // StartClient only begins the connection, so success here doesn't yet mean the host
            // has accepted this client.
            _status = "Joined. Waiting for host…";
            Debug.Log("[NetworkBootstrap] Client started, connecting to host via Relay.");
            return true;
        }
        catch (RelayServiceException ex)
        {
            Debug.LogError($"[NetworkBootstrap] Relay error while joining: {ex}");
            _status = "Bad code / Relay error — see console.";
            return false;
        }
        catch (Exception ex)
        {
            Debug.LogError($"[NetworkBootstrap] Unexpected error while joining: {ex}");
            _status = "Join failed — see console.";
            return false;
        }
        finally
        {
            _busy = false;
        }
    }

    // =========================================================================
    // Minimal IMGUI UI — intentionally disposable.
    // =========================================================================
    private void OnGUI()
    {
        const float w = 320f;
        GUILayout.BeginArea(new Rect(10f, 10f, w, 260f), GUI.skin.box);
        GUILayout.Label("JANKENBOTS — M1 connectivity");
        GUILayout.Label(_status);
        GUILayout.Space(6f);

        // Any of the three flags counts as in session, so the Host and Join controls disappear as
        // soon as StartHost or StartClient succeeds.
        bool inSession = NetworkManager.Singleton != null &&
                         (NetworkManager.Singleton.IsHost ||
                          NetworkManager.Singleton.IsServer ||
                          NetworkManager.Singleton.IsClient);

        if (!inSession)
        {
            // Disables every control drawn until GUI.enabled is reset below, greying out both
            // buttons and the code field during an attempt.
            GUI.enabled = !_busy;

            if (GUILayout.Button("Host", GUILayout.Height(30f)))
            {
                // The task is discarded; HostGame handles its own errors and reports through
                // _status.
                _ = HostGame();
            }

            GUILayout.Space(8f);
            GUILayout.Label("Join code:");
            // The returned string is written back each frame, which is how IMGUI keeps the typed
            // text between frames.
            _joinCodeInput = GUILayout.TextField(_joinCodeInput, GUILayout.Height(24f));

            if (GUILayout.Button("Join", GUILayout.Height(30f)))
            {
                _ = JoinGame(_joinCodeInput);
            }

            GUI.enabled = true;
        }
        else
        {
            if (NetworkManager.Singleton.IsHost && !string.IsNullOrEmpty(_hostJoinCode))
            {
                GUILayout.Label("Share this join code:");
                // Shown as a TextField so the code can be selected and copied; the returned text
                // is ignored, so edits don't change the stored code.
                GUILayout.TextField(_hostJoinCode, GUILayout.Height(28f));
            }

            GUILayout.Space(8f);
            if (GUILayout.Button("Disconnect", GUILayout.Height(28f)))
            {
                // Clearing the code after Shutdown keeps an old code from appearing if this
                // instance hosts again.
                NetworkManager.Singleton.Shutdown();
                _hostJoinCode = "";
                _status = "Disconnected.";
            }
        }

        GUILayout.EndArea();
    }
}
