namespace GalbeRia.EGateway
{
	using System;

	using SimphonyUtilities.Settings;
	using System.Windows.Forms;
	using System.Security.Cryptography;
	using System.Security.Cryptography.X509Certificates;
	using System.IO;
    using GalbeRia.Utilities;

	/// <summary>
	/// Define callback function for getting the server URL given the path
	/// </summary>
	public delegate string GetServerUrlDelegate(string strPath);

	/// <summary>
	/// Define callback function for getting the WS public key
	/// </summary>
	public delegate byte[] GetWSPublicKeyDelegate(int iClientID);

	/// <summary>
	/// Defines a delegate that gets called by Update Manager's ManagedRequestHelper
	/// for asynchronous, managed requests to write data in the state data file.
	/// </summary>
	public delegate bool UpdateRequestProgressDelegete(RequestContext requestContext, MemoryStream progressData);

	//
	// NOTE: all the following enums are also defined in SimGatewayDefs.h in SimLib
	//
	public enum ELogLevel
	{
		LOG_ALWAYS_ERROR  = -3,
		LOG_ALWAYS_WARN   = -2,
		LOG_ALWAYS_INFO   = -1,
		/// <summary>
		/// LOG_ALWAYS_DEBUG and LOG_ALWAYS both equal 0, so converting 0 back to a name can give
		/// either one. The LOG_ALWAYS_* levels run from -3 up to 0, below every flow level 1-5.
		/// </summary>
		LOG_ALWAYS_DEBUG  = 0,
		LOG_ALWAYS = 0,
		LIGHT_FLOW = 1,
		GENERAL_FLOW = 2,
		DETAIL_FLOW = 3,
		BUFFER_DUMPS = 4,
		ULTIMATE_DEBUG = 5
	};

	//
	// NOTE: all the following enums are also defined in SimGatewayDefs.h in SimLib
	//
	public enum EMsgTypes
	{
		/// <summary>
		/// These values are the codes carried in messages. C# accepts a duplicate enum value
		/// silently, so a new member must be checked against every existing number, and no member
		/// may be renumbered.
		/// </summary>
		MSG_PING = 0,
		MSG_INFO = 1,
		MSG_ERROR = 2,
		MSG_SEC_AUTH_REQ = 4,
		MSG_SEC_AUTH_RSP = 5,
		MSG_GET_EGATEWAY_LOG = 6,
		MSG_GET_EGATEWAY_CFG = 7,
		MSG_SEC_CHECK_COMM = 8,
		MSG_SEC_RENEW_AUTH_REQ = 9,

		MSG_GET_HANDLERS_LIST = 10,
		MSG_GET_HANDLERS_MSGS = 11,
		MSG_GET_HANDLERS_MODULES = 12,
		MSG_LOAD_HANDLERS = 13,
		MSG_MANAGED_REQUEST_INFO = 14,
		
		// New Messages for 8.7DPP - TAR 197280-01, as migrated to 8.7.1
		MSG_IMPORT_EXPORT_REQUEST = 100,		// Needed only for SimConfig, not posted by Hosts.
		
		/// <summary>
		/// MSG_REPORTING is 1001, one below MSG_REPORTING_FIRST. A range test from FIRST to LAST
		/// inclusive does not match it, while the multifile codes 1003-1006 do fall inside.
		/// </summary>
		MSG_REPORTING = 1001,
		MSG_REPORTING_FIRST = 1002,

		// Multifile reporting
		MSG_REPORT_REQUEST = 1003,
		MSG_REPORT_RESPONSE = 1004,
		MSG_PROCEDURE_REQUEST = 1005,
		MSG_PROCEDURE_RESPONSE = 1006,

		MSG_REPORTING_LAST = 1999,

		MSG_SALE = 2013,
		MSG_TIP_DECLARED = 2014,
		MSG_XFER = 2016,				// Internal, doesn't leave SimLib
		MSG_TRAINING_SALE = 2017,
		MSG_PROPERTY_GUID = 2018,
		MSG_KDS_POST = 2019,						// Internal message only
		MSG_LOG_TRANSACTION_CANCEL = 2021,
		MSG_LOG_NO_SALE = 2022,
		MSG_LOG_PICKUP_LOAN = 2023,
		/// <summary>
		/// These KDS codes (2030-2036) lie outside MSG_KDS_FIRST..MSG_KDS_LAST (16001-16999), so a
		/// check against that range does not catch them.
		/// </summary>
		MSG_KDS_REQUEST_CLIENT_LIST = 2030,
		MSG_KDS_UPDATE_CLIENT_STATUS = 2031,
		MSG_KDS_UPDATE_CONTROLLER_STATUS = 2032,
		MSG_KDS_READ_KDS_THEME_LIST = 2033,
		MSG_KDS_WRITE_ACTIVE_THEME = 2034,
		MSG_KDS_UPDATE_ACTIVE_THEME = 2035,
		MSG_KDS_GET_ACTIVE_THEME = 2036,

