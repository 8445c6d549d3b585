using System;

namespace GalbeRia.EGateway
{
	/// <summary>
	/// Event data for a received datagram.
	/// </summary>
	public sealed class ReceiveEvent: System.EventArgs
	{
		public NetDatagram mDg;
		/// <summary>
		/// Local time, taken when the event object is created.
		/// </summary>
		public DateTime mTm = DateTime.Now;
	}
}
