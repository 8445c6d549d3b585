/*
 * Gathers the numeric limits, record-count ceilings, fixed names and enumerations used by the data
 * layer into one class, along with two lookups that sort record kinds. The constants and enums are
 * compile-time values, and the only shared state is the ExplicitServices array.
 * IsMultiRecordFile(int) casts its argument to ObjectAccessType and hands it to the enum overload,
 * which returns false for a fixed set of kinds and true for every other value. IsSharableFile
 * works the other way round for DatabaseFiles: it returns true only for a fixed set. No method
 * needs another to be called first, and none reads or writes any field.
 */
namespace RENRILIO.Data
{
    using System;

    /// <summary>
    /// Declared as an ordinary public class rather than static, so nothing stops it being
    /// instantiated or subclassed, although every member is a const, a nested enum, a static method
    /// or a static field; callers reach members through the type name, as in
    /// Constants.DatabaseFiles.MI_DEF.
    /// </summary>
    public class Constants
    {
        #region Constants
        /// <summary>
        /// The C# compiler copies every public const here into each assembly that reads it, so a
        /// changed value reaches another assembly only after that assembly is rebuilt. 0xff is 255.
        /// </summary>
        public const int MAX_CC = 0xff;
        /// <summary>
        /// There are two separate order-type counts, 8 here and 0x20 (32) on the next line; neither
        /// is derived from the other, so editing one leaves the other unchanged.
        /// </summary>
        public const int NUMBER_OF_ORDER_TYPES = 8;
        public const int NUMBER_OF_ORDER_TYPES_20 = 0x20;
        /// <summary>
        /// The activation-code length and the activation-code count are both 8 but are independent
        /// literals, so changing how many codes there are does not change the expected code length.
        /// </summary>
        public const int LENGTH_OF_ACTIVATION_CODE = 8;
        public const int NUMBER_OF_ACTIVATION_CODES = 8;
        /// <summary>
        /// 0x40 is 64 tax definitions and 0x20 is 32 breakpoints; the VAT option count below is
        /// also 0x40 but is written as its own literal.
        /// </summary>
        public const int NUMBER_OF_TAX_DEFINITIONS = 0x40;
        public const int NUMBER_OF_TAX_BREAKPOINTS = 0x20;
        public const int NUMBER_OF_AUTO_MENU_LEVELS = 8;
        public const int NUMBER_OF_VAT_OPTIONS = 0x40;
        /// <summary>
        /// 0x30 is 48 and, on the next line, 0x18 is 24; the code gives no unit for either length.
        /// </summary>
        public const int LENGTH_OF_PASSWORD = 0x30;
        public const int LENGTH_OF_ENCRYPTION_KEY = 0x18;
        /// <summary>
        /// 0x3b9ac9ff is 999,999,999, the largest nine-digit decimal number, which is why the
        /// length constant after it is 9. The two must change together: raising the bound to
        /// 1,999,999,999 would need a length of 10.
        /// </summary>
        public const int RANGE_UPPER_BOUND = 0x3b9ac9ff;
        public const int RANGE_UPPER_BOUND_LENGTH = 9;
        /// <summary>
        /// 0x3e8 is 1000.
        /// </summary>
        public const int PREFETCH_ROW_CNT = 0x3e8;
        public const int NUMBER_OF_LANGUAGES_PER_PROP = 4;
        /// <summary>
        /// 0x25 is 37. If it is ever used as a shift count on a 32-bit int, C# masks the count to
        /// its low five bits, giving 37 &amp; 31 = 5; a long operand keeps the full 37.
        /// </summary>
        public const int PROP_PARM_DISABLE_DST_ON_KDS_DISP_CTRL_BIT = 0x25;
        public const int SEQUENCER_MAX_DATE = 0x5f597af;
        /// <summary>
        /// 0x80 is 128; IFDEF_MAX further down is also 0x80 but is written separately.
        /// </summary>
        public const int DBRECORD_NAME_MAX = 0x80;
        /// <summary>
        /// From here down to the dining-course count, every count is a power of two except
        /// NUMBER_OF_DISCOUNT_ITEMIZERS, which is 15. Courses are 32, condiment groups 64, discount
        /// and revenue-center groups 32 each, main and sub levels and service-charge itemizers 8,
        /// and sales itemizers 16.
        /// </summary>
        public const int NUMBER_OF_COURSES = 0x20;
        public const int NUMBER_OF_CONDIMENT_GROUPS = 0x40;
        public const int NUMBER_OF_DISCOUNT_GROUPS = 0x20;
        public const int NUMBER_OF_RVC_GROUPS = 0x20;
        public const int NUMBER_OF_DISCOUNT_ITEMIZERS = 15;
        public const int NUMBER_OF_MAIN_LEVELS = 8;
        public const int NUMBER_OF_SUB_LEVELS = 8;
        public const int NUMBER_OF_SERVICE_CHARGE_ITEMIZERS = 8;
        public const int NUMBER_OF_SALES_ITEMIZERS = 0x10;
        /// <summary>
        /// The NLU, void-reason and time-clock-reason counts are 32, 32 and 16. Dining courses
        /// (0x40, 64) are counted apart from NUMBER_OF_COURSES (32).
        /// </summary>
        public const int NUMBER_OF_MI_NLUS = 0x20;
        public const int NUMBER_OF_VOID_REASONS = 0x20;
        public const int NUMBER_OF_TIMECLOCK_REASONS = 0x10;
        public const int NUMBER_OF_DINING_COURSES = 0x40;
        /// <summary>
        /// Both menu-item SLU counts are 0x7f (127), one below a power of two, while the tender,
        /// discount and service-charge SLU counts are 0x40 (64).
        /// </summary>
        public const int SLUS_MI = 0x7f;
        public const int SLUS_MI_MMH = 0x7f;
        public const int SLUS_TENDERS = 0x40;
        public const int SLUS_DISCOUNTS = 0x40;
        public const int SLUS_SERVICE_CHARGES = 0x40;
        /// <summary>
        /// Driver names are bare file names with no directory part.
        /// </summary>
        public const string CC_DRIVER_DEMOCA = "democa.dll";
        public const string CC_DRIVER_CAPMS = "capms.dll";
        public const string CC_DRIVER_VISAD = "visad.dll";
        /// <summary>
        /// Each string holds its own constant name in mixed case; for example HIERSTRUCID holds
        /// HierStrucID. .NET string equality is case-sensitive by default, so the exact casing
        /// matters wherever these values are compared.
        /// </summary>
        public const string HIERSTRUCID = "HierStrucID";
        public const string OBJECTNUMBER = "ObjectNumber";
        public const string CHANGESETOBJNUM = "ChangeSetObjNum";
        /// <summary>
        /// Six kinds of stored-value descriptor each get a header of 6 lines and a trailer of 12.
        /// The kinds appear in the same order as StoredValueCardDescriptorType, where odd values
        /// are headers and even values trailers; for example PointsHeader is 3 and PointsTrailer is
        /// 4.
        /// </summary>
        public const int NumSVCGiftCardHeaderLines = 6;
        public const int NumSVCGiftCardTrailerLines = 12;
        public const int NumSVCPointsHeaderLines = 6;
        public const int NumSVCPointsTrailerLines = 12;
        public const int NumSVCAuthHeaderLines = 6;
        public const int NumSVCAuthTrailerLines = 12;
        /// <summary>
        /// The wTip pair has the same 6 and 12 as the plain Auth pair, but each value is its own
        /// literal and can be changed alone.
        /// </summary>
        public const int NumSVCAuthHeaderwTipLines = 6;
        public const int NumSVCAuthTrailerwTipLines = 12;
        public const int NumSVCCouponHeaderLines = 6;
        public const int NumSVCCouponTrailerLines = 12;
        public const int NumSVCOtherHeaderLines = 6;
        public const int NumSVCOtherTrailerLines = 12;
        /// <summary>
        /// 0x1d is 29; the menu-item-class option on the next line is 10.
        /// </summary>
        public const int SysParm_EnhancedSecurityOption = 0x1d;
        public const int MiClass_UseSublevelPricingOption = 10;
        public const int ASEQ_CANCELLED_BY_USER = 3;
        /// <summary>
        /// The *_MAX ceilings come in a few fixed sizes: 1, 0x20 (32), 0x63 (99), 0x80 (128), 0xff
        /// (255), 0x3e7 (999) and 0x3b9ac9ff (999,999,999). The largest repeats RANGE_UPPER_BOUND
        /// as a literal instead of referring to it, so changing RANGE_UPPER_BOUND does not change
        /// these.
        /// </summary>
        public const int BARCODE_MAX = 0x3b9ac9ff;
        public const int CASHIERDEF_MAX = 0x3b9ac9ff;
        public const int CCDRIVERS_MAX = 0x3b9ac9ff;
        /// <summary>
        /// 0x3e7 is 999, the largest three-digit number; RCCTABLE_MAX and RVCCFG_MAX below use the
        /// same value.
        /// </summary>
        public const int CCTABLE_MAX = 0x3e7;
        /// <summary>
        /// Twelve *_MAX entries are 1: this one, CURRENCYDEF_MAX, HHTTSASSGNDEF_MAX, MERPTCFG_MAX,
        /// ORDERDVCTBL_MAX, POSTSASSGNDEF_MAX, RVCDESC_MAX, RVCPARM_MAX, RWACCESS_MAX, SYSDESC_MAX,
        /// SYSPARM_MAX and TSASSGNDEF_MAX.
        /// </summary>
        public const int CFGACCESS_MAX = 1;
        public const int CURRENCYDEF_MAX = 1;
        public const int DEVICETABLE_MAX = 0x3b9ac9ff;
        public const int DISCOUNTDEF_MAX = 0x3b9ac9ff;
        public const int EMPLOYEECLASSDEF_MAX = 0x3b9ac9ff;
        public const int EMPLOYEEDEF_MAX = 0x3b9ac9ff;
        public const int FAMGRPDEF_MAX = 0x3b9ac9ff;
        public const int FAMGRPRPTCFG_MAX = 0xff;
        public const int FLUDEF_MAX = 0x3b9ac9ff;
        public const int HHTTSASSGNDEF_MAX = 1;
        public const int HHTTSSCRNDEF_MAX = 0xff;
        public const int HHTTSSTYLEDEF_MAX = 0xff;
        /// <summary>
        /// 0x63 is 99, and this is the only ceiling of that size.
        /// </summary>
        public const int HLPSCRNDEF_MAX = 0x63;
        public const int IARPTCFG_MAX = 0xff;
        /// <summary>
        /// 0x80 is 128.
        /// </summary>
        public const int IFDEF_MAX = 0x80;
        public const int INTERLDSDEF_MAX = 0xff;
        public const int JOBCODEDEF_MAX = 0x3b9ac9ff;
        public const int KEYBOARDDEF_MAX = 0x3b9ac9ff;
        public const int KYBDLEGEND_MAX = 0x3b9ac9ff;
        public const int LOCATIONDESC_MAX = 0xff;
        public const int MACRODEF_MAX = 0xff;
        public const int MAJGRPDEF_MAX = 0x3b9ac9ff;
        public const int MERPTCFG_MAX = 1;
        public const int MENUITEMCLASSDEF_MAX = 0x3b9ac9ff;
        public const int MENUITEMDEF_MAX = 0x3b9ac9ff;
        public const int MENUITEMMASTER_MAX = 0x3b9ac9ff;
        public const int MENUITEMPRICEDEF_MAX = 0x3b9ac9ff;
        public const int MENUITEMRECIPELINK_MAX = 0x3b9ac9ff;
        public const int MENUITEMRPTCFG_MAX = 0xff;
        public const int MGRPRPTCFG_MAX = 0xff;
        public const int OPERATORDEF_MAX = 0x3b9ac9ff;
        public const int ORDERDVCTBL_MAX = 1;
        public const int PCASEQDEF_MAX = 0xff;
        /// <summary>
        /// 0x20 is 32; UWSASEQDEF_MAX uses the same value.
        /// </summary>
        public const int PCTABLE_MAX = 0x20;
        public const int POSTSASSGNDEF_MAX = 1;
        public const int RCCTABLE_MAX = 0x3e7;
        public const int RVCCFG_MAX = 0x3e7;
        public const int RVCDESC_MAX = 1;
        public const int RVCPARM_MAX = 1;
        public const int RWACCESS_MAX = 1;
        public const int SVCCHGDEF_MAX = 0x3b9ac9ff;
        public const int SVCPRDDEF_MAX = 0x3b9ac9ff;
        public const int SYSDESC_MAX = 1;
        public const int SYSPARM_MAX = 1;
        public const int TABLEDEF_MAX = 0x3b9ac9ff;
        public const int TAXCLASSDEF_MAX = 0xff;
        public const int TBLRPTCFG_MAX = 0xff;
        public const int TMCLKSCHED_MAX = 0x3b9ac9ff;
        public const int TMPRDDEF_MAX = 0x3b9ac9ff;
        public const int TMPRDRPTCFG_MAX = 0xff;
        public const int TMEDDEF_MAX = 0x3b9ac9ff;
        public const int TRACKGRP_MAX = 0x3b9ac9ff;
        public const int TSASSGNDEF_MAX = 1;
        public const int TSSCRNDEF_MAX = 0xff;
        public const int TSSTYLEDEF_MAX = 0xff;
        public const int TTLSETDEF_MAX = 0xff;
        public const int UWSASEQDEF_MAX = 0x20;
        public const int UWSTABLE_MAX = 0x3b9ac9ff;
        /// <summary>
        /// 180 is not one of the FIN_CAL_ENTRY_TYPE values, which run from 9 to 15, so converting
        /// it to that enum gives an unnamed value.
        /// </summary>
        public const int DEFAULT_FIN_CAL_ENTRY_VALUE = 180;
        #endregion