		MSG_DB_DOWNLOAD_REQUEST = 3001,
		MSG_DB_DOWNLOAD2_REQ = 3002,
		MSG_DB_DOWNLOAD3_REQ = 3003,
		MSG_DB_REC_UPDATE_REQ = 3004,	
		
		MSG_DB_DOWNLOAD_RESPONSE = 3501,
		MSG_DB_DOWNLOAD2_RSP = 3502,
		MSG_DB_DOWNLOAD3_RSP = 3503,
		MSG_DB_REC_UPDATE_RSP = 3504,
		
		// Used when downloading DB from Simphony to external system (OracleMS, LPP, etc)
		MSG_DB_UPDATE_REQUEST = 3901,
		MSG_DB_UPDATE_RESPONSE = 3902,
		
		// Used when syncing databases (Simphony peer-to-peer, not to external system).
		// NOTE: This BANDAID message is used when the WS offline replay
		// fails due to database synch issues. It sends down a copy of the
		// current databse and retries the offline replay.

		MSG_DB_OFFLINE_REPLAY_REQUEST = 3903,
		MSG_DB_OFFLINE_REPLAY_RESPONSE =3904,

		/// <summary>
		/// An RENRILIO response is its request plus 500, e.g. 5002 -&gt; 5502. The DB download codes
		/// (3001 -&gt; 3501) and the license codes (5201 -&gt; 5701) use the same offset.
		/// </summary>
		MSG_RENRILIO_REQUEST = 5001,
		MSG_RENRILIO_RESPONSE = 5501,

		MSG_RENRILIO_CREATE_BATCH_REQ =  5002,
		MSG_RENRILIO_CREATE_BATCH_RSP =  5502,

		MSG_RENRILIO_SETTLE_BATCH_REQ =  5003,
		MSG_RENRILIO_SETTLE_BATCH_RSP =  5503,

		MSG_RENRILIO_REPORT_BATCH_REQ =  5004,
		MSG_RENRILIO_REPORT_BATCH_RSP =  5504,

		MSG_EMS_REQUEST = 5101,
		MSG_EMS_RESPONSE = 5601,

		// New messages for 8.7DPP
		MSG_GET_RENRILIO_LICENSE_CONFIG_REQ  =	5201,
		MSG_GET_RENRILIO_LICENSE_CONFIG_RSP  =   5701,

		// New messages for 8.7.1 release as part of LicenseWeb.dll rework (TAR 223325)
		MSG_GET_RENRILIO_LICENSE_STATUS_REQ  =	5202,
		MSG_GET_RENRILIO_LICENSE_STATUS_RSP	=	5702,

		// New messages for 8.7.1 release as part of LicenseWeb.dll rework (TAR 223325)
		MSG_SET_RENRILIO_LICENSE_CONFIG_REQ  =	5203,
		MSG_SET_RENRILIO_LICENSE_CONFIG_RSP  =   5703,

		// New messages for 8.7.1 that may have been added to Utlities.dll (migrated to License.dll)
		MSG_GET_WS_LICENSE_STATUS_REQ   =	5204,
		MSG_GET_WS_LICENSE_STATUS_RSP   =   5704,

		MSG_GET_KDS_CLIENT_LICENSE_STATUS_REQ	= 5205,
		MSG_GET_KDS_CLIENT_LICENSE_STATUS_RSP	= 5705,

		MSG_GET_SYSTEM_LICENSE_STATUS_REQ		= 5206,
		MSG_GET_SYSTEM_LICENSE_STATUS_RSP		= 5706,
		
		MSG_PPP_PRINT_JOB		= 7001, 
		MSG_PPP_PC_STATUS_MSG	= 7002,
		MSG_PPP_PM_STATUS_MSG	= 7003,
		MSG_PPP_PRINTER_LIST	= 7004,
		MSG_PPP_CANCEL_PRINT_JOB= 7005,
		MSG_PPP_SUBMIT_PRINT_JOB= 7006,

