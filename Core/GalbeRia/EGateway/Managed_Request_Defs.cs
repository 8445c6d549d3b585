/*
 * Holds the state of one managed request as it passes between a client and the gateway, and
 * carries that state across the wire as name/value pairs. A RequestContext is built either from
 * explicit ids, which it checks with IsValid, or from a received collection through
 * FromNameValuePairs, which mirrors ToNameValuePairs; the two must agree on key names. Pause and
 * RequestCancel share one lazily created wait event, so one thread can sleep until the retransmit
 * interval ends while another wakes it early. Handlers record why they could not process a
 * request, and GetHandlerRequestState reports the first record. AsynchRequestContext adds the
 * incoming and outgoing datagrams.
 */
using System;
using GalbeRia.Utilities;


namespace GalbeRia.EGateway
{
	/// <summary>
	/// Processing context for Managed Request.
	/// Only this class  needs to be exposed from EGateway specific assembly.
	/// </summary>
	public class RequestContext
	{
        /// <summary>
        /// The endpoint is addressed either by workstation and subsystem id or, when mIsGuidId is
        /// set, by mEndPointGuidId. IsValid and both name/value methods branch on that flag.
        /// </summary>
        public EndPointID mEndPoint = new EndPointID();

        public IManagedRequestHelper mHelper;
		public EManagedRequestClientState mClientState;
		public EManagedRequestGatewayState mGatewayState;
        /// <summary>
        /// A value of zero makes IsValid fail, so every valid request has a nonzero timeout.
        /// </summary>
        public Int64 mRequestTimeoutSec;
        /// <summary>
        /// Pause uses this as the interval after the last transmission. Init and Reset set it to
        /// 25, and a value of zero or less turns the wait off.
        /// </summary>
        public Int32 mRetransmitTimeoutSec;
		public String mRIDString;
        public String mHumanReadableId;
        public EGatewayDefs.EGatewayRC mResultCode;
        public Boolean mAutoCancelIfGatewayDown;
        public Boolean mAutoReprimeRequestTimerOnBusy;
        public Object mTag;
		public Int64 mFirstTxTime;
		public Int64 mLastTxTime;
		public Int32 mTxCounter;
        public Int32 mMissedResponseCounter;
		public Int64 mRequestStartTime;
		public Int64 mRequestCreateTime;
		private Boolean mValid;
        private Boolean mResetAnyZombieRequest;
        private Boolean mZombieResetAttempted;
        private Boolean mMayRetransmitOutOfOrder;
        private Boolean mIsOutOfOrderRetx;
        /// <summary>
        /// SetHumanReadableID cuts longer ids down to this many characters.
        /// </summary>
        public  const  Int32 MAX_HRID_LEN = 30;

        /// <summary>
        /// This event is created by the first Pause that follows a transmission. Until then
        /// RequestCancel has nothing to signal and returns false.
        /// </summary>
        private WaitEvent mHandleCancelEvent;

        private class HandlerFailure
        {
            public MRHandlerState mState;
            public string         mReason;
            public int            mVerbosity;

            public HandlerFailure(MRHandlerState state, string reason, int verbosity)
            {
                this.mState     = state;
                this.mReason    = reason;
                this.mVerbosity = verbosity;
            }
        }

        /// <summary>
        /// Holds HandlerFailure entries in the order they were recorded. Init assigns a new list,
        /// so the list is non-null after every constructor shown.
        /// </summary>
        System.Collections.ArrayList mHandlerState;

		public RequestContext()
		{
			Init();
		}

		/// <summary>
		/// Starts from the Init defaults and then overwrites them from the pairs. The constructor
		/// does not report a missing key, and fields read before the missing key keep their new
		/// values.
		/// </summary>
		public RequestContext( NameValuePairCollection nvps )
		{
			Init();
			FromNameValuePairs(nvps, false);
		}