        #region Enums
        /// <summary>
        /// Numbering starts at 1, so default(AccessLevelType), which is 0, has no name and
        /// Enum.IsDefined returns false for it. The same holds for every enum in this class that
        /// has no member equal to 0.
        /// </summary>
        public enum AccessLevelType
        {
            RENRILIO = 1,
            Rw = 2
        }

        /// <summary>
        /// RunReportFirst and RunReportLast sit at 1 and 0x63 (99). The view-all options take 0x65
        /// to 0x69 (101 to 105) and DoNotRunWithOpenCheck is 0x6f (111), so 100 and 106 to 110 are
        /// among the unnamed numbers.
        /// </summary>
        public enum AdHocReportOptions
        {
            RunReportFirst = 1,
            RunReportLast = 0x63,
            ViewAllBusinessDate = 0x65,
            ViewAllRevenueCenter = 0x66,
            ViewAllEmployee = 0x67,
            ViewAllCashier = 0x68,
            ViewAllFamilyGroup = 0x69,
            DoNotRunWithOpenCheck = 0x6f
        }

        /// <summary>
        /// None is 0, so a variable of this type that is never set reads as None.
        /// </summary>
        public enum AmPmFormat
        {
            None,
            AorP,
            AMorPM
        }

        public enum AssemblyModuleType
        {
            None,
            PaymentModule
        }

        /// <summary>
        /// None is 0. Members are not in numeric order; Renrilio (12) comes after AllApplications (38).
        /// </summary>
        public enum AuditTrailApplication
        {
            /// <summary>
            /// None is implicitly 0, and every other member has an explicit value, so reordering
            /// these lines changes no number.
            /// </summary>
            None,
            AllApplications = 38,
            Renrilio = 12,
            Ops = 7,
            PmcProcedures = 32,
            PmcReports = 31,
            AuditTrail = 29,
            /// <summary>
            /// 0x65 to 0x67 are 101 to 103. AuditTrailOperation also has a DbProcsUtility member,
            /// but at 0x68 (104), so the two enums cannot be converted into each other by value.
            /// </summary>
            DbProcsUtility = 0x65,
            CreditCardApplications = 0x66,
            KeyManager = 0x67
        }

        /// <summary>
        /// AllRenrilioModules and the three after it take 0x3e8 to 0x3eb (1000 to 1003). RenrilioLogin is
        /// 0x1b (27), and EndEvent at 0x33 (51) follows StartEvent at 50.
        /// </summary>
        public enum AuditTrailOperation
        {
            /// <summary>
            /// Edit, Add and Delete are 1 to 3 here but 2 to 4 in FileAccessType, so
            /// (FileAccessType)AuditTrailOperation.Edit gives View.
            /// </summary>
            None,
            Edit = 1,
            Add = 2,
            Delete = 3,
            PmcReportTaken = 4,
            AddOverride = 5,
            RenrilioLogin = 0x1b,
            StartEvent = 50,
            EndEvent = 0x33,
            /// <summary>
            /// 0x65 to 0x69 are 101 to 105.
            /// </summary>
            AuditTrailReportTaken = 0x65,
            IncrementEmployeeShift = 0x66,
            IncrementCashierShift = 0x67,
            DbProcsUtility = 0x68,
            AuditTrailPurged = 0x69,
            /// <summary>
            /// The credit-card operations take 0xc9 to 0xcc, that is 201 to 204, and the
            /// key-manager pair below takes 0xfb and 0xfc, that is 251 and 252.
            /// </summary>
            CreditCardBatch = 0xc9,
            CreditCardEdit = 0xca,
            CreditCardSettle = 0xcb,
            CreditCardReport = 0xcc,
            KeyManagerPassPhraseChange = 0xfb,
            KeyManagerTransmissionKeyChange = 0xfc,
            AllRenrilioModules = 0x3e8,
            AllPmcReports = 0x3e9,
            AllPmcProcedures = 0x3ea,
            AllOperations = 0x3eb
        }

        /// <summary>
        /// Zero-based, so ManuallyEnteredAndApplied is 0 and is also what an unset value reads as.
        /// </summary>
        public enum AutoDiscountActivationType
        {
            ManuallyEnteredAndApplied,
            AutoAppliedServerCannotEnter,
            AutoAppliedServerMustEnter
        }

        /// <summary>
        /// PercentOff is 1, AmountOff 2 and AmountSubstitution 3; 0 has no name.
        /// </summary>
        public enum AutoDiscountAwardType
        {
            PercentOff = 1,
            AmountOff,
            AmountSubstitution
        }

        /// <summary>
        /// BestDealForCustomer is 1 and BestDealForMerchant 2.
        /// </summary>
        public enum AutoDiscountAwardingAlgorithm
        {
            BestDealForCustomer = 1,
            BestDealForMerchant
        }

        /// <summary>
        /// Values run from 1 to 5 in the order listed.
        /// </summary>
        public enum AutoDiscountRuleType
        {
            ItemPriceSubsitution = 1,
            QuantityThreshold,
            TotalPriceThreshold,
            CombinationPricing,
            SalesPrice
        }

        /// <summary>
        /// Zero-based, from PROMPT 0 to INHERIT 8. AutosequenceListingScopes below shares Prompt 0,
        /// All 1 and Number 2, but its Inherit is 3, so a cast by number turns Inherit into
        /// ASEQ_ENTRY_RANGE_MAJ_GRP and turns INHERIT (8) into an unnamed value.
        /// </summary>
        public enum AutoSequenceEntryRange
        {
            ASEQ_ENTRY_RANGE_PROMPT,
            ASEQ_ENTRY_RANGE_ALL,
            ASEQ_ENTRY_RANGE_NUMBER,
            ASEQ_ENTRY_RANGE_MAJ_GRP,
            ASEQ_ENTRY_RANGE_FAM_GRP,
            ASEQ_ENTRY_RANGE_RPT_GRP,
            ASEQ_ENTRY_RANGE_COMPOUND,
            ASEQ_ENTRY_RANGE_SIGN_IN_EMPL,
            ASEQ_ENTRY_RANGE_INHERIT
        }

        /// <summary>
        /// PCAutosequence is 1 and WSAutosequence 2.
        /// </summary>
        public enum AutoSequenceType
        {
            PCAutosequence = 1,
            WSAutosequence
        }

        public enum AutosequenceListingScopes
        {
            Prompt,
            All,
            Number,
            Inherit
        }

        /// <summary>
        /// Zero-based: None 0, SCC 1, NetCC 2, LCC 3, RCC 4 and IPCC 5. ClusterControllerType below
        /// agrees on SCC 1 and NetCC 2 and puts IPSCC at 5, but it has nothing at 0, 3 or 4.
        /// </summary>
        public enum CCType
        {
            None,
            SCC,
            NetCC,
            LCC,
            RCC,
            IPCC
        }

        /// <summary>
        /// Values run from 1 to 9 one step at a time rather than as powers of two, so they cannot
        /// be combined with |: PrintTrailer | Rate2Comp is 1 | 2 = 3, the same as Rate3Comp. Each
        /// can only be used as a single value.
        /// </summary>
        public enum CanadianGstTaxOptionBits
        {
            PrintTrailer = 1,
            Rate2Comp,
            Rate3Comp,
            Rate4Comp,
            PrintSepLines,
            PrintTxblAmt,
            Combine_2_3,
            Combine_2_4,
            SRMResortTax
        }

        /// <summary>
        /// These are also consecutive, 1 to 5: IncItmzr2 | IncItmzr3 is 3 | 4 = 7, which names no
        /// member.
        /// </summary>
        public enum CanadianPstTaxOptionBits
        {
            Enable = 1,
            UseIfOther0,
            IncItmzr2,
            IncItmzr3,
            IncGST
        }

        /// <summary>
        /// IPSCC is set to 5, so 3 and 4 have no name.
        /// </summary>
        public enum ClusterControllerType
        {
            SCC = 1,
            NetCC,
            IPSCC = 5
        }

        /// <summary>
        /// Private, so only code inside Constants can name it; None is 0, WorkstationClass 1 and
        /// Workstation 2.
        /// </summary>
        private enum ConditionType
        {
            None,
            WorkstationClass,
            Workstation
        }

        /// <summary>
        /// Zero-based, with 21 members from Invalid 0 to 20. The image kinds are 8 (BMP) to 12
        /// (PNG) and Icon is 13. The values are implicit, so inserting a member moves every later
        /// value up by one.
        /// </summary>
        public enum ContentTypes
        {
            Invalid,
            LooseXaml,
            PrecompiledClassName,
            DLL,
            String,
            TranslatedText,
            ResourceDictionary,
            PythonScript,
            Image_BMP,
            Image_JPG,
            Image_TIFF,
            Image_GIF,
            Image_PNG,
            Icon,
            Resource_Generic,
            Resource_Style,
            Resource_Brush,
            Resource_Font,
            DigitalMedia_Monitor_Window,
            SimScript,
            ElmetorGrid
        }

        /// <summary>
        /// NextPositionAvailable is 0 and so is also the default.
        /// </summary>
        public enum DatabaseAddRecordType
        {
            NextPositionAvailable,
            RecordRange,
            AfterCurrentRecord
        }

