/*
 * Holds an end point's identity as a workstation number, a subsystem number, a GUID string and a
 * flag, all reset by the constructor and printed together by ToString.
 */
using System;

namespace GalbeRia.EGateway
{
    public class EndPointID
    {
        // The following members are exclusive of each other.       
        public int     mWorkstationId;
        public bool    mIsGuidId;
        public int     mSubSystemId;
        public string  mEndPointGuidId;

        public EndPointID()
        {
            Reset();
        }

        private void Reset()
        {
            mIsGuidId = false;
            mSubSystemId = 0;
            // Starts as an empty string rather than null, so ToString prints empty brackets.
            mEndPointGuidId = "";
            mWorkstationId = 0;
        }

        public override string ToString()
        {
            return string.Format("EID: WSID [{0}] SSID [{1}] IsGuid [{2}] Guid [{3}]",
                this.mWorkstationId,
                this.mSubSystemId,
                this.mIsGuidId,
                this.mEndPointGuidId);
        }
    }
}
