/*
 * Handler signature for a received datagram; any reply is returned through dgOut.
 */
using System;

namespace GalbeRia.EGateway
{
    public delegate void DatagramReceivedHandler( Object source, ReceiveEvent e, out NetDatagram dgOut );
}