        /// <summary>
        /// Every member has an explicit value, so reordering or inserting lines shifts nothing. The
        /// numbers 1 to 0x5f (95) are used without gaps; after that the members thin out, then come
        /// a block from 500, a block from 1000, 2001 and 2002, 3001 to 3003, and NONE at 100,000.
        /// </summary>
        public enum DatabaseFiles
        {
            SYS_PARM = 1,
            SYS_DESC = 2,
            SYS_TTL = 3,
            WSR_ASEQ_DEF = 4,
            PC_ASEQ_DEF = 5,
            TTL_SET_DEF = 6,
            ME_RPT_CFG = 7,
            IA_RPT_CFG = 8,
            MGRP_RPT_CFG = 9,
            FGRP_RPT_CFG = 10,
            MI_RPT_CFG = 11,
            TPRD_RPT_CFG = 12,
            TBL_RPT_CFG = 13,
            BARCODE_DEF = 14,
            CNCY_DEF = 15,
            MACRO_DEF = 0x10,
            TAX_CLASS_DEF = 0x11,
            CHAR_DEF = 0x12,
            RVC_CFG = 0x13,
            RVC_PARM = 20,
            RVC_DESC = 0x15,
            RVC_STA = 0x16,
            RVC_TTL = 0x17,
            MAJ_GRP_DEF = 0x18,
            MAJ_GRP_TTL = 0x19,
            FAM_GRP_DEF = 0x1a,
            FAM_GRP_TTL = 0x1b,
            MI_MASTER_DEF = 0x1c,
            MI_MASTER_TTL = 0x1d,
            MI_CLASS_DEF = 30,
            MI_DEF = 0x1f,
            MI_PRICE_DEF = 0x20,
            MI_TTL = 0x21,
            DSC_DEF = 0x22,
            SVC_DEF = 0x23,
            TMED_DEF = 0x24,
            TRGRP_DEF = 0x25,
            TS_ASSGN_DEF = 0x26,
            TS_SCRN_DEF = 0x27,
            TS_STYLE_DEF = 40,
            JOB_CODE_DEF = 0x29,
            JOB_CODE_TTL = 0x2a,
            EMPL_CLASS_DEF = 0x2b,
            EMPL_DEF = 0x2c,
            EMPL_TMCRD_OHD = 0x2d,
            EMPL_TTL = 0x2e,
            OPTR_DEF = 0x2f,
            OPTR_TTL = 0x30,
            CSHR_DEF = 0x31,
            CSHR_TTL = 50,
            TMCLK_SHED = 0x33,
            TMCRD_DTL = 0x34,
            TPRD_DEF = 0x35,
            TPRD_TTL = 0x36,
            SPRD_DEF = 0x37,
            SPRD_TTL = 0x38,
            HLP_SCRN = 0x39,
            TBL_DEF = 0x3a,
            TBL_TTL = 0x3b,
            OPN_CHK_TTL = 60,
            OPN_CHK_DTL = 0x3d,
            CLSD_CHK_TTL = 0x3e,
            CLSD_CHK_DTL = 0x3f,
            PC_ID = 0x40,
            PC_TBL = 0x41,
            DVC_TBL = 0x42,
            RCC_TBL = 0x43,
            UWS_TBL = 0x44,
            ORDDVC_TBL = 0x45,
            IF_DEF = 70,
            KYBD_DEF = 0x47,
            LGND_DEF = 0x48,
            FLU_DEF = 0x49,
            LDS_DEF = 0x4a,
            LDS_SUSP = 0x4b,
            CFG_ACC_LVL = 0x4c,
            RW_ACC_LVL = 0x4d,
            SYS_SERIAL_STA = 0x4e,
            RVC_SERIAL_STA = 0x4f,
            HHT_TS_ASSGN_DEF = 80,
            HHT_TS_SCRN_DEF = 0x51,
            HHT_TS_STYLE_DEF = 0x52,
            MI_RECIPE_LINK = 0x53,
            NEXT_MI_DEF = 0x54,
            NEXT_MI_DEF_UNIQUE = 0x55,
            NEXT_MI_PRICE = 0x56,
            NEXT_MI_PR_UNIQUE = 0x57,
            OPTR_EMPL_TTL = 0x58,
            CC_TBL = 0x59,
            POS_TS_ASSGN_DEF = 90,
            LOC_DESC = 0x5b,
            CHG_SET_DEF = 0x5c,
            CC_DRIVERS = 0x5d,
            GST_INFO = 0x5e,
            USVCD_IF_DEF = 0x5f,
            /// <summary>
            /// 0x67 is 103, so 96 to 102 are unnamed; 0x68 is 104, 0x6a is 106 (105 is skipped) and
            /// 0x6b is 107.
            /// </summary>
            CC_MERCHANT_CONFIG = 0x67,
            SMART_KEY_DEF = 0x68,
            HHT_SMART_KEY_DEF = 0x6a,
            KDS_HIGHLIGHT_SCHEME = 0x6b,
            /// <summary>
            /// A second run starts at 500. Decimal entries such as 510, 520 and 530 sit among the
            /// hex ones, and some numbers are skipped, for example 0x207 (519) before
            /// KDS_TOOLBAR_STYLE (520) and 0x209 (521) before KDS_BUMPBAR (0x20a).
            /// </summary>
            WS_THEME = 500,
            PRINTER = 0x1f5,
            LANG_DEF = 0x1f6,
            STRINGS_DEF = 0x1f7,
            EVENT_DEF = 0x1f8,
            PROPERTY_DEF = 0x1f9,
            CONCEPT_DEF = 0x1fa,
            SELECTION_HIERARCHY = 0x1fb,
            TAX_JURISDICTION = 0x1fc,
            ACCESS_CLASS = 0x1fd,
            ROLE = 510,
            SERVICE_HOST = 0x1ff,
            TS_HEADER_DEF = 0x200,
            TS_KEY_DEF = 0x201,
            SLU_STYLE_ASSIGN = 0x202,
            HHT_SLU_STYLE_ASSIGN = 0x203,
            KDS_CONTROLLER = 0x204,
            KDS_DISPLAY = 0x205,
            KDS_LAYOUT_STYLE = 0x206,
            KDS_TOOLBAR_STYLE = 520,
            KDS_BUMPBAR = 0x20a,
            KDS_REVENUE_CENTER = 0x20d,
            KDS_DINING_TABLE = 0x20e,
            KDS_SERVICE = 0x20f,
            TAX_DEFINITION = 0x210,
            BARCODE_FORMAT_SET = 530,
            WORKSTATION_DEVICE = 0x213,
            MM_TS_BITMAP = 0x214,
            MM_PRINT_LOGO = 0x215,
            REPORT_GROUP = 0x21b,
            MENU_ITEM_SET = 540,
            MENU_ITEM_SET_DETAIL = 0x21d,
            SERVICE = 0x21f,
            MENU_ITEM_GROUP = 0x220,
            REVENUE_CENTER_GROUP = 0x222,
            EFFECTIVITY = 0x224,
            CAL_PACKAGE = 0x225,
            PRICE_GROUP = 550,
            PRICE_TIER = 0x227,
            PRICE_ASSIGNMENT = 0x228,
            PRICE_TIER_ASSIGNMENT = 0x229,
            TILL_TEMPLATE = 0x22a,
            ENTERPRISE_PARM = 0x22b,
            EMP_INSTANCE_DEF = 0x22d,
            COMBO_MEAL = 0x22e,
            COMBO_GROUP = 0x22f,
            PROPERTY_MERCHANT_GROUPS = 560,
            MY_ELMETOR_CFG = 0x231,
            LOCALE_INFO = 0x232,
            ENT_ROLE = 0x233,
            PC_ASEQ_SCHEDULE = 0x234,
            PLAYBACK_CONTROL = 0x235,
            ZONE_DEF = 0x236,
            ZONE_ROLE = 0x237,
            TAX_PARAMETER = 0x238,
            DESCRIPTORS = 0x239,
            TENDER_AND_SVC_PARM = 570,
            DESC_CHECK_SUMMARY = 0x23b,
            DESC_GUEST_INFO = 0x23c,
            DESC_THAI_TAXES = 0x23d,
            DESC_PAYMENT_REASONS = 0x23e,
            DESC_LOAN_REASONS = 0x23f,
            DESC_PICKUP_REASONS = 0x240,
            DESC_SERVICE_TOTAL_REASONS = 0x241,
            DESC_DISCOUNT_GROUPS = 0x242,
            DESC_RVC_GROUPS = 0x243,
            DESC_CHECK_ENDORSEMENT = 580,
            DESC_CHECK_HEADER = 0x245,
            DESC_CHECK_TRAILER = 0x246,
            DESC_CUST_RECEIPT = 0x247,
            DESC_TRAINING_HEADER = 0x248,
            DESC_CC_HEADER = 0x249,
            DESC_CC_TRAILER = 0x24a,
            DESC_CANADIAN_TAX_TRLR = 0x24b,
            DESC_VOID_REASON = 0x24c,
            DESC_TIME_CLOCK_REASON = 0x24d,
            DESC_ORDER_TYPES = 590,
            DESC_NLU_NAMES = 0x24f,
            DESC_ITEMIZER_DISC = 0x250,
            DESC_ITEMIZER_SLS = 0x251,
            DESC_ITEMIZER_SERV_CHG = 0x252,
            DESC_SLUNAME_CONDIMENT = 0x253,
            DESC_SLUNAME_COURSE = 0x254,
            DESC_SLUNAME_MENU_ITEM = 0x255,
            DESC_SLUNAME_MENU_ITEM_MMH = 0x256,
            DESC_SLUNAME_DISCOUNT = 0x257,
            DESC_SLUNAME_DISCOUNT_MMH = 600,
            DESC_SLUNAME_SERVICE_CHARGE = 0x259,
            DESC_SLUNAME_SERVICE_CHARGE_MMH = 0x25a,
            DESC_SLUNAME_TENDER = 0x25b,
            DESC_SLUNAME_TENDER_MMH = 0x25c,
            MAIN_MENU_LEVELS = 0x25d,
            SUB_MENU_LEVELS = 0x25e,
            CNCY_CONVERSION = 0x25f,
            FORMAT_PARMS = 0x260,
            CNCY_INSTANCE = 0x261,
            CNCY_PARMS = 610,
            CANADIAN_GST = 0x263,
            CANADIAN_PST = 0x264,
            CONFIRM_PARMS = 0x265,
            REPORT_PARMS = 0x266,
            AUTO_MENU_LEVELS = 0x267,
            MI_AVAILABILITY = 0x268,
            KDS_CHIT_STYLES = 0x269,
            EVENT_SCHEDULE = 0x26a,
            ROUTING_GROUP = 0x26b,
            WORKSTATION_CLASS = 620,
            DINING_COURSE = 0x26d,
            PRINT_CLASS = 0x26e,
            PRODITEM_DEF = 0x26f,
            KDS_THEME_PERIOD = 0x270,
            MI_PRODITEM_DEF = 0x271,
            CLIENT_PRODITEM_DEF = 0x272,
            KDS_THEME = 0x273,
            KDS_THEME_WS_ORDER_DEVICE = 0x274,
            KDS_THEME_ORDER_TYPE = 0x275,
            KDS_THEME_KDS_CLIENT = 630,
            KDS_THEME_ORDER_DEVICE = 0x277,
            ACTIVE_KDS_THEME = 0x278,
            STATION_DEF = 0x27a,
            UWS_HARDWARE = 0x27b,
            STATION_ASSIGNMENT = 0x27c,
            STATION_DEVICES = 0x27d,
            /// <summary>
            /// 0x3e8 to 0x3ff are 1000 to 1023, filled without gaps.
            /// </summary>
            PAGE_TEMPLATE = 0x3e8,
            PAGE = 0x3e9,
            PAGE_CONTENT_AREA = 0x3ea,
            PAGE_ASSIGNMENT = 0x3eb,
            CONTENT = 0x3ec,
            CONTENT_DATA = 0x3ed,
            CONTENT_TYPE = 0x3ee,
            MENU_ITEM_MASTER_GROUP = 0x3ef,
            MENU_LEVEL = 0x3f0,
            CONDIMENT_SET = 0x3f1,
            EXTENSION_DATA_PROPERTY = 0x3f2,
            ORDER_TYPE_PARMS = 0x3f3,
            SYSTEM_TEMPLATE = 0x3f4,
            CUSTOM_REPORT = 0x3f5,
            APPLICATION_TEXT = 0x3f6,
            EVENT_REVENUE_CENTERS = 0x3f7,
            DINING_TABLE_STATUS_DEF_SET = 0x3f8,
            DINING_TABLE_CLASS = 0x3f9,
            EXTENSION_APPLICATION = 0x3fa,
            EVENT_GROUP = 0x3fb,
            ASSEMBLY_CONFIG = 0x3fc,
            PAGE_ASSIGNMENT_CONDITION = 0x3fd,
            DASHBOARD_CONFIGURATION = 0x3fe,
            KITCHEN_THEME = 0x3ff,
            /// <summary>
            /// 0x7d1 and 0x7d2 are 2001 and 2002.
            /// </summary>
            PMC_INCREMENT_EMP_SHIFT = 0x7d1,
            PMC_INCREMENT_CSHR_SHIFT = 0x7d2,
            /// <summary>
            /// 0xbb9 to 0xbbb are 3001 to 3003.
            /// </summary>
            PAYMENT_MODULE = 0xbb9,
            SLU_GROUP = 0xbba,
            ALPHANUMERIC_KEYBOARD = 0xbbb,
            /// <summary>
            /// 0x186a0 is 100,000, far above every other member. No member is 0, so
            /// default(DatabaseFiles) is an unnamed 0, not NONE.
            /// </summary>
            NONE = 0x186a0
        }