		MSG_CHK_COUNT_GROUPS = 8001,
		MSG_CHK_CREATE = 8002,
		MSG_CHK_WRITE = 8003,
		MSG_CHK_GET_SUMMARY = 8004,
		MSG_CHK_READ = 8005,
		MSG_CHK_READ_DETAIL = 8006,
		MSG_CHK_READ_TTL = 8007, // no longer supported
		MSG_SET_OPN_ON_SYS = 8008,
		MSG_CNCL_OPN_ON_SYS = 8009,
		MSG_CHK_MI_AVAIL = 8010,
		MSG_IS_EMPL_SCHED = 8011,
		MSG_UPDATE_UWS_CASH_DRAWER = 8012,
		MSG_UPDATE_UWS_CASHIER = 8013,
		MSG_UPDATE_EMPL_CASHIER = 8014,
		MSG_UPDATE_EMPL_BANK = 8015,
		MSG_CHK_ADD_ID = 8016,
		MSG_CHK_ADD_TABLE = 8017,
		MSG_UPDATE_EMPL_RVC = 8018,
		MSG_UPDATE_UWS_RVC = 8019,
		MSG_CHK_COUNT_AUTOFIRE = 8020,
		MSG_GET_NEXT_CHECK_NUM = 8021,
		/// <summary>
		/// This summary response (8022), like 8024 for MSG_CHK_READ_TTL (8007), is not derived from
		/// its request by any fixed offset.
		/// </summary>
		MSG_CHK_GET_SUMMARY_RSP = 8022,
		MSG_CHK_LIST_AUTOFIRE = 8023,
		MSG_CHK_READ_TTL_RSP = 8024,
		MSG_CHK_COUNT_CHECKS = 8025,
		MSG_CHK_WRITE_POST_SALE = 8026,
		MSG_IS_EMPL_CLKD_IN_ANY = 8027,
		MSG_CHK_QUERY_STATE = 8028,
		MSG_BRDCST_LOCAL_CHK_SUMMARY = 8029,
		MSG_CHK_READ_HEADER_ONLY = 8031,
		MSG_UPDATE_PRINTER_LOCAL_OPTION_BITS = 8032,

		// Time Entry Mode API
		
		MSG_APPEND_CLIENT_EVENT		= 9001,
		MSG_GET_DATE_TIME			= 9002,
		MSG_READ_TIMECARD_HEADER	= 9003,
		MSG_READ_TIMECARD_DETAIL	= 9004,
		MSG_READ_TIMECLOCK_SCHED	= 9005,
		MSG_UPDATE_TIMECARD			= 9006,
		MSG_GET_GST_INFO			= 9007,
		MSG_CREATE_GST_INFO			= 9008,
		MSG_ADD_TIMECARD_HEADER		= 9010,
		MSG_UPDATE_WS_CONFIGURATION	= 9011,		// Send to Verifone to update configuration
		MSG_UPDATE_WS_STATE			= 9012,		// Sent to Verifone to update state
		MSG_SEND_SIGCAP_IMAGE		= 9013,
		MSG_READ_TIMECARD			= 9014,
		MSG_READ_NUM_CLKD_IN_EMPLS	= 9015,
		MSG_APPEND_JOURNAL_LOG		= 9016,
		MSG_APPEND_AUTH_LOG			= 9017,
		MSG_GET_SERVICE_STATE		= 9018,
		MSG_SIM_GET_SERIAL_NUM		= 9019,
		MSG_UPDATE_TIMECARD_ADJ_DTL = 9020,
		MSG_GET_ALL_TIMECARD_INFO	= 9021,
		MSG_DELETE_TIMECARD_DETAIL	= 9022,
		MSG_ADD_TIMECARD_ENTRY		= 9023,
		MSG_UPDATE_TIMECARD_BULK	= 9024,		// Send to Verifone in 8.8.COOL

		MSG_UPDATE_WS_REPLAY_STATE	= 9025,		// IDC Support

		// Messages for online and offline reporting
			
			MSG_OLR_GET_FINANCIAL_TOTALS		= 9030,
			MSG_OLR_GET_MULTIPLE_TIMECARDS		= 9031,
			MSG_OLR_POST_TOTALS					= 9032,

			/// <summary>
			/// MSG_CCS_FIRST (10000) and MSG_CCS_LAST (10999) bound the block, but no request or
			/// response uses either value.
			/// </summary>
			MSG_CCS_FIRST						= 10000,

			/// <summary>
			/// Within the CCS block a response is its request plus 100, e.g. 10004 -&gt; 10104.
			/// MSG_SETTLE_BATCH_PROXY_REQ 10005 pairs with MSG_SETTLE_BATCH_RSP 10105 despite the
			/// differing names.
			/// </summary>
			MSG_AUTH_REQ						= 10001,
			MSG_AUTH_RSP						= 10101,

			MSG_GET_AUTH_STATE_REQ				= 10002,
			MSG_GET_AUTH_STATE_RSP				= 10102,

			MSG_ABORT_AUTH_REQ					= 10003,
			MSG_ABORT_AUTH_RSP					= 10103,

			MSG_CREATE_BATCH_REQ				= 10004,
			MSG_CREATE_BATCH_RSP				= 10104,

			MSG_SETTLE_BATCH_PROXY_REQ			= 10005,
			MSG_SETTLE_BATCH_RSP				= 10105,

			MSG_GET_BATCHES_REQ					= 10006,
			MSG_GET_BATCHES_RSP					= 10106,