		public RequestContext(Int32 clientId,
									   Int32 subSystemId,
									   String humanReadableId,
									   Int64 requestTimeoutSec,
									   Boolean reprimeRequestTimerOnBusy,
									   String appSpecificRID)
		{
            Init();
			mEndPoint.mWorkstationId = clientId;
			mEndPoint.mIsGuidId = false;
			mEndPoint.mSubSystemId = subSystemId;
			mRequestTimeoutSec = requestTimeoutSec;
            mAutoReprimeRequestTimerOnBusy = reprimeRequestTimerOnBusy;
            SetHumanReadableID(humanReadableId);
			String rid;
			// A null or empty appSpecificRID gets a freshly generated GUID string as its RID.
			if (appSpecificRID != null && appSpecificRID.Length > 0)
            {
				rid = appSpecificRID;
			}
			else
            {
				rid = System.Guid.NewGuid().ToString();
			}
			SetRIDString( rid );
			// The result is discarded. The call still matters because zero ids or a zero timeout
			// set the client state to MRC_INVALID.
			IsValid();
		}

		/// <summary>
		/// Sets the defaults shared by every constructor. It does not touch mMissedResponseCounter
		/// or the endpoint ids, which keep their initial values.
		/// </summary>
		private void Init()
		{
            mEndPoint.mIsGuidId = false;

            mRequestTimeoutSec = 0;
            mHelper = null;

            mRetransmitTimeoutSec = 25;

			mClientState = EManagedRequestClientState.MRC_DELIVERY_PENDING;
			mGatewayState = EManagedRequestGatewayState.MRG_UNKNOWN;
			mRequestStartTime = 0;
            mRequestCreateTime = 0;
			mTxCounter = 0;
			mFirstTxTime = 0;
			mLastTxTime = 0;
            mHandleCancelEvent = null;

			mRIDString = "";
            mHumanReadableId = "";
			mValid = false;
            mResultCode = EGatewayDefs.EGatewayRC.ERC_OK;
            mAutoCancelIfGatewayDown = true;
            mResetAnyZombieRequest = false;
            mZombieResetAttempted = false;
            mMayRetransmitOutOfOrder = false;
            mIsOutOfOrderRetx = false;
            mTag = null;
            mAutoReprimeRequestTimerOnBusy = false;
            
            mHandlerState = new System.Collections.ArrayList();
		}

		/// <summary>
		/// Clears the transmission counters and states for another attempt. It keeps the RID, the
		/// human-readable id, the endpoint, the request timeout and the creation time. It also
		/// clears the zombie-attempted flag, which ZombieResetFlag never clears.
		/// </summary>
		void Reset()
		{
			mRetransmitTimeoutSec = 25;
			mClientState = EManagedRequestClientState.MRC_DELIVERY_PENDING;
			mGatewayState = EManagedRequestGatewayState.MRG_UNKNOWN;
			mRequestStartTime = 0;
			mTxCounter = 0;
            mMissedResponseCounter = 0;
			mFirstTxTime = 0;
			mLastTxTime = 0;
            mResultCode = EGatewayDefs.EGatewayRC.ERC_OK;
            mResetAnyZombieRequest = false;
            mZombieResetAttempted = false;
		}
			
		/// <summary>
		/// A GUID-addressed endpoint passes with its GUID in place of the subsystem and
		/// workstation ids. A valid result does not move
		/// mClientState out of MRC_INVALID if it was set earlier.
		/// </summary>
		public bool IsValid()
		{
			//verify the values and if not valid reset current request and return false
			//if everything is valid return true here
			if( (mEndPoint.mIsGuidId ? mEndPoint.mEndPointGuidId.Length > 0 :
                 (mEndPoint.mSubSystemId != 0 && mEndPoint.mWorkstationId != 0)) &&
                mRequestTimeoutSec != 0 )
				mValid = true;
			else {
				// Example: workstation 7 with subsystem 0 reaches this branch even with a timeout
				// of 60, and its client state becomes MRC_INVALID.
				mValid = false;
				mClientState = EManagedRequestClientState.MRC_INVALID;
			}
			return mValid;
		}