        /// <summary>
        /// Zero-based, with 31 members from None 0 to ByObjectNumber 30. The values are implicit,
        /// so inserting a line renumbers every member after it.
        /// </summary>
        public enum DatabaseSections
        {
            None,
            Itemizer,
            DiscountSlu,
            DiscountHhtSlu,
            ServiceChargeSlu,
            ServiceChargeHhtSlu,
            TenderSlu,
            TenderHhtSlu,
            MainMenuLevels,
            SubMenuLevels,
            NluGroup,
            MenuItemSlu,
            MenuItemHhtSlu,
            Course,
            CondimentGroup,
            SalesItemizers,
            DiscountItemizer,
            ServiceChargeItemizer,
            WorkstationsTab,
            RevenueCenterGroup,
            DiscountGroup,
            VoidReason,
            TimeClockReasonCode,
            CheckEndorsementLine,
            GuestInfoLine,
            GuestCheck,
            CustomerReceipt,
            CreditCard,
            ForeignTax,
            OrderTypes,
            ByObjectNumber
        }

        /// <summary>
        /// Zero-based: Enterprise 0, Property 1, RevenueCenter 2 and Zone 3. RoleType further down
        /// uses Enterprise 1, Property 2 and Zone 3, so (RoleType)DatabaseTableScope.Property gives
        /// RoleType.Enterprise; convert between the two by name, not by number.
        /// </summary>
        public enum DatabaseTableScope
        {
            Enterprise,
            Property,
            RevenueCenter,
            Zone
        }

        /// <summary>
        /// The member names here, and in HourFormat, MinuteSecondFormat, MonthFormat and
        /// YearFormat, spell .NET date-format specifiers. If a one-letter name is passed alone as a
        /// whole format string, .NET reads it as a standard format: d gives the short date, M or m
        /// gives month-day, and h or H alone throws FormatException. A leading %, as in %d, forces
        /// the custom meaning.
        /// </summary>
        public enum DayFormat { dd, d }

        /// <summary>
        /// Values run from 1 to 34 in the order listed, CustomerReceiptHeader 1 through Discount
        /// 34; no member is 0.
        /// </summary>
        public enum DescriptorType
        {
            CustomerReceiptHeader = 1,
            CheckHeader,
            TrainingHeader,
            CheckEndorsement,
            CheckTrailer,
            CanadianTaxTrailer,
            CreditCardHeader,
            CreditCardTrailer,
            Subtotal,
            Tax,
            Other,
            Payment,
            TotalDue,
            ChangeDue,
            Seat,
            Shared,
            AllSeats,
            ThaiTIN,
            ThaiRDNumber,
            NonTaxableSales,
            GuestInfoPrompts,
            DiscountGroup,
            RevenueCenterGroup,
            AltCreditCardTrailer,
            BarcodeGiftReceiptHeader,
            BarcodeGiftReceiptTrailer,
            ReasonTenderPickup,
            ReasonTenderLoan,
            ReasonTenderService,
            ReasonTenderPay,
            CheckSummaryDescriptors,
            ThaiTaxDescriptors,
            DeleteOnly,
            Discount
        }

        /// <summary>
        /// The only member is Baud76800, set to 7; any other number converts to an unnamed value.
        /// </summary>
        public enum DeviceBaudRate
        {
            Baud76800 = 7
        }

        /// <summary>
        /// RS232 is 1 and RS422 2.
        /// </summary>
        public enum DeviceLineType
        {
            RS232 = 1,
            RS422
        }

        /// <summary>
        /// Network is 0, WorkstationType 1 and Location 2.
        /// </summary>
        public enum DeviceTreeView
        {
            Network,
            WorkstationType,
            Location
        }

        /// <summary>
        /// InactiveDevice 0 to Vdu 5, then 6 is skipped: KdsClient is 7 through LinePrinter 10, and
        /// Lds jumps to 0x20 (32).
        /// </summary>
        public enum DeviceType
        {
            InactiveDevice,
            Uws,
            RollPrinter,
            SlipPrinter,
            IpPrinter,
            Vdu,
            KdsClient = 7,
            KdsController,
            PcDiskFile,
            LinePrinter,
            Lds = 0x20
        }

        /// <summary>
        /// Values 1 to 3 in the order listed.
        /// </summary>
        public enum DomType
        {
            DomFireOnTheFly = 1,
            DomFireOnNext,
            DomFIreOnTender
        }

        /// <summary>
        /// The single member, UsernamePassword, is 0 and is also the default.
        /// </summary>
        public enum RENRILIOCredentialsType
        {
            UsernamePassword
        }

        /// <summary>
        /// None 0 through CreateStrings 4.
        /// </summary>
        public enum RENRILIOWebServiceResultType
        {
            None,
            RecordSet,
            XML,
            ResultRefs,
            CreateStrings
        }

        /// <summary>
        /// Seventeen members, 1 to 17. The eight rate members take 1 to 8, so Clock_in_at_Rate_n
        /// equals n; Clock_in_at_Rates_9_to_255 is 16 and Clock_In_Without_Till_Assignment is 17.
        /// </summary>
        public enum EmployeeClassClockInPrivileges
        {
            Clock_in_at_Rate_1 = 1,
            Clock_in_at_Rate_2,
            Clock_in_at_Rate_3,
            Clock_in_at_Rate_4,
            Clock_in_at_Rate_5,
            Clock_in_at_Rate_6,
            Clock_in_at_Rate_7,
            Clock_in_at_Rate_8,
            Authorize_Clock_In,
            Authorize_Perform_Clock_In_Out_outside_Schedule_or_Breaks,
            ON_is_Minor_Employees__OFF_is_Regular_Employees,
            Clock_Out_with_Open_Checks,
            Authorize_Changing_Revenue_Center_at_Clock_In,
            Change_Revenue_Center_at_Clock_In,
            Authorize_Perform_Clock_Out_in_the_Future,
            Clock_in_at_Rates_9_to_255,
            Clock_In_Without_Till_Assignment
        }

        /// <summary>
        /// Values are implicit from 1, so the first 77 members take 1 to 77, and the zz-prefixed
        /// entry holds 5 so later values do not move. Explicit anchors further down restart the
        /// count, which leaves 78, 132 and 141 without a name. Inserting a member inside any run
        /// renumbers everything up to the next anchor.
        /// </summary>
        public enum EmployeeClassOptionBits
        {
            Allow_Sign_in_to_a_User_Workstation = 1,
            Authorize_a_Sign_in_to_a_Workstation,
            Create_New_Checks_using_BEGIN_CHECK_Key,
            Authorize_Perform_Pickup_of_Check_Open_on_System,
            zzNot_Used_In_Simphony_5,
            Authorize_Use_the_ITEM_WEIGHT_Key,
            Authorize_Use_the_ORDER_TYPE_Key,
            Authorize_Use_the_SPLIT_CHECK_Key_and_Perform_Memo_Tenders,
            Authorize_Perform_Print_of_Memo_Checks,
            Authorize_Perform_Reprint_of_Memo_Checks,
            Authorize_Perform_Tax_Exemptions_Using_EXEMPT_TAX_Keys,
            Authorize_Perform_Automatic_Service_Charge_Exemptions,
            Authorize_Perform_Reprint_of_a_Time_Card,
            Authorize_Perform_Change_of_Main_Menu_Level,
            Authorize_Perform_Change_of_Sub_Menu_Level,
            Authorize_Use_KEYBOARD_SELECT_Key,
            Authorize_Perform_Assignment_of_a_Cash_Drawer,
            Authorize_Perform_Pickup_Chks_Belonging_to_Another_Operator,
            Post_Menu_Items_to_Checks_Belonging_to_Another_Operator,
            Post_Discounts_to_Checks_Belonging_to_Another_Operator,
            Post_Service_Charges_to_Checks_Belonging_to_Another_Optr,
            Post_Payments_to_Checks_Belonging_to_Another_Operator,
            Authorize_Perform_Unlimited_Reprinting_Printing_of_a_Check,
            Authorize_Reprinting_of_a_Closed_Check,
            Authorize_Perform_Void_of_MI_from_a_Previous_Round,
            Authorize_Perform_Void_and_Return_of_MI_Not_on_Check,
            Authorize_Perform_Void_of_Discounts_from_a_Prev_Round,
            Authorize_Perform_Void_of_Svc_Chg_from_a_Prev_Round,
            Authorize_Perform_Void_of_Tender_Media_from_a_Prev_Round,
            Authorize_Perform_Open_of_Checks_for_Multiple_Grps_at_a_Tbl,
            Authorize_Cause_a_Transaction_to_Have_a_Negative_Balance,
            Authorize_Perform_Return_of_MI_Entered_on_the_Current_Check,
            Authorize_Perform_Change_of_Number_of_Guests,
            Authorize_Open_Cash_Drawer_Using_the_NO_SALE_Key,
            Authorize_Over_HALO_Amounts_on_Tender_Media_Keys,
            Authorize_Use_VOID_CHECK_Key,
            Authorize_Perform_Post_of_Payments,
            Authorize_Perform_Close_of_Checks_with_a_Zero_Balance,
            Authorize_Perform_Close_of_Checks_with_a_Negative_Balance,
            Authorize_Use_TRANSACTION_CANCEL_Key,
            Authorize_Perform_Voids_in_the_Current_Round,
            Authorize_Perform_Assignment_and_Changes_of_Cashiers,
            Can_Authorize_Manual_CA_EDC_Credit_Card_Transaction,
            Authorize_Use_MENU_ITEM_PRICE_OVERRIDE_Key,
            Authorize_Transfer_of_Checks_in_Same_Revenue_Center,
            Authorize_Transfer_of_Checks_Between_Revenue_Centers,
            Authorize_Adding_of_Checks_in_Same_Revenue_Center,
            Authorize_Adding_of_Checks_between_Revenue_Centers,
            Authorize_Perform_Post_of_Menu_Item_in_Priv_Group_1,
            Authorize_Perform_Post_of_Menu_Item_in_Priv_Group_2,
            Authorize_Perform_Post_of_Menu_Item_in_Priv_Group_3,
            Authorize_Perform_Post_of_Discount_in_Priv_Group_1,
            Authorize_Perform_Post_of_Discount_in_Priv_Group_2,
            Authorize_Perform_Post_of_Discount_in_Priv_Group_3,
            Authorize_Perform_Post_of_Service_Charge_in_Priv_Group_1,
            Authorize_Perform_Post_of_Service_Charge_in_Priv_Group_2,
            Authorize_Perform_Post_of_Service_Charge_in_Priv_Group_3,
            Authorize_Perform_Post_of_Tender_Media_in_Priv_Group_1,
            Authorize_Perform_Post_of_Tender_Media_in_Priv_Group_2,
            Authorize_Perform_Post_of_Tender_Media_in_Priv_Group_3,
            Authorize_Use_TABLE_NUMBER_Key,
            Authorize_Use_TRANSACTION_VOID_Key,
            Authorize_Use_BLOCK_TRANSFER_and_AUTO_BLOCK_TRANSFER_Keys,
            Authorize_Perform_Reprint_of_a_Credit_Voucher,
            Authorize_Use_DIRECT_TIPS_and_INDIRECT_TIPS_Keys,
            Authorize_Use_DIRECT_INDIRECT_TIPS_Keys_for_Another_Employee,
            Authorize_Perform_Closed_Check_Adjust,
            Authorize_Perform_Closed_Check_Pickup,
            Authorize_Perform_Void_of_Menu_Items_on_Closed_Checks,
            Authorize_Perform_Void_of_Discounts_on_Closed_Checks,
            Authorize_Perform_Void_of_Service_Charges_on_Closed_Checks,
            Authorize_Perform_Direct_Voids,
            Allow_Pickup_Of_Checks_From_Other_Revenue_Centers,
            Authorize_Perform_Voids_Cancels_Of_North_American_LDS_Items,
            Authorize_Perform_Open_Check_Block_Settlement,
            Authorize_Perform_UWS_Download_New_Revenue_Center,
            Authorize_Use_the_Transaction_Return_Key,
            /// <summary>
            /// Set to 79, so 78 is skipped; counting on from here reaches
            /// Authorize_Perform_Stored_Value_Void_Accept_Coupon at 131.
            /// </summary>
            Change_Revenue_Centers = 79,
            Authorize_Changing_Revenue_Centers,
            Authorize_Perform_Edit_of_Guest_Check_ID_In_an_Open_Check,
            Authorize_Perform_Edit_of_Guest_Check_ID_In_a_Closed_Check,
            Authorize_Add_Team_Member_to_Check,
            Authorize_Remove_Team_Member_from_Check,
            Authorize_Allow_Manual_Entry_of_Credit_Card_Numbers,
            Authorize_Allow_Sharing_of_Check_Items,
            Authorize_Allow_Voiding_of_Shared_Check_Items,
            Authorize_Cash_Drawer_Reconnection,
            Authorize_Power_Cycle_of_Workstation_during_Operations,
            Authorize_SAR_workstation_to_Enter_Offline_Mode,
            Authorize_SAR_workstation_to_Exit_Offline_Mode,
            Authorize_running_of_Offline_Reports,
            Authorize_Perform_Pickup_Check_that_is_Owned_by_an_Offline_UWS,
            Authorize_Perform_Voiding_of_Tender_w__Signature,
            Authorize_Perform_Signature_Capture_Override,
            Authorize_Perform_Lock_Unlock_of_Guest_Check,
            Authorize_Add_Guest_Information_to_Check,
            Authorize_Perform_Employee_Meal_Discount_Override_for_Non_Scheduled_Employees,
            Authorize_Perform_Memo_Tenders,
            Authorize_Perform_AVS_Override,
            Authorize_Perform_CVV_Override,
            Enable_Limited_Split_Check,
            Authorize_Perform_Manual_Entry_of_Stored_Value_Card_Number,
            Authorize_Perform_Issue_Stored_Value_Function,
            Authorize_Perform_Void_Issue_Stored_Value_Entry,
            Authorize_Perform_Issue_Stored_Value_Batch_Function,
            Authorize_Perform_Void_Issue_Stored_Value_Batch_Entry,
            Authorize_Perform_Activate_Stored_Value_Function,
            Authorize_Perform_Void_Activate_Stored_Value_Entry,
            Authorize_Perform_Activate_Stored_Value_Batch_Function,
            Authorize_Perform_Void_Activate_Stored_Value_Batch_Entry,
            Authorize_Perform_Reload_Stored_Value_Function,
            Authorize_Perform_Void_Reload_Stored_Value_Entry,
            Authorize_Perform_Redeem_Authorization_Stored_Value_Function,
            Authorize_Perform_Void_Redeem_Authorization_Stored_Value_Entry,
            Authorize_Perform_Redeem_Stored_Value_Function,
            Authorize_Perform_Void_Redeem_Stored_Value_Entry,
            Authorize_Perform_Manual_Redemption_Stored_Value_Function,
            Authorize_Perform_Void_Manual_Redemption_Stored_Value_Entry,
            Authorize_Perform_Issue_Stored_Value_Points_Function,
            Authorize_Perform_Void_Issue_Stored_Value_Points_Entry,
            Authorize_Perform_Redeem_Stored_Value_Points_Function,
            Authorize_Perform_Void_Redeem_Stored_Value_Points_Entry,
            Authorize_Perform_Stored_Value_Cash_Out_Function,
            Authorize_Perform_Stored_Value_Balance_Inquiry_Function,
            Authorize_Perform_Stored_Value_Balance_Transfer_Function,
            Authorize_Perform_Stored_Value_Point_Inquiry_Function,
            Authorize_Perform_Stored_Value_Report_Generation_Function,
            Authorize_Perform_CreationPickup_of_Unassigned_Checks,
            Authorize_Perform_Stored_Value_Accept_Coupon,
            Authorize_Perform_Stored_Value_Void_Accept_Coupon,
            /// <summary>
            /// Set to 133, so 132 is skipped; counting on gives Perform_Error_Corrects 135 and
            /// Auto_Discount_Remove 140.
            /// </summary>
            Authorize_Perform_Adjust_Closed_Check_From_Prev_Business_Days = 133,
            Authorize_Perform_Reopen_Closed_Check_From_Prev_Business_Days,
            Perform_Error_Corrects,
            Authorize_Perform_Pay_and_Service_Total_of_Insufficient_Bev_Checks,
            Authorize_Perform_Tender_Above_Unauthorized_Credit_Threshold,
            Auto_Discount_Toggle,
            Auto_Discount_Apply,
            Auto_Discount_Remove,
            /// <summary>
            /// Set to 142, so 141 is skipped; the run ends with
            /// Authorize_Use_Quebec_SRM_Control_Function at 162.
            /// </summary>
            Require_Till_For_Tender_Media = 142,
            Require_Till_For_Discounts,
            Require_Till_For_Service_Charges,
            Quick_Assign_Till,
            Override_Start_Bank_Amount,
            Remove_Till_Assignment,
            Assign_Open_Till,
            Assign_Employee,
            Remove_Employee_From_Till,
            Close_Till,
            Barcode_Check_Edit,
            Pickup_Barcode_Check_Other_RVC,
            Manual_Barcode_Check_Entry,
            Authorize_Perform_PreviousRoundAutoComboRecognition,
            Return_Barcode_Check_Other_Property,
            Authorize_Reprinting_of_a_Closed_Check_From_Prev_Days,
            Authorize_Over_HALO_Amounts_on_Service_Charge_Keys,
            Authorize_Perform_Cancel_Order,
            Authorize_Perform_Start_Stop_Event,
            Allow_Incomplete_Item,
            Authorize_Use_Quebec_SRM_Control_Function
        }