			MSG_GET_BATCH_DTL_REQ				= 10007,
			MSG_GET_BATCH_DTL_RSP				= 10107,

			MSG_UPDATE_BATCH_DTL_REQ			= 10008,
			MSG_UPDATE_BATCH_DTL_RSP			= 10108,

			MSG_UPDATE_BATCH_HDR_REQ			= 10009,
			MSG_UPDATE_BATCH_HDR_RSP			= 10109,

			MSG_GET_CCS_IN_BATCH_REQ			= 10010,
			MSG_GET_CCS_IN_BATCH_RSP			= 10110,

			MSG_SETTLE_CCS_BATCH_REQ			= 10011,
			MSG_SETTLE_CCS_BATCH_RSP			= 10111,

			MSG_GET_CCDI_FOR_CCS_REQ			= 10012,
			MSG_GET_CCDI_FOR_CCS_RSP			= 10112,

			MSG_REPORT_CCS_BATCH_REQ			= 10013,   // Upgrade report batch to tw scope
			MSG_REPORT_CCS_BATCH_RSP			= 10113,
			
			MSG_UPDATE_CCDI_CONFIG_REQ			= 10014,
			MSG_UPDATE_CCDI_CONFIG_RSP			= 10114,

		MSG_CHECK_CCDI_CONFIG_REQ			= 10015,
		MSG_CHECK_CCDI_CONFIG_RSP			= 10115,

			MSG_CCS_LAST						= 10999,

			MSG_TEST_START = 11001,
			MSG_TEST_STOP  = 11002,
			MSG_TEST_SUSPEND  = 11003,
			MSG_TEST_STATISTICS = 11004,
			MSG_TEST_HISTORY = 11005,

			MSG_OPS_TEST_START = 11010,
			MSG_OPS_TEST_STATS = 11011,
			MSG_OPS_TEST_KILL = 11012,
			MSG_OPS_TEST_STOP = 11013,

			MSG_OPS_TEST_REPLACE_FILE = 11014,
			MSG_OPS_TEST_RUN_PROG = 11015,


			MSG_INTFC_FIRST						= 12000,

		// Manager OPERA/PMS-related
			MSG_INTFC_REQ						= 12001,
			/// <summary>
			/// Here the response is the request plus 1, not plus 100 as in the CCS and SIM blocks.
			/// The Operational Control pair (20201/20202) also uses plus 1, while the MCP pair uses
			/// plus 50 (20301 -&gt; 20351).
			/// </summary>
			MSG_INTFC_RSP						= 12002,

		// UpdMgr - force SIM Db sync - TAR 185587
			MSG_INTCFC_SIMDB_SYNC					= 12003,
			MSG_INTFC_REQ_RETRY					= 12004,

			MSG_INTFC_LAST						= 12999,

			MSG_ASEQ_INFO = 13001,
			MSG_ASEQ_RUN = 13002,
			MSG_ASEQ_PARAMS_INFO = 13003,					
			MSG_ASEQ_RUN_AND_QUIT = 13004,
			MSG_ASEQ_QUERY_STATUS = 13005,
			MSG_ASEQ_KILL = 13006,
			MSG_ASEQ_STEP_TYPES = 13007,
			MSG_ASEQ_SAVE = 13008,
			MSG_ASEQ_SCHEDULE_LIST = 13009,
			MSG_ASEQ_SAVE_SCHEDULE = 13010,
			MSG_ASEQ_DEL_SCHEDULE = 13011,
			MSG_ASEQ_DEL = 13012,			

			MSG_WS_SVC_REQ = 14001,
			MSG_WS_SVC_RSP = 14101,
			MSG_WS_SVC_PING = 14102,
			MSG_WS_SVC_LAST = 14999,

			// added for 8.7.1 - File IO between Handler and Gateway in SimLib.dll
			MSG_SIM_FIRST		= 15001,

