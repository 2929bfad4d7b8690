// Stand-in for XNA's Microsoft.Xna.Framework.Net gamers (see NetworkSession.cs): each machine of a
// session holds its own NetworkGamer for every gamer, so Tag is that machine's own; readiness is
// seen by every machine.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    public class NetworkGamer : Gamer
    {
        private readonly NetworkSession _session;
        private readonly byte _id;
        private bool _isReady;

        internal NetworkGamer(NetworkSession session, byte id, string gamertag, bool isReady)
        {
            _session = session;
            _id = id;
            _isReady = isReady;
            Gamertag = gamertag;
        }

        internal NetworkSession Session
        {
            get { return _session; }
        }

        public byte Id
        {
            get { return _id; }
        }

        public virtual bool IsLocal
        {
            get { return false; }
        }

        /// <summary>
        /// An invited gamer takes a public slot here too, so nobody takes a private slot.
        /// </summary>
        public bool IsPrivateSlot
        {
            get { return false; }
        }

        /// <summary>
        /// Set by the gamer's own machine and seen by every machine of the session.
        /// </summary>
        public bool IsReady
        {
            get { return _isReady; }
            set
            {
                if (!IsLocal)
                {
                    throw new InvalidOperationException("Only a local gamer's readiness can be set.");
                }
                _isReady = value;
                _session.ToEveryMachine(machine =>
                {
                    NetworkGamer copy = machine.FindGamerById(_id);
                    if (copy != null)
                    {
                        copy._isReady = value;
                    }
                });
            }
        }

        internal void SetReady(bool isReady)
        {
            _isReady = isReady;
        }

        public bool HasLeftSession { get; internal set; }
    }

    public class LocalNetworkGamer : NetworkGamer
    {
        private readonly Queue<KeyValuePair<byte[], NetworkGamer>> _received = new Queue<KeyValuePair<byte[], NetworkGamer>>();

        internal LocalNetworkGamer(NetworkSession session, byte id, string gamertag)
            : base(session, id, gamertag, false)
        {
        }

        public override bool IsLocal
        {
            get { return true; }
        }

        /// <summary>
        /// Sends the packet to every gamer of the session, this one included.
        /// </summary>
        public void SendData(byte[] data, SendDataOptions options)
        {
            byte[] packet = (byte[])data.Clone();
            Session.ToEveryMachine(machine =>
            {
                foreach (LocalNetworkGamer local in machine.LocalGamers)
                {
                    local.Arrive(packet, machine.FindGamerById(Id));
                }
            });
        }

        /// <summary>
        /// Sends the packet to the recipient alone; it is lost if the recipient has left.
        /// </summary>
        public void SendData(byte[] data, SendDataOptions options, NetworkGamer recipient)
        {
            byte[] packet = (byte[])data.Clone();
            NetworkSession machine = Session.MachineOf(recipient.Id);
            if (machine != null)
            {
                machine.Post(() =>
                {
                    LocalNetworkGamer local = machine.FindGamerById(recipient.Id) as LocalNetworkGamer;
                    if (local != null)
                    {
                        local.Arrive(packet, machine.FindGamerById(Id));
                    }
                });
            }
        }

        public bool IsDataAvailable
        {
            get { return _received.Count > 0; }
        }

        /// <summary>
        /// Copies the oldest packet into data and returns its length.
        /// </summary>
        public int ReceiveData(byte[] data, out NetworkGamer sender)
        {
            KeyValuePair<byte[], NetworkGamer> packet = _received.Dequeue();
            packet.Key.CopyTo(data, 0);
            sender = packet.Value;
            return packet.Key.Length;
        }

        private void Arrive(byte[] packet, NetworkGamer sender)
        {
            _received.Enqueue(new KeyValuePair<byte[], NetworkGamer>(packet, sender));
        }
    }
}