        /// <summary>
        /// Sixty-three consecutive values, 1 to 63. The trailing number of each zz-prefixed
        /// placeholder equals its value; for example, the one after
        /// Run_UWS_Reports_in_Another_Revenue_Center ends in 23 and is 23. The placeholders
        /// therefore keep the named members at fixed numbers.
        /// </summary>
        public enum EmployeeClassSupervisorPrivileges
        {
            zzNot_Used_In_Simphony_1 = 1,
            zzNot_Used_In_Simphony_2,
            zzNot_Used_In_Simphony_3,
            zzNot_Used_In_Simphony_4,
            zzNot_Used_In_Simphony_5,
            zzNot_Used_In_Simphony_6,
            zzNot_Used_In_Simphony_7,
            zzNot_Used_In_Simphony_8,
            zzNot_Used_In_Simphony_9,
            zzNot_Used_In_Simphony_10,
            zzNot_Used_In_Simphony_11,
            zzNot_Used_In_Simphony_12,
            zzNot_Used_In_Simphony_13,
            zzNot_Used_In_Simphony_14,
            zzNot_Used_In_Simphony_15,
            zzNot_Used_In_Simphony_16,
            zzNot_Used_In_Simphony_17,
            zzNot_Used_In_Simphony_18,
            zzNot_Used_In_Simphony_19,
            zzNot_Used_In_Simphony_20,
            Run_UWS_Procedures_in_Another_Revenue_Center,
            Run_UWS_Reports_in_Another_Revenue_Center,
            zzNot_Used_In_Simphony_23,
            zzNot_Used_In_Simphony_24,
            /// <summary>
            /// The eight autosequence privilege groups are 25 to 32, so group n is 24 + n.
            /// </summary>
            Run_PC_and_UWS_Reports_Autosequence_in_Priv_Group_1,
            Run_PC_and_UWS_Reports_Autosequence_in_Priv_Group_2,
            Run_PC_and_UWS_Reports_Autosequence_in_Priv_Group_3,
            Run_PC_and_UWS_Reports_Autosequence_in_Priv_Group_4,
            Run_PC_and_UWS_Reports_Autosequence_in_Priv_Group_5,
            Run_PC_and_UWS_Reports_Autosequence_in_Priv_Group_6,
            Run_PC_and_UWS_Reports_Autosequence_in_Priv_Group_7,
            Run_PC_and_UWS_Reports_Autosequence_in_Priv_Group_8,
            zzNot_Used_In_Simphony_33,
            zzNot_Used_In_Simphony_34,
            zzNot_Used_In_Simphony_35,
            zzNot_Used_In_Simphony_36,
            zzNot_Used_In_Simphony_37,
            zzNot_Used_In_Simphony_38,
            zzNot_Used_In_Simphony_39,
            zzNot_Used_In_Simphony_40,
            zzNot_Used_In_Simphony_41,
            zzNot_Used_In_Simphony_42,
            zzNot_Used_In_Simphony_43,
            zzNot_Used_In_Simphony_44,
            zzNot_Used_In_Simphony_45,
            zzNot_Used_In_Simphony_46,
            zzNot_Used_In_Simphony_47,
            zzNot_Used_In_Simphony_48,
            /// <summary>
            /// Minimize and close are 49 and 50.
            /// </summary>
            Minimize_the_Win32_Application,
            Close_the_Win32_Application,
            Login_to_netvupoint,
            zzNot_Used_In_Simphony_52,
            netvupoint_Admin_user,
            Run_and_Save_Output_on_Server,
            Create_Public_Queries,
            Disable_SRM_Module,
            View_All_Team_Detail,
            Allow_Tender_of_Party_Checks,
            zzNot_Used_In_Simphony_59,
            zzNot_Used_In_Simphony_60,
            /// <summary>
            /// The diagnostics and upload members end the range at 61, 62 and 63.
            /// </summary>
            Run_Device_Diagnostics,
            Run_Support_Diagnostics,
            Run_Support_Upload
        }

        /// <summary>
        /// Starts at 2, with no member for 0 or 1, and counts up to TreatSingleRvcPropsAsOneProp
        /// 10, DtsPostEMSTables 11 and SuppressAuthentication 12; FirstRun stands apart at 0x60
        /// (96).
        /// </summary>
        public enum EntParmHierParamOptions
        {
            DisablePostMyElmetor = 2,
            DisablePostMyElmetorDaily = 3,
            DisableQueProcessing = 4,
            UseStoreMasters = 5,
            DisableMoveHistory = 6,
            EnableTmx = 7,
            InventoryNoMi = 8,
            Use32BitCheckId = 9,
            TreatSingleRvcPropsAsOneProp = 10,
            DtsPostEMSTables = 11,
            SuppressAuthentication = 12,
            FirstRun = 0x60
        }

        /// <summary>
        /// Zero-based, so an unset value reads as EventNotStarted.
        /// </summary>
        public enum EventPeriodState
        {
            EventNotStarted,
            EventInProgress,
            EventFinished
        }

        /// <summary>
        /// Text 0 through XmlDocument 11.
        /// </summary>
        public enum ExtDataFieldType
        {
            Text,
            MultilineText,
            Number,
            Decimal,
            Boolean,
            Date,
            Time,
            DateTime,
            TextList,
            LookupList,
            BigTextList,
            XmlDocument
        }

        /// <summary>
        /// Starts at 9: MONTH 9, YEAR 10, PAYPERIOD 11, QUARTER 12 and three other periods at 13 to
        /// 15; 0 to 8 have no name.
        /// </summary>
        public enum FIN_CAL_ENTRY_TYPE
        {
            MONTH = 9,
            YEAR = 10,
            PAYPERIOD = 11,
            QUARTER = 12,
            OtherPeriod1 = 13,
            OtherPeriod2 = 14,
            OtherPeriod3 = 15
        }

        /// <summary>
        /// View 1, Edit 2, Add 3, Delete 4, Enable 5 and AddOverridingRecord 8. Only some are
        /// powers of two, so | does not give distinct combinations: Edit | View is 3, the same as
        /// Add.
        /// </summary>
        public enum FileAccessType
        {
            View = 1,
            Edit,
            Add,
            Delete,
            Enable,
            AddOverridingRecord = 8
        }

        /// <summary>
        /// ID 1 through UserDefined3 10.
        /// </summary>
        public enum GuestInformationNameLines
        {
            ID = 1,
            FirstName,
            LastName,
            Address1,
            Address2,
            Address3,
            PhoneNumber,
            UserDefined1,
            UserDefined2,
            UserDefined3
        }

        /// <summary>
        /// System is 1 and Location 2.
        /// </summary>
        public enum HierStrucType { System = 1, Location }

        /// <summary>
        /// Zero-based: HH 0, H 1, hh 2 and h 3.
        /// </summary>
        public enum HourFormat { HH, H, hh, h }