		/// <summary>
		/// Only the two in-flight states count as active; MRC_INVALID and every other state return
		/// false.
		/// </summary>
		public bool Active()
		{
			switch (mClientState)
			{
				case EManagedRequestClientState.MRC_DELIVERY_PENDING:
				case EManagedRequestClientState.MRC_DELIVERED:
					return true;
			}
			return false;
		}

		/// <summary>
		/// A null rid is ignored and the previous RID is kept, while an empty string is accepted.
		/// </summary>
		public void SetRIDString( String rid )
		{
			if( rid == null )
				return;

			mRIDString = rid;
		}

        public void SetHumanReadableID( String humanReadableId )
        {
            if( humanReadableId == null )
                return;

            // Example: a 42-character id keeps its first 30 characters. A null id returns early
            // above and leaves the previous value in place.
            if (humanReadableId.Length > MAX_HRID_LEN)
            {
                mHumanReadableId = humanReadableId.Substring(0, MAX_HRID_LEN);
            }
            else
            {
                mHumanReadableId = humanReadableId;
            }
        }

		/// <summary>
		/// Clears nvps first, so afterwards the collection holds only this context's keys. Exactly
		/// one of EndPointGuidId and SubSystemId is written, matching the branch FromNameValuePairs
		/// takes. The transmit times, the missed-response counter and the retransmit interval are
		/// not sent. The method always returns true.
		/// </summary>
		public bool ToNameValuePairs( NameValuePairCollection nvps )
		{
			nvps.Init();
            // Added protocol version number
            nvps.Insert( "MRVersion", 1L );
            nvps.Insert( "ClientId", mEndPoint.mWorkstationId );
            if( mEndPoint.mIsGuidId ) {
                nvps.Insert( "EndPointGuidId", mEndPoint.mEndPointGuidId );
            }
            else {
                nvps.Insert( "SubSystemId", mEndPoint.mSubSystemId );
            }
			nvps.Insert( "HRID", mHumanReadableId );
			nvps.Insert( "RID", mRIDString );
			nvps.Insert( "ReqTimeout", mRequestTimeoutSec );
			nvps.Insert( "ClientState", (Int64)mClientState );
			nvps.Insert( "GatewayState", (Int64)mGatewayState );
            nvps.Insert( "ResetZombie", mResetAnyZombieRequest );
            nvps.Insert( "MayRetxOOR", mMayRetransmitOutOfOrder );
            nvps.Insert( "OORRetx", mIsOutOfOrderRetx );
            
			nvps.Insert( "TxCounter", mTxCounter );
			nvps.Insert( "TimeCreated", mRequestCreateTime );
			return true;
		}

