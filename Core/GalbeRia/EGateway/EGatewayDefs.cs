using System;
namespace GalbeRia.EGateway
{
	/// <summary>
	/// Common definitions
	/// </summary>
    public sealed class EGatewayDefs
    {

        /// <summary>
        /// The class holds only nested enums, so the constructor has nothing to do.
        /// </summary>
        public EGatewayDefs()
        {
            // Needed for documentation comment
        }

        public enum EAdvConnState
        {
            ECONNSTATE_UNKNOWN  = 0,
            ECONNSTATE_DOWN     = 1,
            ECONNSTATE_UP       = 2,
            ECONNSTATE_DB_UP    = 3,
        };

        /// <summary>
        /// Return codes travel as an int in the NetDatagram frame, so existing numbers must not
        /// change.
        /// </summary>
        public enum EGatewayRC
        {
            ERC_OK                                      = 0,        // No error
            ERC_NONE                                    = 1,        // No results available
            ERC_NOT_SUPPORTED                           = 2,        // Service not supported
            ERC_COMM_ERROR                              = 3,        // Communication error with POS Controller
            ERC_DATA_FORMAT_ERROR                       = 4,        // Request data format error
            ERC_MSG_NOT_SUPPORTED                       = 5,        // Message type not supported
            ERC_VER_NOT_SUPPORTED                       = 6,        // Client Data Format version too new 
            ERC_ALREADY_INITIALIZED                     = 7,        // Session id already provided
            ERC_NOT_INITIALIZED                         = 8,        // No session id provided
            ERC_APP_ERROR                               = 9,        // Application client error
            ERC_UNKNOWN_EXCEPTION                       = 10,       // Unhandled exception error
            ERC_CLIENT_EXCEPTION                        = 11,       // Client Exception
            ERC_CONNECTION_DOWN                         = 12,       // Connection layer is down
            ERC_INET_OPEN_ERROR                         = 13,       // Open Error
            ERC_INET_CONNECT_ERROR                      = 14,       // Connect Error
            ERC_INET_OPENREQ_ERROR                      = 15,       // Open Error
            ERC_INET_SENDREQ_ERROR                      = 16,       // Send Request Error
            ERC_INET_QUERYINFO_ERROR                    = 17,       // Query Info Error
            ERC_INET_READRESP_ERROR                     = 18,       // Read Response Error
            ERC_INET_READ_ERROR                         = 19,       // Read Error
            ERC_MEM_ALLOC_ERROR                         = 20,       // Memory Allocation error
            ERC_REQ_TIMEOUT                             = 21,       // Client request timed out
            ERC_SEC_AUTH_INTERNAL_ERROR                 = 22,       // Security authentication internal error
            ERC_SEC_NOT_AUTHORIZED                      = 23,       // Security authorization error
            ERC_SEC_ENCR_ERROR                          = 24,       // Encryption error
            ERC_SEC_DECR_ERROR                          = 25,       // Decryption error
            ERC_MSG_TOO_BIG                             = 26,       // The size of the message exceeds the acceptable size limits
            ERC_USER_INVALID                            = 27,       // The user name or password is invalid
            ERC_USER_LOCKED                             = 28,       // The user account is locked
            ERC_STOP_TRANSMISSION                       = 29,       // To stop the client from retrying
            ERC_INHERITED_RECORD                        = 30,       // Inherited record
            ERC_DATA_FORMAT_ERR_AMT_TOO_LARGE           = 31,       // amt too large
            /// <summary>
            /// 9999 caps the range, and new codes go below it.
            /// </summary>
            ERC_RESERVED_LAST                           = 9999,     // last error (reserved)

            // These are older error codes
            RC_OK                                       = 0,        // No error
            /// <summary>
            /// The RC_ names alias the ERC_ codes with the same numbers. Because values repeat,
            /// Enum.ToString and Enum.GetName may return either name, so compare codes by value,
            /// not by name.
            /// </summary>
            RC_NONE                                     = 1,        // No results available
            RC_NOT_SUPPORTED                            = 2,        // Service not supported
            RC_COMM_ERROR                               = 3,        // Communication error with POS Controller
            RC_DATA_FORMAT_ERROR                        = 4,        // Request data format error
            RC_MSG_NOT_SUPPORTED                        = 5,        // Message type not supported
            RC_VER_NOT_SUPPORTED                        = 6,        // Client Data Format version too new 
            RC_ALREADY_INITIALIZED                      = 7,        // Session id already provided
            RC_NOT_INITIALIZED                          = 8,        // No session id provided
            RC_APP_ERROR                                = 9,        // Application client error
            RC_UNKNOWN_EXCEPTION                        = 10,       // Unhandled exception error
            /// <summary>
            /// Same value as ERC_RESERVED_LAST.
            /// </summary>
            RC_RESERVED_LAST                            = 9999      // last error (reserved)
        };

        /// <summary>
        /// These are plain sequential numbers, not bit flags. 3 equals 1 | 2, so capabilities
        /// cannot be combined into one value.
        /// </summary>
        public enum ENetCapability
        {
            CAP_NONE = 0,
            CAP_ENCRYPTION_HTTPS = 1,
            CAP_ENCRYPTION_PROPRIETARY = 2,
            CAP_CLIENT_AUTH_CERT = 3,
            CAP_CLIENT_AUTH_SHARED_SECRET = 4,
            CAP_SERVER_AUTH_CERT = 5,
            CAP_SERVER_AUTH_SHARED_SECRET = 6,
            CAP_SEND_SYNC = 7,
            CAP_SEND_ASYNC = 8,
            CAP_RECEIVE_POLL = 9,
            CAP_RECEIVE_DIRECT = 10,
            CAP_ENCODING_DIME = 11,
            CAP_ENCODING_MTOM = 12,
            CAP_ENCODING_BASE64 = 13
        };

        /// <summary>
        /// SC_RESERVED_LAST sits one past the last real class, 12.
        /// </summary>
        public enum EServiceClass
        {
            SC_DEFAULT = 0,
            SC_INTERNAL = 1,
            SC_REPORTS = 2,
            SC_POSTING = 3,
            SC_DBQUERY = 4,
            SC_DBUPDATE = 5,
            SC_CCS = 6,
            SC_INTFC = 7,
            SC_WS_SERVICES = 8,
            SC_SIM_SVC = 9,
            SC_KDS = 10,
            SC_CAL = 11,
            SC_VSS = 12,
            SC_RESERVED_LAST = 13
        };
    }
}