        /// <summary>
        /// Tty is 0 and Tcp 1.
        /// </summary>
        public enum InterfaceCommsType { Tty, Tcp }

        /// <summary>
        /// Zero-based, 0 to 5, with StoredValue last.
        /// </summary>
        public enum InterfaceServiceType
        {
            PMSSim,
            CAEDC,
            Security,
            TableManagement,
            Simdb,
            StoredValue
        }

        /// <summary>
        /// Lookup ids 1 to 8 follow the same order as the first eight names of
        /// KdsChitLayoutStylesObjectNumber. No single offset maps one to the other: ChitStandard
        /// goes from 1 to 0x65 (101), a step of 100, but ListStandard goes from 7 to 0xc9 (201), a
        /// step of 194.
        /// </summary>
        public enum KdsChitLayoutStylesLookupId
        {
            ChitStandard = 1,
            ChitStandardSeat,
            ChitSeatSeparator,
            ChitStandardOrderType,
            ChitStandardOrderTypeSeat,
            ChitOrderTypeSeatSeparator,
            ListStandard,
            ListStandardOrderType
        }

        /// <summary>
        /// Three bands: chit styles at 0x65 to 0x6a (101 to 106), list styles at 0xc9 to 0xde (201
        /// to 222) and DOM list styles at 0x191 to 0x195 (401 to 405). One entry, 220, is written
        /// in decimal among the hex values.
        /// </summary>
        public enum KdsChitLayoutStylesObjectNumber
        {
            ChitStandard = 0x65,
            ChitStandardSeat = 0x66,
            ChitSeatSeparator = 0x67,
            ChitStandardOrderType = 0x68,
            ChitStandardOrderTypeSeat = 0x69,
            ChitOrderTypeSeatSeparator = 0x6a,
            ListStandard = 0xc9,
            ListStandardOrderType = 0xca,
            ListCheckNumber = 0xcb,
            ListTableNumber = 0xcc,
            ListChkNumOT = 0xcd,
            ListTblOT = 0xce,
            ListChkNumOTZ = 0xcf,
            ListStdOTZ = 0xd0,
            ListTblOTZ = 0xd1,
            ListStdRowNum = 0xd2,
            ListStdOTRowNum = 0xd3,
            ListChkNumOTRowNum = 0xd4,
            ListOTZoneRowNum = 0xd5,
            ListStdCookTime = 0xd6,
            ListOTZoneCookTime = 0xd7,
            ListRowNumCookTime = 0xd8,
            ListChkNumRowNumCookTime = 0xd9,
            ListStdRCookTime = 0xda,
            ListStdOTRCookTime = 0xdb,
            ListOTZoneRCookTime = 220,
            ListRowNumRCookTime = 0xdd,
            ListChkNumRowNumRCookTime = 0xde,
            ListDOM1 = 0x191,
            ListDOM2 = 0x192,
            ListDOM3 = 0x193,
            ListDOMRowNum = 0x194,
            ListDOM3CookTime = 0x195
        }

        /// <summary>
        /// SOS 1, Expo 2 and Prep 3.
        /// </summary>
        public enum KdsDisplayTypes
        {
            SOS = 1,
            Expo,
            Prep
        }

        /// <summary>
        /// Fourteen colors, Default 0 to Yellow 13; an unset value is Default.
        /// </summary>
        public enum KdsHighlightColor
        {
            Default,
            Black,
            White,
            Blue,
            Cyan,
            DarkGray,
            Gray,
            LightGray,
            Green,
            Magenta,
            Orange,
            Pink,
            Red,
            Yellow
        }

        /// <summary>
        /// Chit is 1 and List 2; KdsChitLayoutStylesLookupId keeps its own numbering.
        /// </summary>
        public enum KdsLayoutStyleType
        {
            Chit = 1,
            List
        }

        /// <summary>
        /// PcBased is 0 and so is the default.
        /// </summary>
        public enum KdsPlatformType
        {
            PcBased,
            SeiOasis,
            SeiElite
        }

        /// <summary>
        /// Tsr 0, Horizontal 1 and Vertical 2.
        /// </summary>
        public enum KdsSerpentineMode
        {
            Tsr,
            Horizontal,
            Vertical
        }

        /// <summary>
        /// SortToTop is 0, so an uninitialized value means SortToTop, not NoSort (1).
        /// </summary>
        public enum KdsSortType
        {
            SortToTop,
            NoSort,
            SortToBottom
        }

        /// <summary>
        /// None 0 through CourseSlu 18 are implicit; 19 is skipped because SmartKey is set to 0x14
        /// (20).
        /// </summary>
        public enum KeyTypes
        {
            None,
            MenuItem,
            MenuItemFlu,
            Discount,
            DiscountFlu,
            ServiceCharge,
            ServiceChargeFlu,
            TenderMedia,
            TenderMediaFlu,
            Keypad,
            Flu,
            Function,
            Macro,
            MenuItemSlu,
            DiscountSlu,
            ServiceChargeSlu,
            TenderMediaSlu,
            AlphaNumeric,
            CourseSlu,
            /// <summary>
            /// Counting on from 20 gives SIM1Inquiry 21 to SIM8Inquiry 28 and Multilingual 29;
            /// Autosequence is set to 31, leaving 30 unnamed.
            /// </summary>
            SmartKey = 0x14,
            SIM1Inquiry,
            SIM2Inquiry,
            SIM3Inquiry,
            SIM4Inquiry,
            SIM5Inquiry,
            SIM6Inquiry,
            SIM7Inquiry,
            SIM8Inquiry,
            Multilingual,
            Autosequence = 31
        }

        /// <summary>
        /// None 0, KWS4 7 and KW270 8. WorkstationSubType has Kws4Client 3 and Kw270Client 5, and
        /// SwKeyFeature.KWS4 is 0x2712 (10,002), so similar names carry different numbers in each
        /// enum.
        /// </summary>
        public enum KeyboardWsSubType
        {
            None,
            KWS4 = 7,
            KW270
        }

        /// <summary>
        /// Zero-based, so a default value reads as Unknown; the two spoofing states are 5 and 6.
        /// </summary>
        public enum LicenseStatus
        {
            Unknown,
            Valid,
            Invalid,
            Grace,
            Demo,
            Grace_WsSpoofing,
            Invalid_WsSpoofing
        }

        /// <summary>
        /// None 0 through Itemizers 5.
        /// </summary>
        public enum MenuItemGroupType
        {
            None,
            All,
            MajorGroup,
            FamilyGroup,
            MenuItem,
            Itemizers
        }

        /// <summary>
        /// mm 0, m 1 and mmss 2.
        /// </summary>
        public enum MinuteSecondFormat { mm, m, mmss }

        /// <summary>
        /// AllZoneable 0 is the default, and PropertyAndRvc is 5.
        /// </summary>
        public enum ModuleScopeAvailability
        {
            AllZoneable,
            AllZoneableButNoRvc,
            EnterpriseOnly,
            PropertyOnly,
            RvcOnly,
            PropertyAndRvc
        }

        /// <summary>
        /// MM is 0 and M 1.
        /// </summary>
        public enum MonthFormat { MM, M }

        /// <summary>
        /// TouchscreenBitmap is 1 and PrintLogo 2; ObjectAccessType uses unrelated numbers for the
        /// same names, such as PrintLogo 0x74 (116).
        /// </summary>
        public enum MultimediaType { TouchscreenBitmap = 1, PrintLogo }

        /// <summary>
        /// Values 0 to 5, then 7 to 13; ActiveLog is set to 7, leaving 6 unnamed. MoveHistory is 5
        /// here but 6 in the nightly enum below, where Purge is 5, so the two enums do not match by
        /// number.
        /// </summary>
        public enum NetvupointJobType
        {
            TransactionJob,
            JournalJob,
            DefinitionsJob,
            DailyTTLJob,
            EmployeeJob,
            MoveHistory,
            ActiveLog = 7,
            Authorizations,
            TransactionLog,
            Labor,
            DbChangePurge,
            SimPurge,
            CcSettleDetail
        }

        public enum NetvupointNightlyJobType { Purge = 5, MoveHistory }