		/// <summary>
		/// With gatewayParamsOnly set, only GatewayState is read and the rest of the context is
		/// left untouched. Otherwise keys are read in a fixed order, and the first missing key
		/// returns false with the fields read before it already overwritten. The full path reads
		/// neither GatewayState nor MRVersion.
		/// </summary>
		public bool FromNameValuePairs( NameValuePairCollection nvps, bool gatewayParamsOnly )
		{
			// Cleared first so that every early return in the full path reports false.
			mValid = false;
            int value;
            if( gatewayParamsOnly ) {
                value = 0;
                if( nvps.Get( "GatewayState", ref value ) ) {
                    mGatewayState = (EManagedRequestGatewayState)value;
                    return true;
                }
                LogMsg( 0, "RequestContext - no MR_GATEWAY_STATE" );
                return false;
            }
            if( !nvps.Get( "ClientId", ref mEndPoint.mWorkstationId ) ) {
                LogMsg( 0, "RequestContext - no MR_CLIENT_ID" );
                return mValid;
            }
            // EndPointGuidId wins when both keys are present. If neither key is present, the
            // method returns false without logging.
            if( nvps.Get( "EndPointGuidId", ref mEndPoint.mEndPointGuidId ) ) {
                mEndPoint.mIsGuidId = true;
            }
            else if( nvps.Get( "SubSystemId", ref mEndPoint.mSubSystemId ) ) {
                mEndPoint.mIsGuidId = false;
            }
            else {
                return mValid;
            }
			if( !nvps.Get( "HRID", ref mHumanReadableId ) ) {
				LogMsg( 0, "RequestContext - no MR_HUMAN_READABLE_ID" );
                return mValid;
            }
            if( !nvps.Get( "RID", ref mRIDString ) ) {
                LogMsg( 0, "RequestContext - no MR_RID" );
                return mValid;
            }
            if( !nvps.Get( "ReqTimeout", ref mRequestTimeoutSec ) ) {
                LogMsg( 0, "RequestContext - no MR_REQ_TIMEOUT" );
                return mValid;
			}
			value = 0;
			if( !nvps.Get( "ClientState", ref value ) ) {
				LogMsg( 0, "RequestContext - no MR_CLIENT_STATE" );
				return mValid;
			}
			// The number is cast with no range check, so an unknown number becomes an unnamed enum
			// value.
			mClientState = (EManagedRequestClientState)value;
            if( !nvps.Get( "ResetZombie", ref mResetAnyZombieRequest ) ) {
                LogMsg( 0, "RequestContext - no MR_RESET_ZOMBIE" );
                return mValid;
			}
            if( !nvps.Get( "MayRetxOOR", ref mMayRetransmitOutOfOrder ) ) {
                LogMsg( 0, "RequestContext - no MR_MAY_RETX_OOR" );
                return mValid;
			}
            if( !nvps.Get( "OORRetx", ref mIsOutOfOrderRetx ) ) {
                LogMsg( 0, "RequestContext - no MR_OOR_RETX" );
                return mValid;
			}
			if( !nvps.Get( "TxCounter", ref mTxCounter ) ) {
				LogMsg( 0, "RequestContext - no MR_RETX_COUNT" );
				return mValid;
			}
			if( !nvps.Get( "TimeCreated", ref mRequestCreateTime ) ) {
				LogMsg( 0, "RequestContext - no MR_TIME_CREATED" );
				return mValid;
			}
			// A request decoded with EndPointGuidId is valid here when its GUID is not empty and it
			// has a timeout.
			return IsValid();
		}

		/// <summary>
		/// Adds the sum of the RID's character codes as a short tag beside the full RID; for the
		/// RID "AB" the sum is 65 + 66 = 131. Any exception raised while formatting is caught, and
		/// its message is returned instead.
		/// </summary>
		public override String ToString()
		{
            String str;
            try {
                uint iVal, i;
                iVal = 0;
                for( i = 0; i < mRIDString.Length; i++ ) {
                    iVal += mRIDString[(int)i];
                }

                str = String.Format( "WS[{0}] SS[{1}] TC[{2}] MRC[{3}] MR[{4}] AR[{5}] RZ[{6}] CS[{7}] GS[{8}] HRID[{9}] RID [{10}]-{11}",
                                        mEndPoint.mWorkstationId, mEndPoint.mSubSystemId, mTxCounter, mMissedResponseCounter, mMayRetransmitOutOfOrder, mIsOutOfOrderRetx,
                                        mResetAnyZombieRequest, mClientState.ToString(), mGatewayState.ToString(), mHumanReadableId,
                                        iVal, mRIDString );
            }
            catch( Exception ex ) {
                str = String.Format( "RequestContext::ToString() error {0}", ex.Message );
            }
            return str;
 		}

        public void ReprimeRequestTimer()
        {
            // Restarts the request's lifetime clock from the current MTimer tick count.
            mRequestStartTime = MTimer.GetTickCount();
        }

