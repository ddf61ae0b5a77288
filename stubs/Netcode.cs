// A plain stand-in for Netcode for GameObjects and Unity.Collections, not the library: no network.
// The game's server is this program itself, in host or headless mode, so no socket is opened and
// RPCs run as plain calls on this peer.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Netcode
{
    public class ServerRpcAttribute : Attribute { }
    public class ClientRpcAttribute : Attribute { }

    /// <summary>Setting a different Value calls OnValueChanged on this peer, the server's too.</summary>
    public class NetworkVariable<T>
    {
        public delegate void OnValueChangedDelegate(T previousValue, T newValue);
        public OnValueChangedDelegate OnValueChanged;
        T value;

        public T Value
        {
            get => value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(this.value, value)) return;
                T previous = this.value;
                this.value = value;
                OnValueChanged?.Invoke(previous, value);
            }
        }
    }

    public class NetworkObject : Component
    {
        public ulong OwnerClientId { get; private set; }
        public void Spawn() => SpawnWithOwnership(0);
        public void SpawnWithOwnership(ulong clientId) => OwnerClientId = clientId;
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public bool IsOwner => GetComponent<NetworkObject>()?.OwnerClientId == NetworkManager.Singleton.LocalClientId;
    }

    /// <summary>
    /// Host: server and local client 0. Client: client 1, whose player it spawns as the server
    /// would on approval.
    /// </summary>
    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager Singleton { get; private set; }
        public GameObject PlayerPrefab;
        public bool IsServer { get; private set; }
        public bool IsClient { get; private set; }
        public ulong LocalClientId { get; private set; }

        public NetworkManager() { Singleton = this; }

        public bool StartServer() => IsServer = true;

        public bool StartHost()
        {
            IsServer = true;
            return Join(0);
        }

        public bool StartClient() => Join(1);

        bool Join(ulong clientId)
        {
            IsClient = true;
            LocalClientId = clientId;
            Instantiate(PlayerPrefab, Vector3.zero, Quaternion.identity).GetComponent<NetworkObject>().SpawnWithOwnership(clientId);
            return true;
        }
    }
}

namespace Unity.Netcode.Transports.UNET
{
    public class UNetTransport : Component
    {
        public string ConnectAddress = "127.0.0.1";
        public int ConnectPort = 7777;
    }
}

namespace Unity.Collections
{
    public struct FixedString64Bytes
    {
        readonly string value;
        public FixedString64Bytes(string value) { this.value = value; }
        public static implicit operator FixedString64Bytes(string value) => new FixedString64Bytes(value);
        public override string ToString() => value ?? "";
    }
}