        /// <summary>
        /// Every member has an explicit value, grouped in bands whose All-prefixed members sit at
        /// the start of a thousand: AllEnterpriseFiles 1, AllPropertyFiles 0x3e9 (1001),
        /// AllRevenueCenterFiles 0x7d1 (2001), AllEnterpriseActions 0xbb9 (3001) and
        /// AllPropertyActions 0xfa1 (4001). Invalid is -1, and no member is 0.
        /// </summary>
        public enum ObjectAccessType
        {
            AllEnterpriseFiles = 1,
            /// <summary>
            /// Enterprise entries run from 100 to 0x87 (135), with gaps at 0x6c, 0x6e, 0x76, 0x77,
            /// 0x81 and 0x82.
            /// </summary>
            EnterpriseParameters = 100,
            Property = 0x65,
            SelectionHierarchy = 0x66,
            WorkstationTheme = 0x67,
            EnterpriseEmployee = 0x68,
            EnterpriseRole = 0x69,
            Role = 0x6a,
            ServiceHost = 0x6b,
            Interface = 0x6d,
            CreditCardDriver = 0x6f,
            Concept = 0x70,
            PCAutosequence = 0x71,
            PCAutosequenceSchedule = 0x72,
            RunPCAutosequence = 0x73,
            PrintLogo = 0x74,
            TouchscreenBitmap = 0x75,
            ReportGroup = 120,
            CreditCardMerchantGroup = 0x79,
            Service = 0x7a,
            CALPackage = 0x7b,
            PriceGroup = 0x7c,
            PriceTier = 0x7d,
            PriceAssignment = 0x7e,
            Locale = 0x7f,
            PlaybackControl = 0x80,
            EffectivityGroups = 0x83,
            License = 0x84,
            EventSchedule = 0x85,
            CALPropertyServer = 0x86,
            EnterpriseParamHistory = 0x87,
            /// <summary>
            /// 0x1f5 and 0x1f6 are 501 and 502.
            /// </summary>
            QuasiAccess_MiMaint = 0x1f5,
            QuasiAccess_EmpMaint = 0x1f6,
            AllPropertyFiles = 0x3e9,
            /// <summary>
            /// Property entries run from 0x44c (1100) to 0x486 (1158) without gaps, then jump to
            /// 0x492 to 0x495 (1170 to 1173).
            /// </summary>
            EmployeeClass = 0x44c,
            PropertyEmployee = 0x44d,
            JobCode = 0x44e,
            TimeClockSchedule = 0x44f,
            Workstation = 0x450,
            Printer = 0x451,
            TrackingGroup = 0x452,
            WorkstationAutosequence = 0x453,
            ServerAutosequence = 0x454,
            Event = 0x455,
            SystemParameter = 0x456,
            SystemDescriptor = 0x457,
            TotalSet = 0x458,
            Currency = 0x459,
            HelpScreen = 0x45a,
            Language = 0x45b,
            RevenueCenterConfiguration = 0x45c,
            Tax = 0x45d,
            TaxClass = 0x45e,
            TenderMedia = 0x45f,
            Discount = 0x460,
            ServiceCharge = 0x461,
            MenuItemRecipe = 0x462,
            MenuItemMaster = 0x463,
            MajorGroup = 0x464,
            FamilyGroup = 0x465,
            LiquorDispensing = 0x466,
            KdsControllerTbl = 0x467,
            KdsDisplayTbl = 0x468,
            KdsBumpBar = 0x469,
            KdsToolBar = 0x46a,
            BarcodeFormatSet = 0x46b,
            MyElmetor = 0x46c,
            MenuItemGroup = 0x46d,
            PropertyMerchantGroupConfig = 0x46e,
            RevenueCenterGroup = 0x46f,
            InstallUserSecurity = 0x470,
            KdsHighlightScheme = 0x471,
            MenuItemMasterGroup = 0x472,
            TaxParameter = 0x473,
            TenderSvcParm = 0x474,
            OrderTypeParms = 0x475,
            CurrencyConversion = 0x476,
            FormatParms = 0x477,
            CurrencyInstance = 0x478,
            CurrencyParms = 0x479,
            CanadianGst = 0x47a,
            CanadianPst = 0x47b,
            ConfirmParms = 0x47c,
            ReportParms = 0x47d,
            AutoMenuLevels = 0x47e,
            MiAvailability = 0x47f,
            KdsChitStyles = 0x480,
            EventGroup = 0x481,
            RecipeLink = 0x482,
            Payments = 0x483,
            KitchenTheme = 0x484,
            KdsThemePeriod = 0x485,
            ProductionItems = 0x486,
            UserExperienceReport = 0x492,
            UserExperienceReportSettings = 0x493,
            EnterpriseDashboard = 0x494,
            EnterpriseDashboardConfig = 0x495,
            AllRevenueCenterFiles = 0x7d1,
            /// <summary>
            /// Revenue-center entries run from 0x834 (2100) to 0x865 (2149) without gaps;
            /// MmhTouchscreen is written as 2130, which is 0x852 and fits the sequence.
            /// </summary>
            Operator = 0x834,
            MenuItemClass = 0x835,
            MenuItemDefinition = 0x836,
            MenuItemPrice = 0x837,
            Barcode = 0x838,
            Touchscreen = 0x839,
            TouchscreenAssign = 0x83a,
            TouchscreenStyle = 0x83b,
            SluAssignment = 0x83c,
            RevenueCenterParameter = 0x83d,
            RevenueCenterDescriptor = 0x83e,
            DiningTable = 0x83f,
            ServingPeriod = 0x840,
            TimePeriod = 0x841,
            Macro = 0x842,
            OrderDeviceTable = 0x843,
            Cashier = 0x844,
            StoredValueCard = 0x845,
            Keyboard = 0x846,
            PriceTierAssignment = 0x847,
            SmartKey = 0x848,
            TillTemplate = 0x849,
            ComboMeals = 0x84a,
            ComboMealGroups = 0x84b,
            Page = 0x84c,
            PageTemplate = 0x84d,
            Content = 0x84e,
            MenuLevel = 0x84f,
            CondimentSet = 0x850,
            ExtensionDataProperty = 0x851,
            MmhTouchscreen = 2130,
            MmhTouchscreenAssign = 0x853,
            MmhTouchscreenStyle = 0x854,
            MmhSluAssignment = 0x855,
            MmhSmartKey = 0x856,
            PageAssignment = 0x857,
            SystemTemplate = 0x858,
            CustomReport = 0x859,
            ApplicationText = 0x85a,
            ExtensionApplication = 0x85b,
            DiningTableClass = 0x85c,
            DiningTableStatusSet = 0x85d,
            SluGroup = 0x85e,
            AlphaNumericKeyboard = 0x85f,
            BarcodeSearch = 0x860,
            PageAssignmentCondition = 0x861,
            PrintClass = 0x862,
            TMSSectionLayout = 0x863,
            Section = 0x864,
            GMSParameter = 0x865,
            /// <summary>
            /// Zone and descriptor entries run from 0xa28 (2600) to 0xa50 (2640); 0xa2c (2604) is
            /// the only value skipped.
            /// </summary>
            ZoneConfiguration = 0xa28,
            Descriptors = 0xa29,
            Desc_CheckSummary = 0xa2a,
            Desc_GuestInfo = 0xa2b,
            Desc_PaymentReasons = 0xa2d,
            Desc_LoanReasons = 0xa2e,
            Desc_PickupReasons = 0xa2f,
            Desc_ServiceTotalReasons = 0xa30,
            Desc_DiscountGroups = 0xa31,
            Desc_RvcGroups = 0xa32,
            Desc_CheckEndorsement = 0xa33,
            Desc_GuestCheckHeader = 0xa34,
            Desc_GuestCheckTrailer = 0xa35,
            Desc_CustRcptHeader = 0xa36,
            Desc_TrainingHeader = 0xa37,
            Desc_CreditCardHeader = 0xa38,
            Desc_CreditCardTrailer = 0xa39,
            Desc_CanadianTax = 0xa3a,
            Desc_ThaiTaxDescriptors = 0xa3b,
            Desc_VoidReasons = 0xa3c,
            Desc_TimeClockReasons = 0xa3d,
            Desc_OrderTypes = 0xa3e,
            Desc_NluNames = 0xa3f,
            Desc_ItemizersDisc = 0xa40,
            Desc_ItemizersSls = 0xa41,
            Desc_ItemizersServCharge = 0xa42,
            Desc_SluCondiment = 0xa43,
            Desc_SluCourse = 0xa44,
            Desc_SluDiscount = 0xa45,
            Desc_SluDiscountMmh = 0xa46,
            Desc_SluMenuItem = 0xa47,
            Desc_SluMenuItemMmh = 0xa48,
            Desc_SluServiceCharge = 0xa49,
            Desc_SluServiceChargeMmh = 0xa4a,
            Desc_SluTenderMedia = 0xa4b,
            Desc_SluTenderMediaMmh = 0xa4c,
            MainMenuLevels = 0xa4d,
            SubMenuLevels = 0xa4e,
            RoutingGroup = 0xa4f,
            WorkstationClass = 0xa50,
            AllEnterpriseActions = 0xbb9,
            /// <summary>
            /// 0xc1c to 0xc26 are 3100 to 3110.
            /// </summary>
            KeyManager = 0xc1c,
            EnterpriseAutosequenceUser = 0xc1d,
            Distribute = 0xc1e,
            RemoteDistributeOut = 0xc1f,
            RemoteDistributeIn = 0xc20,
            EnterpriseAuditTrailUser = 0xc21,
            ResetAuditTrail = 0xc22,
            ViewDeletedEmployees = 0xc23,
            PermanentlyDeleteEmployees = 0xc24,
            ServiceHostStatus = 0xc25,
            DataAccess = 0xc26,
            AllPropertyActions = 0xfa1,
            /// <summary>
            /// The batch entries are 0x1004 to 0x1007 (4100 to 4103), followed by 0x1018 (4120).
            /// </summary>
            BatchCreate = 0x1004,
            BatchEdit = 0x1005,
            BatchReport = 0x1006,
            BatchTransfer = 0x1007,
            BindUnbindWorkstation = 0x1018,
            /// <summary>
            /// AutosequenceUser is 0x1068 (4200), and the eight privilege groups follow as 4201 to
            /// 4208, so group n is 4200 + n.
            /// </summary>
            AutosequenceUser = 0x1068,
            RunPCAutosequencesInPrivGroup1 = 0x1069,
            RunPCAutosequencesInPrivGroup2 = 0x106a,
            RunPCAutosequencesInPrivGroup3 = 0x106b,
            RunPCAutosequencesInPrivGroup4 = 0x106c,
            RunPCAutosequencesInPrivGroup5 = 0x106d,
            RunPCAutosequencesInPrivGroup6 = 0x106e,
            RunPCAutosequencesInPrivGroup7 = 0x106f,
            RunPCAutosequencesInPrivGroup8 = 0x1070,
            /// <summary>
            /// 0x1388 to 0x138a are 5000 to 5002, and 0x157c to 0x157f below are 5500 to 5503.
            /// </summary>
            WorkstationStatus = 0x1388,
            ViewEmployeeID = 0x1389,
            KdsStatus = 0x138a,
            PropertyLevelSecurity = 0x157c,
            OperatorLevelSecurity = 0x157d,
            AccessPropertyAuditTrail = 0x157e,
            CanChangeOthersPasswords = 0x157f,
            /// <summary>
            /// 0x2710 is 10,000, the largest value; Invalid at -1 is the only negative one.
            /// </summary>
            Kds = 0x2710,
            Invalid = -1
        }

        /// <summary>
        /// Twenty-two options, 1 to 22, all implicit, so inserting one renumbers every later
        /// option.
        /// </summary>
        public enum OperatorOptions
        {
            Table_Number_Entry_Required_to_Begin_Pickup_Checks = 1,
            Number_of_Guests_Entry_Required_for_New_Checks,
            Require_Check_Employee_Number_with_New_Checks,
            Use_Employee_Number_to_Open_Check_for_Another_Employee,
            ON_On_Demand__OFF_By_Round,
            Special_By_Round__same_as_4700__Temporary_on_Demand_,
            Cannot_Perform_Fast_Transactions,
            Pop_up_Operator,
            Line_by_Line_Customer_Receipt,
            Display_Menu_Item_NLU_Number,
            NLU_LIST_is_Stay_Down,
            Display_Condiment_Help,
            Bank_Entry_Required_at_Beginning_of_Shift,
            Require_Seat_Number_Entry,
            If_Staydown_Operator_Enable_The_Auto_Popup_Timeout,
            Require_Guest_Check_ID,
            HHT_Pop_up_Operator,
            Display_Menu_Item_NLU_Number_on_HHT,
            DBCS_Operator,
            Require_Auth_for_Cash_Drawer_Reconnection,
            Require_Auth_for_Power_Cycle_of_UWS_during_Operations,
            HHT_Reprint_Local_Check
        }

        /// <summary>
        /// Success is 0, so a variable of this type that was never assigned reads as Success; Fail
        /// is 4.
        /// </summary>
        public enum PasswordChangeReturnCode
        {
            Success,
            Same,
            History,
            NoAccess,
            Fail
        }

        /// <summary>
        /// ServingPeriod 1, TimePeriod 2 and EventPeriod 3.
        /// </summary>
        public enum PeriodType
        {
            ServingPeriod = 1,
            TimePeriod,
            EventPeriod
        }

        /// <summary>
        /// Four bands, 1 to 13, 20 to 24, 30 to 40 and 50 to 54, each restarted by an explicit
        /// value, so adding to one band does not shift the others. The first band can grow to 19
        /// before it meets ViewMenuItems at 20. C# accepts duplicate enum values, so an overlap
        /// would compile without warning.
        /// </summary>
        public enum PmcOptions
        {
            RunPmc = 1,
            ViewOrderDevices,
            RedirectOrderDevices,
            ViewCurrencyRates,
            ChangeCurrencyRates,
            ViewBarcodes,
            EditBarcodes,
            ViewCashiers,
            IncrementCashierShifts,
            IncrementCurrentEmployeeShift,
            IncrementCurrentCashierShift,
            ChangeServingPeriod,
            SkipBlindDropTenderGroups,
            ViewMenuItems = 20,
            EditMiDefs,
            EditMiPrices,
            ChangeMiAvail,
            EditMiPrepCosts,
            ViewEmpDefs = 30,
            EditEmpDefs,
            ViewEmpTimecards,
            EditEmpTimecards,
            ViewEmpPayRates,
            EditEmpPayRates,
            AssignIdOrMagCard,
            IncrementEmployeeShifts,
            ChangeEmployeeTrainingStatus,
            ViewEditTimecardPayrates,
            EditMiDefNamesAndClass,
            RunDiagnostics = 50,
            OpenCashDrawerInDiagnostics,
            AssignEmployeePin,
            EditRoutingGroups,
            SetActiveKitchenThemes
        }

        /// <summary>
        /// PrimaryCALinkPC 1 through BackupCSLinkPC 4.
        /// </summary>
        public enum PosPcCreditServerLink
        {
            PrimaryCALinkPC = 1,
            BackupCALinkPC,
            PrimaryCSLinkPC,
            BackupCSLinkPC
        }

        /// <summary>
        /// OperationPrivilege is 1 and ObjectAccessPrivilege 2.
        /// </summary>
        public enum PrivilegeType
        {
            OperationPrivilege = 1,
            ObjectAccessPrivilege
        }

        /// <summary>
        /// TenderMedia 1, Discount 2 and ServiceCharge 3. These differ from the ScreenLookupType
        /// members of the same names, which are Discount 1, ServiceCharge 2 and TenderMedia 3.
        /// </summary>
        public enum ReportGroupType
        {
            TenderMedia = 1,
            Discount,
            ServiceCharge
        }

        /// <summary>
        /// Seventeen members, ReportName 1 through TableTable 17.
        /// </summary>
        public enum ReportStringType
        {
            ReportName = 1,
            MenuEngineeringHighHighName,
            MenuEngineeringLowHighName,
            MenuEngineeringHighLowName,
            MenuEngineeringLowLowName,
            IncomeAuditRevenueCenter,
            IncomeAuditServingPeriod,
            Subtotal,
            Total,
            MajorGroupMajorGroup,
            Description,
            FamilyGroupFamilyGroup,
            MenuItemMenuItem,
            MenuItemItemSubtotal,
            MenuItemRVCSubtotal,
            MenuItemGroupSubtotal,
            TableTable
        }

