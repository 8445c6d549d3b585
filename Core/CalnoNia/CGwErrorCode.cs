using System.Diagnostics;
using System.Data.SqlClient;
using System.Net.Sockets;
using GalbeRia.Utilities;

using Trace = System.Diagnostics.Trace;

namespace CalnoNia
{
    /// <summary>
    /// The numeric values are what callers compare, so existing values must not change. 0–5 are
    /// general results; gateway-specific codes start at 8000, and 6–7999 are unassigned.
    /// </summary>
    public enum CGwErrorCode : int
    {	GW_EC_SUCCESS			= 0,
        GW_EC_FAIL				= 1,
        GW_EC_INIT_ERROR		= 2,
        GW_EC_NO_CONNECTION		= 3,
        GW_EC_NO_DATA_FOUND		= 4,
        GW_EC_OBJECT_EXISTS		= 5,
        GW_EC_ONE_GRP_ALLOWED	= 8000,
            GW_EC_TOO_MANY_GRPS		= 8001,
            GW_EC_NO_PRIVILEGE		= 8002,
            GW_EC_CHK_ID_EXISTS		= 8003,
            GW_EC_CHK_NUM_EXISTS	= 8004,
            GW_EC_NO_CHK_NUMS		= 8005,
        GW_EC_TOO_FEW_ITEMS		= 8006,
        GW_EC_EMPL_SCHEDULED	= 8007,
        GW_EC_OPN_ON_SYSTEM		= 8008,
            GW_EC_OWNED_BY_OTHER_UWS = 8009,
        GW_EC_INVALID_PARAMS    = 8010,
        GW_EC_INVALID_WORKSTATION = 8011,
        GW_EC_INVALID_PROPERTY    = 8012,

        GW_EC_SEC_UNAUTHORIZED      = 8013,
        GW_EC_SEC_DB_ERROR          = 8014,
        GW_EC_SEC_WS_NOT_FOUND      = 8015,
        GW_EC_SEC_KEY_GENERATION_ERROR = 8016,

        GW_EC_TEST_NOT_SUPPORTED   = 8017,
        GW_EC_TEST_ALREADY_RUNNING = 8018,
        GW_EC_TEST_ALREADY_STOPPED = 8019,
        GW_EC_TEST_STARTING        = 8020,
        GW_EC_TEST_STOPPING        = 8021,
        GW_EC_TEST_EMPTY           = 8022,
        GW_EC_NOT_IMPLEMENTED      = 8023,

        // Simulator
        GW_EC_SIM_INVALID_REQ      = 8024,
        GW_EC_SIM_CANT_OPEN_FILE   = 8025,
        GW_EC_SIM_FILE_NOT_OPEN    = 8026,
        GW_EC_SIM_CANT_READ        = 8027,
        GW_EC_SIM_CANT_WRITE       = 8028,
        GW_EC_SIM_BAD_FILE_POS     = 8029,
        GW_EC_SIM_CANT_LOCK        = 8030,
        GW_EC_SIM_FILE_LOCKED      = 8031,
        GW_EC_SIM_CANT_UNLOCK      = 8032,
        GW_EC_SIM_CANT_EXECUTE     = 8033,
        GW_EC_SIM_PROCESS_NOT_RUNNING = 8034,
        GW_EC_SIM_STILL_RUNNING      = 8035,

        // CC Batch
        GW_EC_CC_CHECK_BATCHED        = 8036,
        GW_EC_CC_BATCH_ALREADY_RUNNING = 8037,


        GW_EC_CLOSED_BY_OFFLINE_UWS         = 8038, // Check Closed by remote UWS when right workstation
        GW_EC_DATA_STALE                    = 8039, // Check data modified by remote UWS while right workstation
        GW_EC_TOTAL_MISMATCH                = 8040, // Total for split check doesn't not add up to total for original check
        GW_EC_INVALID_SERVICE_ROUND         = 8041, // Closing an SR that isn't the pending one for the check.            
        GW_EC_SYSTEM_UNAUTHORIZED           = 8042, // System failed initial authorization.

        GW_EC_SYSTEM_IN_DEMO_MODE = 8043, // System is in Demo mode. Not allowed to do specific operations

        GW_EC_CC_FORMAT_ERROR				= 8044, // The EGate and SEC assemblies are running a version that is out of sync with one another.        
        GW_EC_CC_FORMAT_ERR_AMT_TOO_LARGE   = 8045,
        /// <summary>
        /// The highest code so far. Following the rule below, the next code added takes 8046 + 1 =
        /// 8047, and the compiler does not reject a reused value.
        /// </summary>
        GW_EC_CREATE_BATCH_RUNNING          = 8046,
        //[#######################################]//
        //If you add an error code,                //
        //Increment the starting point             //
        //by +1 for the next gateway code          //
        //[#######################################]//
    };
}
