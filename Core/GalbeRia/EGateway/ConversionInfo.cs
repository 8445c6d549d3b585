using System;

namespace GalbeRia.EGateway
{
	/// <summary>
	/// Describes a message type conversion between two versions.
	/// </summary>
	public class ConversionInfo
	{
		public	int		msgType;
		public	int		iVersionFrom;
		public	int		iVersionTo;

		// Constructor with all the parameters
		// Note: This can also act as a "hint"
		public ConversionInfo( int msgType, int iVersionFrom, int iVersionTo) 
		{
			this.msgType = msgType;
			this.iVersionFrom = iVersionFrom;
			this.iVersionTo = iVersionTo;
		}

        /// <summary>
        /// Two instances are equal when all three fields match.
        /// </summary>
        public override bool Equals(Object obj)
        {
            if (obj == null)
            {
                return false;
            }

            ConversionInfo cInfo = obj as ConversionInfo;
            if (cInfo == null)
                return false;
            else
                return (this.iVersionFrom == cInfo.iVersionFrom && this.iVersionTo == cInfo.iVersionTo && this.msgType == cInfo.msgType);
        }

        /// <summary>
        /// The hash uses the same three fields as Equals; for example, type 5 from version 1 to 2
        /// hashes "5;1;2". The fields are public and mutable, so changing one while the object is a
        /// hash key makes it unreachable.
        /// </summary>
        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }

        public override string ToString()
        {
            return (msgType.ToString() + ";" + iVersionFrom.ToString() + ";" + iVersionTo.ToString());
        }
	}
}