			/// <summary>
			/// MSG_SIM_FIRST has the same value, 15001, so this range bound is itself a real
			/// message, unlike MSG_CCS_FIRST. Each SIM response is its request plus 100, e.g. FOPEN
			/// 15002 -&gt; 15102.
			/// </summary>
			MSG_SIM_SYSTEM_CMD_REQ			= 15001,
			MSG_SIM_SYSTEM_CMD_RSP			= 15101,
			MSG_SIM_FOPEN_REQ				= 15002,
			MSG_SIM_FOPEN_RSP				= 15102,
			MSG_SIM_FCLOSE_REQ				= 15003,
			MSG_SIM_FCLOSE_RSP				= 15103,
			MSG_SIM_FSEEK_REQ				= 15004,
			MSG_SIM_FSEEK_RSP				= 15104,
			MSG_SIM_FTELL_REQ				= 15005,
			MSG_SIM_FTELL_RSP				= 15105,
			MSG_SIM_FEOF_REQ				= 15006,
			MSG_SIM_FEOF_RSP				= 15106,
			MSG_SIM_FLOCK_REQ				= 15007,
			MSG_SIM_FLOCK_RSP				= 15107,
			MSG_SIM_FUNLOCK_REQ				= 15008,
			MSG_SIM_FUNLOCK_RSP				= 15108,
			MSG_SIM_FGETS_REQ				= 15009,
			MSG_SIM_FGETS_RSP				= 15109,
			MSG_SIM_FREAD_REQ				= 15010,
			MSG_SIM_FREAD_RSP				= 15110,
			MSG_SIM_FWRITE_REQ				= 15011,
			MSG_SIM_FWRITE_RSP				= 15111,
			MSG_SIM_SYSTEM_CMD_POLL_REQ		= 15012,
			MSG_SIM_SYSTEM_CMD_POLL_RSP		= 15112,
			MSG_SIM_FGETFILE_REQ			= 15013,
			MSG_SIM_FGETFILE_RSP			= 15113,
			MSG_SIM_FPUTFILE_REQ			= 15014,
			MSG_SIM_FPUTFILE_RSP			= 15114,

			MSG_SIM_LAST		= 15999,

			// KDS

			MSG_KDS_FIRST					= 16001,
			MSG_KDS_DB_RELOAD_REQ			= 16002,
			MSG_KDS_SEND_SUBORDER_REQ		= 16003,
			MSG_KDS_SEND_CHK_UPDATE_MSG		= 16004,
			MSG_KDS_RESPONSE_CODE_RSP		= 16005,
			MSG_KDS_PRINTER_INFO_REQ		= 16006,
			MSG_KDS_PRINTER_INFO_RSP		= 16007,
			MSG_KDS_SEND_ORDER_STATUS_UPDATE= 16008, // added to support MacroFree with Handheld Order Status
			MSG_KDS_LAST					= 16999,

			// Importer messages

			MSG_CAL_FIRST = 17000,
            /// <summary>
            /// Importer responses are the request plus 100, e.g. 17005 -&gt; 17105.
            /// </summary>
            MSG_CAL_GET_TIME_REQ      = 17001,
            MSG_CAL_GET_TIME_RSP      = 17101,
            MSG_CAL_GET_LIST_REQ      = 17002,
            MSG_CAL_GET_LIST_RSP      = 17102,
            MSG_CAL_GET_FILE_BLOCK_REQ= 17003,
            MSG_CAL_GET_FILE_BLOCK_RSP= 17103,
            MSG_CAL_EXEC_DLL_REQ      = 17004,
            MSG_CAL_EXEC_DLL_RSP      = 17104,
            MSG_CAL_GET_WS_LIST_REQ  = 17005,
            MSG_CAL_GET_WS_LIST_RSP	 = 17105,
            MSG_CAL_DISCOVERY_REQ	 = 17006,
            MSG_CAL_DISCOVERY_RSP	 = 17106,
            MSG_CAL_CREATE_WS_REQ	 = 17007,
            MSG_CAL_CREATE_WS_RSP	 = 17107,
            MSG_CAL_PKG_STATUS_UPDATE_REQ = 17008,
            MSG_CAL_PKG_STATUS_UPDATE_RSP   =   17108,
            MSG_CAL_EXEC_DLL_CALL_REQ = 17009,
			MSG_CAL_EXEC_DLL_CALL_RSP = 17109,
			/// <summary>
			/// No response code 17110 is defined for this request.
			/// </summary>
			MSG_CAL_GET_POSTING_URL_REQ = 17010,
			MSG_CAL_LAST			  = 17999,

			// File Date
			MSG_FILE_DATE_REQ		 = 18001,
			MSG_FILE_DATE_RSP		 = 18002,

			// Messages for Verifone Sentinel
			MSG_VSS_FIRST						 = 19001,
			/// <summary>
			/// This shares 19001 with MSG_VSS_FIRST. Enum.ToString for 19001 may return either
			/// name, so compare by value, not by name.
			/// </summary>
			MSG_VSS_EVENT = 19001,
			MSG_VSS_STATUS						= 19002,
			MSG_VSS_LAST						= 19200,
		
		// Messages exchanged between Simphony and TMS
		MSG_TMS_FIRST				= 19201,
		/// <summary>
		/// 19201-19400 is a reserved range with no message defined in it. It follows directly after
		/// MSG_VSS_LAST (19200).
		/// </summary>
		MSG_TMS_LAST				= 19400,

		// Messages for Offline Reporting APIs
			// Framework
			MSG_OLR_FIRST							= 19401,
			
