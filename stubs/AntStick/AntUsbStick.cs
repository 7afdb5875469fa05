// Stand-in for the ANT USB stick and its driver (a device; no registry serves it). It opens the
// stick or reports none, opens channels for the device type and number asked for, hands each open
// channel the 8-byte broadcast pages of the sensors in range and records the acknowledged pages
// sent. Sensors come into range only when a test or a try hands it their pages: it makes up no data.
using System;
using System.Collections.Generic;
using System.Linq;

namespace AntStick
{
    public class AntUsbStick
    {
        private readonly List<AntChannel> channels = new List<AntChannel>();

        /// <summary>
        /// The stick plugged into this machine, as a test or a try sets it; null when there is none.
        /// </summary>
        public static AntUsbStick Plugged { get; set; }

        /// <summary>
        /// Opens the plugged stick; null reports that there is no stick.
        /// </summary>
        public static AntUsbStick Open()
        {
            return Plugged;
        }

        /// <summary>
        /// The acknowledged pages sent on any channel, oldest first.
        /// </summary>
        public List<SentPage> Sent { get; } = new List<SentPage>();

        /// <summary>
        /// Device number 0 is a wildcard: the channel hears every sensor of the type.
        /// </summary>
        public AntChannel OpenChannel(byte deviceType, ushort deviceNumber)
        {
            var channel = new AntChannel(this, deviceType, deviceNumber);
            lock (channels)
            {
                channels.Add(channel);
            }
            return channel;
        }

        /// <summary>
        /// A sensor in range broadcasts a page: every open channel that matches it receives it.
        /// </summary>
        public void Broadcast(byte deviceType, ushort deviceNumber, params byte[] page)
        {
            if (page.Length != 8)
            {
                throw new ArgumentException("An ANT broadcast page is 8 bytes.");
            }
            foreach (var channel in Matching(deviceType, deviceNumber))
            {
                channel.OnReceived(deviceNumber, page);
            }
        }

        /// <summary>
        /// The sensor goes out of range: channels opened for it alone report the loss and search.
        /// </summary>
        public void OutOfRange(byte deviceType, ushort deviceNumber)
        {
            foreach (var channel in Matching(deviceType, deviceNumber).Where(c => c.DeviceNumber != 0))
            {
                channel.OnLost();
            }
        }

        internal void Close(AntChannel channel)
        {
            lock (channels)
            {
                channels.Remove(channel);
            }
        }

        private List<AntChannel> Matching(byte deviceType, ushort deviceNumber)
        {
            lock (channels)
            {
                return channels.Where(c => c.DeviceType == deviceType && (c.DeviceNumber == 0 || c.DeviceNumber == deviceNumber)).ToList();
            }
        }
    }

    public class AntChannel
    {
        private readonly AntUsbStick stick;

        internal AntChannel(AntUsbStick stick, byte deviceType, ushort deviceNumber)
        {
            this.stick = stick;
            DeviceType = deviceType;
            DeviceNumber = deviceNumber;
        }

        public byte DeviceType { get; }
        public ushort DeviceNumber { get; }

        /// <summary>
        /// A broadcast page arrived: the sender's device number and the 8 bytes.
        /// </summary>
        public event Action<ushort, byte[]> Received;

        /// <summary>
        /// The sensor this channel tracks stopped being heard; the channel searches again.
        /// </summary>
        public event Action Lost;

        public void SendAcknowledged(byte[] page)
        {
            lock (stick.Sent)
            {
                stick.Sent.Add(new SentPage(DeviceType, DeviceNumber, page));
            }
        }

        public void Close()
        {
            stick.Close(this);
        }

        internal void OnReceived(ushort deviceNumber, byte[] page)
        {
            Received?.Invoke(deviceNumber, (byte[])page.Clone());
        }

        internal void OnLost()
        {
            Lost?.Invoke();
        }
    }

    public class SentPage
    {
        public SentPage(byte deviceType, ushort deviceNumber, byte[] data)
        {
            DeviceType = deviceType;
            DeviceNumber = deviceNumber;
            Data = data;
        }

        public byte DeviceType { get; }
        public ushort DeviceNumber { get; }
        public byte[] Data { get; }
    }
}