        /// <summary>
        /// MenuEngineering 1 through Table 7.
        /// </summary>
        public enum ReportType
        {
            MenuEngineering = 1,
            IncomeAudit,
            MajorGroup,
            FamilyGroup,
            MenuItem,
            TimePeriod,
            Table
        }

        /// <summary>
        /// Enterprise 1, Property 2 and Zone 3, with no revenue-center member.
        /// </summary>
        public enum RoleType
        {
            Enterprise = 1,
            Property,
            Zone
        }

        /// <summary>
        /// Discount 1 through MenuItem 6.
        /// </summary>
        public enum ScreenLookupType
        {
            Discount = 1,
            ServiceCharge,
            TenderMedia,
            CondimentGroup,
            Course,
            MenuItem
        }

        /// <summary>
        /// Success is 0 and also the default; InvalidConfig is 1 and Fail 2.
        /// </summary>
        public enum SendEmailReturnCode
        {
            Success,
            InvalidConfig,
            Fail
        }

        /// <summary>
        /// Workstation is 1 and Server 2.
        /// </summary>
        public enum ServiceHostType { Workstation = 1, Server }

        /// <summary>
        /// Thirteen members, None 0 to Olc 12; OlcOtc (3) and Olc (12) are separate values.
        /// </summary>
        public enum ServiceType
        {
            None,
            Interface,
            CreditCard,
            OlcOtc,
            SIM,
            Print,
            KdsController,
            Workstation,
            CheckAndPosting,
            CheckAndPostingBackup,
            DigitalMedia,
            CALPropertyServer,
            Olc
        }

        /// <summary>
        /// Traditional is 1 and Extensible 2; 0 has no name.
        /// </summary>
        public enum SimphonyPlatform { Traditional = 1, Extensible }

        /// <summary>
        /// ServingPeriod 1 through RevenueCenter 5.
        /// </summary>
        public enum SmartKeyRuleType
        {
            ServingPeriod = 1,
            EmployeeClass,
            OrderType,
            Workstation,
            RevenueCenter
        }

        /// <summary>
        /// Login 1 through TrainingTransaction 5.
        /// </summary>
        public enum StateType
        {
            Login = 1,
            Home,
            Transaction,
            TrainingHome,
            TrainingTransaction
        }

        /// <summary>
        /// Twelve members, 1 to 12, in header-trailer pairs: odd values are headers and even values
        /// trailers, so the trailer for header h is h + 1. For example, CouponHeader is 9 and
        /// CouponTrailer 10.
        /// </summary>
        public enum StoredValueCardDescriptorType
        {
            GiftCardHeader = 1,
            GiftCardTrailer,
            PointsHeader,
            PointsTrailer,
            AuthHeader,
            AuthTrailer,
            AuthHeaderwTip,
            AuthTrailerwTip,
            CouponHeader,
            CouponTrailer,
            OtherHeader,
            OtherTrailer
        }

        /// <summary>
        /// Features 1 to 8 in the order listed, then a separate band from 0x2710 (10,000) to 0x2713
        /// (10,003).
        /// </summary>
        public enum SwKeyFeature
        {
            ProductCode = 1,
            Foundation,
            Pms,
            Timekeeping,
            CaEdc,
            Netvupoint,
            Hht,
            Vss,
            PCws = 0x2710,
            HHTCE = 0x2711,
            KWS4 = 0x2712,
            KDS = 0x2713
        }

        /// <summary>
        /// NoKey is 0 and so is the default; Demo is 4.
        /// </summary>
        public enum SwKeyStatus { NoKey, Grace, Present, Expired, Demo }

        /// <summary>
        /// Consecutive from 1 to 9 rather than powers of two, so combining with | collides: AddOn |
        /// Singapore is 1 | 2 = 3, which equals Phil.
        /// </summary>
        public enum TaxOptionBits
        {
            AddOn = 1,
            Singapore,
            Phil,
            Canada,
            Japan,
            Thailand,
            Taiwan,
            TaiwanSys,
            JapanRound
        }

        /// <summary>
        /// Payment 1, ServiceTotal 2, Pickup 3 and Loan 4.
        /// </summary>
        public enum TenderMediaType { Payment = 1, ServiceTotal, Pickup, Loan }

        /// <summary>
        /// SignIn 1 through Kiosk 11.
        /// </summary>
        public enum TouchscreenAssignmentType
        {
            SignIn = 1,
            Transaction,
            Training,
            WorkstationProcedures,
            WorkstationReports,
            NumericEntry,
            AlphaEntry,
            EditCheckCount,
            EditCheckNumber,
            AutofireTime,
            Kiosk
        }

        /// <summary>
        /// Values 1 to 4 in the order listed.
        /// </summary>
        public enum TouchscreenStyleAssignmentType
        {
            PickupAddTransferSLUStyle = 1,
            SplitCheckSLUStyle,
            EditSeatSLUStyle,
            EditCheckShareSLUStyle
        }

        /// <summary>
        /// Twenty members, MajorGroup 1 through VoidReason 20.
        /// </summary>
        public enum TrackingTotalType
        {
            MajorGroup = 1,
            FamilyGroup,
            MenuItem,
            Discount,
            SubtotalDiscnt,
            ServiceCharge,
            TenderMedia,
            ColumnSubtotal,
            ColumnTotal,
            Name,
            CncyConversion,
            FormFeed,
            TaxTotals,
            OrderTypeSales,
            BlockSubtotal,
            BlockTotal,
            TaxExemptTotal,
            InsufficientBvg,
            BvgAfterPrompt,
            VoidReason
        }

        /// <summary>
        /// CustomerReceipt 1 through EmployeeTimeCard 13.
        /// </summary>
        public enum WorkstationPrinterType
        {
            CustomerReceipt = 1,
            Check,
            MemoCheck,
            Validation,
            CheckEndorsement,
            CreditCardVoucher,
            Backup,
            Journal,
            BackupJournal,
            LocalOrderReceipt,
            WorkstationReports,
            EmployeeTimeChit,
            EmployeeTimeCard
        }

        /// <summary>
        /// Zero-based, None 0 to the last member at 6; Kws4Client is 3.
        /// </summary>
        public enum WorkstationSubType
        {
            None,
            MobileElmetor,
            SarClient,
            Kws4Client,
            POSAPIClient,
            Kw270Client,
            ElmetorTablet
        }

        /// <summary>
        /// Uws1 1 through Posclient 8. Hht is 5 here, while WsDeviceType.HHT below is 2.
        /// </summary>
        public enum WorkstationType
        {
            Uws1 = 1,
            Uws2,
            Uws3,
            Pcws,
            Hht,
            Kws,
            Eht,
            Posclient
        }

        /// <summary>
        /// None 0, Winstation 1 and DOS 2.
        /// </summary>
        public enum WorkstationWsSubType { None, Winstation, DOS }

        /// <summary>
        /// Normal 1, HHT 2 and SAR 3.
        /// </summary>
        public enum WsDeviceType { Normal = 1, HHT, SAR }

        /// <summary>
        /// yyyy is 0 and yy 1.
        /// </summary>
        public enum YearFormat { yyyy, yy }

        /// <summary>
        /// Year_Month_Day is 0 and so is the default order.
        /// </summary>
        public enum YearMonthDayFormat
        {
            Year_Month_Day,
            Day_Month_Year,
            Month_Day_year
        }

        /// <summary>
        /// Slash is 0 and Dash 1; the enum holds only these numbers, not the separator characters.
        /// </summary>
        public enum YearMonthDaySplitter { Slash, Dash }
        #endregion

        #region Static Operations
        /// <summary>
        /// Returns false for exactly 27 listed kinds and true for every other value, including
        /// Invalid (-1), the All-prefixed members and numbers that name no member. For example,
        /// SystemParameter (0x456) matches a case and gives false, while MenuItemDefinition (0x836)
        /// falls through the switch and gives true.
        /// </summary>
        public static bool IsMultiRecordFile(ObjectAccessType tp)
        {
            // The case labels are stacked with no statements between them, so every listed label
            // reaches the single return false; C# would reject fall-through from a case that had
            // statements of its own.
            switch (tp)
            {
                case ObjectAccessType.EnterpriseParameters:
                case ObjectAccessType.PriceAssignment:
                case ObjectAccessType.PlaybackControl:
                case ObjectAccessType.License:
                case ObjectAccessType.SystemParameter:
                case ObjectAccessType.SystemDescriptor:
                case ObjectAccessType.Currency:
                case ObjectAccessType.Tax:
                case ObjectAccessType.MyElmetor:
                case ObjectAccessType.PropertyMerchantGroupConfig:
                case ObjectAccessType.InstallUserSecurity:
                case ObjectAccessType.TaxParameter:
                case ObjectAccessType.TenderSvcParm:
                case ObjectAccessType.FormatParms:
                case ObjectAccessType.CurrencyParms:
                case ObjectAccessType.CanadianGst:
                case ObjectAccessType.UserExperienceReportSettings:
                case ObjectAccessType.EnterpriseDashboard:
                case ObjectAccessType.EnterpriseDashboardConfig:
                case ObjectAccessType.TouchscreenAssign:
                case ObjectAccessType.SluAssignment:
                case ObjectAccessType.RevenueCenterParameter:
                case ObjectAccessType.RevenueCenterDescriptor:
                case ObjectAccessType.OrderDeviceTable:
                case ObjectAccessType.PriceTierAssignment:
                case ObjectAccessType.PageAssignment:
                case ObjectAccessType.ZoneConfiguration:
                    return false;
            }
            // Reached for every value not listed above, so a new ObjectAccessType member counts as
            // multi-record unless it is also added to the case list.
            return true;
        }

        /// <summary>
        /// Takes a raw number and treats it as an ObjectAccessType without checking that a member
        /// exists. A DatabaseFiles number passed here is read in ObjectAccessType's numbering:
        /// DatabaseFiles.MI_DEF is 0x1f (31), which names no ObjectAccessType member, so the call
        /// returns true.
        /// </summary>
        public static bool IsMultiRecordFile(int file)

        {
            // Casting an int to an enum never throws in C#, so out-of-range numbers go through as
            // unnamed values.
            var tp = (ObjectAccessType)file;
            return IsMultiRecordFile(tp);
        }

        /// <summary>
        /// Returns true for exactly twelve DatabaseFiles members and false for everything else. For
        /// example, MI_DEF (0x1f) gives true and MI_TTL (0x21) gives false.
        /// </summary>
        public static bool IsSharableFile(DatabaseFiles file)
        {
            // All twelve labels share the one return true; every other value, including NONE
            // (100,000) and unnamed numbers, drops to return false.
            switch (file)
            {
                case DatabaseFiles.BARCODE_DEF:
                case DatabaseFiles.MI_CLASS_DEF:
                case DatabaseFiles.MI_DEF:
                case DatabaseFiles.MI_PRICE_DEF:
                case DatabaseFiles.TS_ASSGN_DEF:
                case DatabaseFiles.TS_SCRN_DEF:
                case DatabaseFiles.TS_STYLE_DEF:
                case DatabaseFiles.KYBD_DEF:
                case DatabaseFiles.LGND_DEF:
                case DatabaseFiles.SLU_STYLE_ASSIGN:
                case DatabaseFiles.COMBO_MEAL:
                case DatabaseFiles.COMBO_GROUP:
                    return true;
            }
            return false;
        }
        #endregion

        #region Static Variables
        /// <summary>
        /// Holds six of ServiceType's thirteen members: Interface, CreditCard, SIM, KdsController,
        /// CALPropertyServer and Olc. None, OlcOtc, Print, Workstation, both check-and-posting
        /// entries and DigitalMedia are left out. There is one static array for the whole process,
        /// so a change to an element is seen by every reader.
        /// </summary>
        public static ServiceType[] ExplicitServices = new ServiceType[] { ServiceType.Interface, ServiceType.CreditCard, ServiceType.SIM, ServiceType.KdsController, ServiceType.CALPropertyServer, ServiceType.Olc };
        #endregion
    }
}