			// Download balance catchup
			MSG_OLR_GET_REPORT						= 19401,			
			/// <summary>
			/// The request MSG_OLR_GET_REPORT equals MSG_OLR_FIRST (19401). Responses here are the
			/// request plus 1, e.g. 19404 -&gt; 19405, and no member uses 19403.
			/// </summary>
			MSG_OLR_GET_REPORT_RSP					= 19402,
			MSG_OLR_INCREMENT_EMPL_SHIFT			= 19404,
			MSG_OLR_INCREMENT_EMPL_SHIFT_RSP		= 19405,
			MSG_OLR_INCREMENT_CHSR_SHIFT			= 19406,
			MSG_OLR_INCREMENT_CHSR_SHIFT_RSP		= 19407,
			MSG_OLR_EMPL_SHIFT_INCREMENTED_BY_OTC	= 19408,
			MSG_OLR_CSHR_SHIFT_INCREMENTED_BY_OTC	= 19409,
			MSG_OLR_LAST                            = 19600,
		
		// Offline Database updates (LEGV5 - 10.0)
			MSG_OLDB_FIRST							= 19601,
			/// <summary>
			/// This shares 19601 with MSG_OLDB_FIRST, so the first bound is also a real message.
			/// </summary>
			MSG_OLDB_UPDATE_ORDER_DEVICE			= 19601,
			MSG_OLDB_UPDATE_EMPLOYEE				= 19602,
			MSG_OLDB_UPDATE_MENU_ITEM				= 19603,
			MSG_OLDB_UPDATE_SERV_PRD				= 19604,
			MSG_OLDB_LAST							= 19800,
			
		// Messages for Device Abstraction to handle Record/replay of OPI messages
			MSG_READ_INTERFACES = 20000,
			MSG_POST_OFFLINE_MSG = 20001,
			MSG_GET_NEXT_OFFLINE_MSGS = 20002,
			MSG_UPDATE_OFFLINE_MSG = 20003,

		// Messages for Cash Management APIs
			MSG_CM_FIRST							= 20101,
			MSG_CM_INSERT_TILL_DETAIL				= 20102,
			MSG_CM_LAST							    = 20199,

		// Messages for Operational Control (TAR 247956)
			MSG_OPS_CTRL_FIRST						= 20200,
			MSG_OPS_CTRL_CMD_REQ					= 20201,
			MSG_OPS_CTRL_CMD_RSP					= 20202,
			MSG_OPS_CTRL_LAST						= 20299,

		// Messages for Mobile Configuration Portal (TAR 249646)
			MSG_MCP_FIRST							= 20300,
			MSG_MCP_CMD_REQ							= 20301,
			MSG_MCP_CMD_RSP							= 20351,
			MSG_MCP_LAST							= 20399,

		// Messages for Online Licensing 8.7.1.1
			MSG_LIC_WS_AND_KDS_UPDATE_REQ			= 20400,
			MSG_LIC_WS_AND_KDS_UPDATE_RSP			= 20401,
			// NOTE: The range 20400-20599 is allocated to online licensing
			MSG_LIC_LAST							= 20599,

		// Messages for CrossWave DTS
			MSG_DTS_INVOKE_JOB					= 21001,

		// Messages for Usage Error Reporting
			MSG_UER_SAVE_WS_LOG					= 22001,
			MSG_UER_SAVE_MSG_STATS				= 22003,

		//Messages for Heuristics
			MSG_HEURISTIC_ALGORITHM_CHECKS        = 22004,
			MSG_HEURISTIC_ALGORITHM_TIMECARDS     = 22005,
			MSG_HEURISTIC_ALGORITHM_ONLINE_DATA   = 22006,
			MSG_HEURISTIC_ALGORITHM_OFFLINE_DATA  = 22007,
			MSG_HEURISTIC_ALGORITHM_MENUS         = 22008,
			MSG_HEURISTIC_ALGORITHM_EMPLOYEES     = 22009,
    };

	public enum EManagedRequestClientState
	{
		/// <summary>
		/// MRC_INVALID is 0, so default(EManagedRequestClientState) and an unset field read as
		/// invalid. Members are numbered by position, so inserting one shifts every later value.
		/// </summary>
		MRC_INVALID,
		MRC_DELIVERY_PENDING,				// request not delivered to RequestServer yet
		MRC_DELIVERED,						// Delivered to server and no further intervention needed
		MRC_PROCESSED,						// Processed by request server, response message delivered.
		
		MRC_DELIVERY_FAILURE_NODE_DOWN,		// Request Server Node is down
		MRC_DELIVERY_TIMEOUT,				// Timed out trying to deliver request
		MRC_RESPONSE_FAILURE_NODE_DOWN,		// Request processTask Node is down.
		MRC_RESPONSE_TIMEOUT,				// Timed out while waiting for response
		MRC_CANCELLED,						// Request cancelled by the requestor
		MRC_FORCED_OFFLINE,					// Taken offline by Master due to Disable_SIM_Processing
		MRC_FAILED							// Request failed in some unknown way (rest all mapped)
	}

