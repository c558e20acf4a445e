// Stands in for Unity Netcode for GameObjects: NetworkManager, CustomMessagingManager's named
// messages, NetworkDelivery, NetworkObject and NetworkBehaviour. Several players' PCs (the host and
// the clients, each with its client id) live in this one process. The plug-in is loaded once here;
// a PC that runs it shares its table of named-message handlers, a PC that doesn't has none. A named
// message reaches the handler the receiving PC has for that name before SendNamedMessage returns,
// with NetworkManager.Singleton switched to the receiving PC while the handler runs; a message
// nobody handles is dropped.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Netcode
{
    public enum NetworkDelivery
    {
        Unreliable,
        UnreliableSequenced,
        Reliable,
        ReliableSequenced,
        ReliableFragmentedSequenced
    }

    public partial class NetworkManager
    {
        public const ulong ServerClientId = 0;

        private static readonly List<NetworkManager> Pcs = new List<NetworkManager>();

        /// <summary>The PC whose code runs now: the local PC, or the receiver while it handles a message.</summary>
        public static NetworkManager Singleton { get; private set; }

        /// <summary>Raised after Singleton changes, so the rest of the world can follow the PC.</summary>
        public static event Action Switched;

        public ulong LocalClientId { get; private set; }
        public bool IsListening { get; private set; }
        public bool IsServer { get { return IsListening && LocalClientId == ServerClientId; } }
        public CustomMessagingManager CustomMessagingManager { get; private set; }

        /// <summary>
        /// Starts a PC with the given client id (0 is the host). With runsModsOf, the new PC runs the same
        /// plug-ins as that PC and so shares its handlers; without, it has none.
        /// </summary>
        public static NetworkManager Start(ulong clientId, NetworkManager runsModsOf)
        {
            NetworkManager pc = new NetworkManager { LocalClientId = clientId, IsListening = true };
            pc.CustomMessagingManager = new CustomMessagingManager(pc, runsModsOf != null ? runsModsOf.CustomMessagingManager.Handlers : null);
            Pcs.RemoveAll(p => p.LocalClientId == clientId);
            Pcs.Add(pc);
            return pc;
        }

        /// <summary>Makes the PC the one this process plays (null: not in a game).</summary>
        public static void SetLocal(NetworkManager pc)
        {
            Singleton = pc;
            Switched?.Invoke();
        }

        public static NetworkManager Find(ulong clientId)
        {
            return Pcs.Find(p => p.LocalClientId == clientId && p.IsListening);
        }

        /// <summary>Runs the action as this PC, then switches back.</summary>
        internal void RunAs(Action action)
        {
            NetworkManager before = Singleton;
            SetLocal(this);
            try { action(); }
            finally { SetLocal(before); }
        }
    }

    public partial class CustomMessagingManager
    {
        public delegate void HandleNamedMessageDelegate(ulong senderClientId, FastBufferReader messagePayload);

        private readonly NetworkManager _owner;
        internal readonly Dictionary<string, HandleNamedMessageDelegate> Handlers;

        internal CustomMessagingManager(NetworkManager owner, Dictionary<string, HandleNamedMessageDelegate> handlers)
        {
            _owner = owner;
            Handlers = handlers ?? new Dictionary<string, HandleNamedMessageDelegate>();
        }

        public void RegisterNamedMessageHandler(string name, HandleNamedMessageDelegate callback)
        {
            Handlers[name] = callback;
        }

        /// <summary>
        /// Hands a copy of the written bytes to the receiving PC's handler for the name. Every kind of
        /// delivery arrives whole here; only a reliable one may carry more than one packet.
        /// </summary>
        public void SendNamedMessage(string name, ulong clientId, FastBufferWriter messageStream, NetworkDelivery networkDelivery = NetworkDelivery.ReliableSequenced)
        {
            if (!_owner.IsListening) throw new InvalidOperationException("The network is not running.");
            if (networkDelivery != NetworkDelivery.ReliableFragmentedSequenced && messageStream.Length > FastBufferWriter.PacketBytes)
                throw new OverflowException("A message over " + FastBufferWriter.PacketBytes + " bytes needs fragmented delivery.");
            if (!_owner.IsServer && clientId != NetworkManager.ServerClientId)
                throw new InvalidOperationException("A client can only send to the host.");
            NetworkManager to = NetworkManager.Find(clientId);
            HandleNamedMessageDelegate handler;
            if (to == null || !to.CustomMessagingManager.Handlers.TryGetValue(name, out handler)) return;
            byte[] bytes = messageStream.ToArray();
            ulong from = _owner.LocalClientId;
            to.RunAs(() =>
            {
                using (FastBufferReader r = new FastBufferReader(bytes))
                    handler(from, r);
            });
        }
    }

    /// <summary>A network-spawned part of a game object; only looked for by the plug-in.</summary>
    public partial class NetworkObject : MonoBehaviour
    {
    }

    public partial class NetworkBehaviour : MonoBehaviour
    {
    }
}
