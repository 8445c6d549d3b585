/*
 * Assigns a fixed integer number to each kind of downloadable database file, as an enum whose
 * underlying type is int. Every member states its value explicitly, so members are grouped by
 * subject rather than sorted by number, and moving a member within the source leaves its number
 * unchanged. Any code that casts between an int and this enum depends on these exact numbers, so
 * an existing value must not be changed or given to another member.
 */
namespace GalbeRia.EGateway
{
    /// <summary>
    /// The values are not contiguous and not in ascending order, and no two members share a number,
    /// so a cast from int matches at most one name. An int with no matching member still casts
    /// without error, to an unnamed value.
    /// </summary>
    public enum DbDownloadFileNumbers : int {
        FN_SYS_PARM	                =	 1,
        FN_SYS_DESC	                =	 2,
        FN_CNCY_DEF	                =	15,
        FN_MACRO_DEF                =	16,
        FN_TAX_CLASS                =	17,
        FN_RVC_CFG                  =	19,
        FN_MAJ_GRP_DEF              =	24,
        FN_FAM_GRP_DEF              =	26,
        FN_MI_MASTER_DEF            =	28,
        FN_DSC_DEF                  =	34,
        FN_SVC_DEF                  =	35,
        FN_TMED_DEF                 =	36,
        FN_IF_DEF                   =	70,
        FN_EMPL_CLASS_DEF           =	43,
        FN_EMPL_DEF                 =   44,
        FN_HELP_SCRN_DEF            =   57,
        /// <summary>
        /// This member is declared after members numbered up to 70, but it still takes one of the
        /// low numbers. Position in the list never affects a value.
        /// </summary>
        FN_TTL_SET_DEF              =   6,
        
        //GUI
        FN_WSR_ASEQ_DEF             =   4,
        FN_LANG_DEF                 =   502,
        FN_STRINGS_DEF              =   503,
        FN_SERVICE_HOST_DEF         =   511,
        FN_PRINTER_DEF              =   501,

        FN_JOB_CODE_DEF             =   41,
        FN_ROLE_DEF                 =   510,
        FN_ROLE_EMPLOYEE_DEF        =   109,
        
        FN_CREDIT_DRIVER_INSTANCE   =   93,
        FN_UWS_INFO_DEF             =   113,
        FN_PAY_RATE_DEF             =   528, 
        FN_TMED_PREAMBLE_DEF        =   556, 

        FN_RVC_PARM	                =   20,
        FN_RVC_DESC	                =   21,
        FN_SPRD_DEF                 =   55,
        FN_TBL_DEF                  =   58,
        FN_OPTR_DEF		            =   47,
        FN_CSHR_DEF		            =   49,
        FN_ORDER_DEV		        =   69,
        FN_MI_CLASS	                =   30,
        FN_MENU_ITEM_DEF            =   31,
        FN_MI_PRICE                 =   32,
        FN_TS_ASSIGN	            =   90,
        FN_TS_STYLE                 =   40,
        FN_HHT_TS_ASSIGN            =   80,
        FN_HHT_TS_STYLE		        =   82,
        FN_KYBD_DEF		            =   71,
        FN_FLU_DEF		            =   73,
        FN_BARCODE_DEF		        =   14,
        FN_TS_HEADER_DEF            =   512,
        FN_TS_KEY_DEF               =   513,
        FN_HHT_TS_HEADER_DEF        =   514,
        FN_HHT_TS_KEY_DEF           =   515,

        FN_SVC_IF_DEF               =   95,
        FN_TPRD_DEF                 =   53,

        FN_EMPL_CLASS_OPTR_DEF      =  557,

        /// <summary>
        /// FN_UWS_DEF is 68, while FN_UWS_INFO_DEF is 113 and FN_UWS_HARDWARE_DEF is 635. Members
        /// that share a prefix do not share a number range.
        /// </summary>
        FN_UWS_DEF                  =   68,

        //KDS
        FN_KDS_CONTROLLER            =     516,
        FN_KDS_DISPLAY               =     517,
        FN_KDS_LAYOUT_STYLE          =     518,
        FN_KDS_LAYOUT_ELEMENT        =     519,
        FN_KDS_TOOLBAR_STYLE         =     520,
        FN_KDS_TOOLBAR_BUTTON        =     521,
        FN_KDS_BUMPBAR_STYLE         =     522,
        FN_KDS_BUMPBAR_BUTTON        =     523,
        FN_KDS_ORDER_DEVICE_PARAMS   =     524,
        FN_KDS_REVENUE_CENTER        =     525,
        FN_KDS_DINING_TABLE          =     526,
        FN_KDS_SERVICE               =     527,
        FN_KDS_HIGHLIGHT_SCHEME      =     555,

        /// <summary>
        /// This block runs from 621 to 637 with 622 unassigned, and 634 to 637 continue straight on
        /// from 633.
        /// </summary>
        FN_KDS_DINING_COURSE          =    621,
        FN_KDS_PRODITEM_DEF           =    623,
        FN_KDS_THEME_PERIOD           =    624,
        FN_KDS_MI_PRODITEM_DEF        =    625,
        FN_KDS_CLIENT_PRODITEM_DEF    =    626,
        FN_KDS_THEME                  =    627,
        FN_KDS_THEME_WS_ORDER_DEVICE  =    628,
        FN_KDS_THEME_ORDER_TYPE       =    629,
        FN_KDS_THEME_KDS_CLIENT       =    630,
        FN_KDS_THEME_ORDER_DEVICE     =    631,
        FN_ACTIVE_KDS_THEME           =    632,
        FN_KDS_OPS_THEME_ORDER_DEVICE = 633,
        
        FN_STATION_DEF                = 634,
        FN_UWS_HARDWARE_DEF           = 635,
        FN_STATION_ASSIGNMENT         = 636,
        FN_STATION_DEVICE             = 637,
        //Barcode
        FN_BARCODE_FORMAT_SET        =     529,
        FN_BARCODE_FORMAT            =     530,

        FN_WORKSTATION_DEVICE        =     531,
        FN_MM_TS_BITMAP              =     532,
        FN_MM_PRINT_LOGO             =     533,

        // Menu Item Assignment
        FN_MENU_ITEM_SET             =     540,
        FN_MENU_ITEM_SET_DETAIL      =     541,
        FN_PERIOD                    =     542,
        FN_SERVICE_DEF               =     543,

        /// <summary>
        /// FN_TIMECARD is 45 and fits between 44 and 47 declared near the top, even though it is
        /// listed among the 54x members.
        /// </summary>
        FN_TIMECARD                  =     45,

        // Groups
        FN_MENU_ITEM_GROUP               =     544,
        FN_MENU_ITEM_GROUP_DETAIL        =     545,
        FN_REVENUE_CENTER_GROUP          =     546,
        FN_REVENUE_CENTER_GROUP_DETAIL   =     547,
        FN_EFFECTIVITY                   =     548,
        FN_REPORT_GROUP_DEF              =     549,

        // Hierarchy
        FN_HIER_WS_PARAM                 =     550,

        // Priceing
        FN_PRICE_GROUP        = 551,
        FN_PRICE_TIER         = 552,
        FN_PRICE_ASSIGNMENT   = 553,
        /// <summary>
        /// This is the last member and has no trailing comma, so a member added after it needs a
        /// comma here.
        /// </summary>
        FN_PRICE_GROUP_TIER   = 554
}

}