		/// <summary>
		/// Blocks until the retransmit interval since the last transmission has passed. It returns
		/// true only when RequestCancel signals the event during the wait; every shortcut and a
		/// normal timeout return false. Example: with a 25-second interval and the last
		/// transmission 10000 ms ago, it waits 15000 ms.
		/// </summary>
		public Boolean Pause( String activity )
		{
            long current = MTimer.GetTickCount();
			// If we've never transmitted, we do not wait
			if (mLastTxTime == 0)
			{
				return false;
			}
			if (mHandleCancelEvent == null)
			{
				mHandleCancelEvent = new WaitEvent( true, false );
				if (mHandleCancelEvent == null) {
					return false;
				}
			}

            if (mRetransmitTimeoutSec <= 0)
            {   // Do not wait since we are expected to retransmit immediately
                return false;
            }
			// Elapsed time since first transmission
			if (current < mLastTxTime)
			{	// Tick count has rolled over.
				// When the tick count is below the last transmission time, the method skips the
				// wait instead of computing a wrapped difference.
				return false;
			}
            long eTime = current - mLastTxTime;
			// Convert seconds to milliseconds
			long retransmitTimeoutMS = mRetransmitTimeoutSec * 1000;
			// If we have already incurred a sufficient timeout since previous transmission, we do not wait
			if (eTime > retransmitTimeoutMS)
			{
				return false;
			}
			// Amount of time to wait till this request should time out
            long tWait = ( retransmitTimeoutMS - eTime );
			// When eTime exactly equals the interval, nothing is left to wait, so the method
			// returns without calling WaitOne.
			if (tWait == 0)
			{
				return false;
			}

			// Wait until the right time comes to send this request
			if (mHandleCancelEvent.WaitOne((Int32)tWait))
			{	// Cancel event was triggered
				LogMsg( 1, String.Format( "Pause cancelled [{0}] {1}", activity, this.ToString() ) );
				return true;
			}
			return false;
		}

		/// <summary>
		/// Has an effect only after Pause has created the event; before that the call returns false
		/// and signals nothing.
		/// </summary>
		public Boolean RequestCancel()
		{
			// Wake up a thread waiting for this request
			if (mHandleCancelEvent == null)
			{
				return false;
			}
			mHandleCancelEvent.Set();
			return true;
		}

        /// <summary>
        /// Setting this to true also sets ZombieResetAlreadyAttempted, which stays true when the
        /// flag is later cleared. Only Reset clears both.
        /// </summary>
        public Boolean ZombieResetFlag
        {
            get { return mResetAnyZombieRequest;}
            set {
                mResetAnyZombieRequest = value;
                if( value ) {
                    mZombieResetAttempted = true;
                }
            }
        }

        public Boolean ZombieResetAlreadyAttempted
        {
            get { return mZombieResetAttempted;}
        }

        public Boolean MayRetransmitOutOfOrder
        {
            get { return mMayRetransmitOutOfOrder;}
        }

        public Boolean IsOutOfOrderRetransmission
        {
            get { return mIsOutOfOrderRetx;}
        }

        private void LogMsg( Int32 logLevel, String message )
        {
        }

        public enum MRHandlerState
        {
            CANNOT_BE_PROCESSED_BY_MESSAGE_HANDLER_AT_THIS_TIME,
            CANNOT_BE_PROCESSED_BY_HANDLER_AT_THIS_TIME
        }

        /// <summary>
        /// Appends instead of replacing, so repeated calls keep every failure, but
        /// GetHandlerRequestState reports only the earliest one.
        /// </summary>
        public void SetHandlerRequestState(MRHandlerState state, string reason, int verbosity)
        {
            if (mHandlerState != null)
                mHandlerState.Add(new HandlerFailure(state, reason, verbosity));
        }

        public void RequestCannotBeProcessedByHandlerAtThisTime(string reason, int verbosity)
        {
            SetHandlerRequestState(MRHandlerState.CANNOT_BE_PROCESSED_BY_HANDLER_AT_THIS_TIME, reason, verbosity);
        }

        public void RequestCannotBeProcessedByHandlerAtThisTime(string reason)
        {
            this.RequestCannotBeProcessedByHandlerAtThisTime(reason, 0);
        }

