/*
 * Socket service contract: Start takes a callback for batches of received messages, Send transmits
 * bytes, Close stops.
 */
using Rhino.ZalriTra.Model;
using System;
using System.Collections.Generic;

namespace Rhino.ZalriTra.CefGis.SocketService
{
    internal interface IService
    {
        void Start(Action<List<ReceiveMsgModel>> action);
        void Send(byte[] dgram, int bytes);
        void Close();
    }
}