	public enum EManagedRequestGatewayState
	{
		/// <summary>
		/// MRG_UNKNOWN is 0 and is what default(EManagedRequestGatewayState) yields;
		/// MRG_STATE_ACCEPTED is 1. Members are numbered by position, so order must be kept.
		/// </summary>
		MRG_UNKNOWN,						// the gateway state is unknown
		MRG_STATE_ACCEPTED,					// the gateway accepted the request (default state)
		MRG_STATE_BUSY,						// the gateway wants to tell client may have to wait
		MRG_STATE_RESPONSE_AVAILABLE,		// response available, and response message sent to the client.
		MRG_STATE_OTHER_REQUEST_ACTIVE,		// Multiple Activation not supported error
		MRG_ERROR
	}

    public interface IManagedRequestHelper
    {
        /// <summary>
        /// cancelFlag is passed by ref, so a value the implementation assigns is seen by the caller
        /// after the call returns.
        /// </summary>
        void SendingRequest(RequestContext requestContext, ref bool cancelFlag);
        void GatewayBusy(RequestContext requestContext, ref bool cancelFlag, MemoryStream progressStream);
        void GatewayDown(RequestContext requestContext, bool deliveredToHandler, ref bool cancelFlag);
        void RequestDone(AsynchRequestContext asyncRequestContext);
    }

    public enum ERequestState
	{
		/// <summary>
		/// This is the zero member, so a default ERequestState is not active.
		/// </summary>
		MR_REQUEST_NOT_ACTIVE,		// No request is active
		MR_REQUEST_ACTIVE			// Request is active
	}

	//
	// NOTE: all the following enums are also defined in SimGatewayDefs.h in SimLib
	//
	// NOTE: NEVER change the values of any of the Tms configuration colums
	public enum TmsConfigurationColumns
	{
		RevenueCenterID			= 0,
		RevenueCenterObjNum		= 1,
		WorkstationID			= 2,
		WorkstationObjNum		= 3,
		Protocol				= 4,
		HostAddress				= 5,
		Port					= 6,
		Url						= 7,

		/// <summary>
		/// TMSWorkstations sits at 100000, far above the column indexes 0-7, so it never equals a
		/// column index.
		/// </summary>
		TMSWorkstations			= 100000
	};

	public enum DbDownloadSchemaVersions
	{
		SCHEMA_VERSION_1 = 1,
		SCHEMA_VERSION_2 = 2,
		SCHEMA_VERSION_3 = 3,
		SCHEMA_VERSION_4 = 4,
		SCHEMA_VERSION_5 = 5,
		SCHEMA_VERSION_6 = 6,
		SCHEMA_VERSION_7 = 7,
		/// <summary>
		/// Versions 8, 9 and 13-15 have no member. Casting such an int still compiles and runs, but
		/// Enum.IsDefined returns false for it.
		/// </summary>
		SCHEMA_VERSION_10 = 10,
		SCHEMA_VERSION_11 = 11,
		SCHEMA_VERSION_12 = 12,
		SCHEMA_VERSION_16 = 16,
		SCHEMA_VERSION_17 = 17,
		SCHEMA_VERSION_18 = 18,
		SCHEMA_VERSION_19 = 19,
		SCHEMA_VERSION_20 = 20,
		SCHEMA_VERSION_21 = 21,
		SCHEMA_VERSION_22 = 22,
		/// <summary>
		/// LATEST_SCHEMA_VERSION aliases this value (23), so a newer version needs it repointed.
		/// Converting 23 to a name may give either name.
		/// </summary>
		SCHEMA_VERSION_23 = 23,

		// The schema should be the latest version number.
		LATEST_SCHEMA_VERSION = SCHEMA_VERSION_23
	};

	public enum HistogramType
	{
		/// <summary>
		/// EVEN is 0, the default value of a HistogramType.
		/// </summary>
		EVEN,
		BOTTOMHEAVY,
		TOPHEAVY,
		CUSTOM
	}

	/// <summary>
	/// Interface definition for a client to be given to create a SAP to the
	/// Simphony gateway. This SAP is used to talk to a Service which implements
	/// the IRequestServer interface.
	/// </summary>
	public interface IGatewayClient
	{
		EGatewayDefs.EGatewayRC	Start(NetCredentials cr);
		EGatewayDefs.EGatewayRC	Stop();

		bool SupportsCapability(EGatewayDefs.ENetCapability e);