        public void RequestCannotBeProcessedByMessageHandlerAtThisTime(string reason, int verbosity)
        {
            SetHandlerRequestState(MRHandlerState.CANNOT_BE_PROCESSED_BY_MESSAGE_HANDLER_AT_THIS_TIME, reason, verbosity);
        }

        public void RequestCannotBeProcessedByMessageHandlerAtThisTime(string reason)
        {
            this.RequestCannotBeProcessedByMessageHandlerAtThisTime(reason, 0);
        }

        /// <summary>
        /// Reports the earliest recorded failure by returning false with its formatted reason and
        /// verbosity. When nothing has been recorded, it returns true with an empty reason and zero
        /// verbosity.
        /// </summary>
        public Boolean GetHandlerRequestState(out string reason, out int verbosity)
        {
            reason = "";
            verbosity = 0;

            if (mHandlerState == null)
                return true;

            foreach (HandlerFailure failure in mHandlerState)
            {
                switch (failure.mState)
                {
                    case MRHandlerState.CANNOT_BE_PROCESSED_BY_HANDLER_AT_THIS_TIME:
                        reason    = String.Format("Handler Error: Reason = [{0}]", failure.mReason);
                        verbosity = failure.mVerbosity;
                        return false;

                    case MRHandlerState.CANNOT_BE_PROCESSED_BY_MESSAGE_HANDLER_AT_THIS_TIME:
                        reason    = String.Format("MHM Error: Reason = [{0}]", failure.mReason);
                        verbosity = failure.mVerbosity;
                        return false;

                }
            }
            return true;
        }
	}

	/// <summary>
	/// This class defines the progress information
	/// </summary>
	public class AsynchRequestContext : RequestContext
	{
        /// <summary>
        /// Passes true for timer repriming to the base constructor and sets it again below. It also
        /// turns off auto-cancel when the gateway is down, where the base default is true.
        /// </summary>
        public AsynchRequestContext( IManagedRequestHelper amrHelper,
                                     NetDatagram dgIn,
									 Int32 clientId,
									 Int32 subSystemId,
									 String humanReadableId,
									 Int64 requestTimeoutSec,
									 String appSpecifiedRID )
			: base( clientId, subSystemId, humanReadableId, requestTimeoutSec, true, appSpecifiedRID )
		{
			//////  These lines should go in the base constructor but it breaks backward compat
			//////  Until we clean up the code everywhere keep this extra functionality here.
			mHelper= amrHelper;
			mDgIn = dgIn;
			mDgOut = null;
			mAutoCancelIfGatewayDown = false;
            mAutoReprimeRequestTimerOnBusy = true;
		}

        // Packet information
        public NetDatagram mDgIn;
        /// <summary>
        /// Starts as null and is not set anywhere in this class.
        /// </summary>
        public NetDatagram mDgOut;
  	}

    /// <summary>
    /// RequestContext above uses a literal 25 for its retransmit interval rather than any of these
    /// constants.
    /// </summary>
    public class MR_Timeouts
	{
		public const Int32 MR_INITIAL_TIMEOUT = 25;	// OBSOLETE: IN Request auto-retransmit delay
        public const Int32 MR_INITIAL_HTTP_TIMEOUT = 20;// OBSOLETE
        public const Int32 MR_RETRANSMIT_TIMEOUT = 7; // IN Request Auto-retransmit delay
        public const Int32 MR_RETRANSMIT_HTTP_TIMEOUT = 5; //OBSOLETE
        public const Int32 MR_MIN_REQUEST_TIMEOUT = 45;	// Minimal lifetime of a request after the first succesful transmission
		public const Int32 MR_DELIVERY_TX_COUNT_LIMIT = 3; // Maximum number of delivery transmission attempts that would be made if a response is not received from the API or MR server
		public const Int32 MR_RESPONSE_TX_COUNT_LIMIT = 3; // Maximum number of delivery transmission attempts that would be made if the response is not available yet
	}
}