		/// <summary>
		/// By C# rules, an implementation must assign dgOut on every return path, including error
		/// returns.
		/// </summary>
		EGatewayDefs.EGatewayRC	SendSyncRequest(NetDatagram dgIn, out NetDatagram dgOut);
		EGatewayDefs.EGatewayRC SendSyncRequest(NetDatagramContainer dgIn, out NetDatagramContainer dgOut);
		EGatewayDefs.EGatewayRC	SendSyncRequest(NetDatagram dgIn, out NetDatagram dgOut, bool bEncrypted);
		EGatewayDefs.EGatewayRC SendSyncRequest(NetDatagramContainer dgIn, out NetDatagramContainer dgOut, bool bEncrypted);
		EGatewayDefs.EGatewayRC	SendSyncManagedRequest(RequestContext context, NetDatagram dgIn, out NetDatagram dgOut, bool bEncrypted);
		EGatewayDefs.EGatewayRC  SendSyncManagedRequest(RequestContext context, NetDatagramContainer dgIn, out NetDatagramContainer dgOut, bool bEncrypted);
		EGatewayDefs.EGatewayRC	SendAsyncManagedRequest(AsynchRequestContext asynchRequestContext, bool bEncrypted);

		string			GetAuthenticationToken(byte[] btSessionKey);
		EGatewayDefs.EAdvConnState	GetConnectionState();
		NetCredentials	GetCurrentNetCredentials();

	}

	/// <summary>
	/// Interface definition for a service to implement, which allows it to be plugged
	/// into the Simphony gateway. A service uses this interface to register handler
	/// methods to get messages of handler specific (remaining) types.
	/// </summary>
	public interface IRequestServer
	{
		EGatewayDefs.EGatewayRC Start(NetCredentials cr);
		EGatewayDefs.EGatewayRC Stop();

		bool SupportsCapability(EGatewayDefs.ENetCapability e);

		/// <summary>
		/// Handlers are keyed by the int message type, so an EMsgTypes value is cast to int here
		/// and in UnregisterReceiveHandler.
		/// </summary>
		EGatewayDefs.EGatewayRC RegisterReceiveHandler(int msgType, DatagramReceivedHandler serviceHandler);
		EGatewayDefs.EGatewayRC UnregisterReceiveHandler(int msgType);
	}

	/// <summary>
	/// Interface to be used by a service for receiving messages from Simphony
	/// clients. Clients can use this interface to send messages to Simphony service.
	/// </summary>
	public interface IMessageHandler
	{
		bool Init(EGatewayAppParams appParams);
		bool DeInit(int iReason);

		/// <summary>
		/// Types are returned as plain ints. GetVersion and IsVersionSupported take the same int to
		/// select a type.
		/// </summary>
		int []	SupportedMessageTypes();
		int		GetVersion(int msgType);
		bool	IsVersionSupported(int msgType, int iVersion);

		EGatewayDefs.EGatewayRC	HandleMessage(NetDatagram dgIn, out NetDatagram dgOut, EGatewayAppParams appParams);
	}

	/// <summary>
	/// interface to be implemented by external handlers that want to use
	/// EGateway's shared database connection for their message handlers. This allows message
	/// handlers to get the database connection information of the shared connection. This
	/// interface is used by gateway's dynamic loading to notify EGateway about shared
	/// database connection.
	/// </summary>
	public interface IMessageHandlerEx
	{
		/// <summary>
		/// Get the list of supported message types (defined by SimLib) for 
		/// extended interface.
		/// </summary>
		/// <returns></returns>
		int []	SupportedMessageTypesEx();

		/// <summary>
		/// Get the database connection to be used with the given message type.
		/// </summary>
		/// <param name="msgType">IN: message type defined in SimLib</param>
		/// <param name="dbConnectionInfo">OUT: database connection to be used with gateway</param>
		/// <returns></returns>
		bool	UseSharedDbConnection(int msgType, out DatabaseSettings dbConnectionInfo);
	}

	/// <summary>
	/// Interface definition of an object that can be written to and read from a stream
	/// </summary>
	public interface ISerializable
	{
		/// <summary>
		/// This ISerializable is distinct from System.Runtime.Serialization.ISerializable. A file
		/// importing both namespaces must qualify the name.
		/// </summary>
		void Serialize(Stream s);

		void Deserialize(Stream s);
	}

	/// <summary>
	/// Interface definition of the messages converter interface
	/// </summary>
	public interface IMessageConverter
	{
		ConversionInfo [] SupportedConversions();

		bool IsConversionSupported(ConversionInfo conversionInfo);

		EGatewayDefs.EGatewayRC Convert(ConversionInfo conversionInfo, EGatewayAppParams appParams, NetDatagram dgIn, out NetDatagram dgOut);		
	}

	/// <summary>
	/// Interface definition of the save/load interface
	/// </summary>
	public interface ISavable
	{
		void Save(NetDatagram dg, string filename);

		void Load(string filename);
	}

} // End Namespace

namespace GalbeRia.Utilities
{
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// Both arguments and the result are object, so callers cast to and from the concrete types
    /// themselves.
    /// </summary>
    public delegate object ThreadBridgeDelegate(object stateData, object inData);
}
