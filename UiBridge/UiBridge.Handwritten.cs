// Hand-written part of the UiBridge protocol: names that protoc's C# generator cannot emit
// (underscores, runs of capitals, a lower-case letter after a digit, a nested type without ".Types").
// Names that stand for one value share its number.
namespace UiBridge
{
    /// <summary>
    /// Aliases here share one value: GuiExe equals Agent (2) and Updater equals AdminModule (3).
    /// Code that compares them can use either name, but ToString of such a value may print either
    /// one, and a switch cannot list both aliases as separate case labels.
    /// </summary>
    public enum AgentId
    {
        /// <summary>
        /// As the zero value, Unknown is what an AgentId field holds before anything sets it.
        /// </summary>
        Unknown = 0,
        Core = 1,
        GuiExe = 2,
        Agent = 2,
        Updater = 3,
        AdminModule = 3,
        WindowsAgent = 4,
        LinuxAndMacAgent = 5,
        AMSP = 6,
        DSAM = 7,
        AgentIdWp = 8,
        AgentIdSwp = 9,
        AgentIdTordeto64bit = 10,
        AgentIdTordeto32bit = 11,
        Sensor = 12,
        Connector = 13,
    }

    /// <summary>
    /// Several names share a number: AntiMalware, MODULE_ANTI_MALWARE and Am are all 1,
    /// EndpointSensor and MODULE_ENDPOINT_SENSOR are 14, BehaviorMonitor equals
    /// MODULE_BEHAVIOR_MONITORING (102), and KernelDlpWidgetManager equals MODULE_DLP_LITE (103).
    /// The numbers 2, 6 and 16 have no name here, so a cast of them gives an unnamed value.
    /// </summary>
    public enum ModuleId
    {
        MODULE_UNKNOWN = 0,
        AntiMalware = 1,
        MODULE_ANTI_MALWARE = 1,
        Am = 1,
        Am32 = 3,
        Am64 = 4,
        Bm = 5,
        /// <summary>
        /// Though declared among the small numbers, BehaviorMonitor is 102, not 6; it checks equal
        /// to MODULE_BEHAVIOR_MONITORING, never to a value near Bm.
        /// </summary>
        BehaviorMonitor = 102,
        TrendX = 7,
        NetworkConnectionInspection32 = 8,
        Ade = 9,
        AdExecveHandler = 10,
        AdDlopenHandler = 11,
        AdFilemodHandler = 12,
        SNapshot = 13,
        EndpointSensor = 14,
        MODULE_ENDPOINT_SENSOR = 14,
        Saom = 15,
        /// <summary>
        /// KernelDlpWidgetManager is 103 and so the same value as MODULE_DLP_LITE further down, not
        /// a number of its own after Saom.
        /// </summary>
        KernelDlpWidgetManager = 103,
        Nxg = 17,
        MODULE_APP_CONTROL = 101,
        MODULE_BEHAVIOR_MONITORING = 102,
        MODULE_DLP_LITE = 103,
        MODULE_DEVICE_CONTROL = 104,
        MODULE_FIREWALL = 105,
        MODULE_OPP = 106,
        MODULE_PREDICT_MACHINE = 107,
        MODULE_REALTIME_SCAN = 108,
        MODULE_SMART_SCAN = 109,
        MODULE_SUSPICIOUS_CONNECTION = 110,
        MODULE_VIRTUAL_PATCH = 111,
        MODULE_WEB_REPUTATION = 112,
        MODULE_INTRUSION_PREVENTION = 113,
        MODULE_INTEGRITY_MONITORING = 114,
        MODULE_LOG_INSPECTION = 115,
        MODULE_ACTIVITY_MONITORING = 116,
        MODULE_SAP = 117,
        MODULE_ICAP = 118,
        MODULE_ADVANCED_RISK_TELEMETRY = 119,
        MODULE_BEX = 120,
        MODULE_DDR = 121,
        MODULE_IDENTITY_SECURITY_SENSOR = 122,
    }

    /// <summary>
    /// NA is 0 and so the default; the two other reasons are the only named values.
    /// </summary>
    public enum RestartRequestReason
    {
        NA = 0,
        BUFFER_OVERFLOW_DETECTED = 1,
        DEVICE_DRIVER_ERROR = 2,
    }

    public sealed partial class ModuleStatusData
    {
        public static partial class Types
        {
            public sealed partial class Item
            {
                /// <summary>
                /// Typed view over the integer IdValue: reading casts the stored int to ModuleId,
                /// writing stores the enum's int, so the two always agree. A stored 103, for
                /// example, reads as a value equal to both MODULE_DLP_LITE and
                /// KernelDlpWidgetManager.
                /// </summary>
                public global::UiBridge.ModuleId Id
                {
                    // The cast does not check the number, so an id with no name here still comes
                    // through as an unnamed ModuleId instead of throwing.
                    get => (global::UiBridge.ModuleId)IdValue;
                    set => IdValue = (int)value;
                }
            }
        }
    }

    public sealed partial class ComponentInfoData
    {
        public static partial class Types
        {
            /// <summary>
            /// The numbers run from 0 to 187 with no gaps and no shared values, so each name stands
            /// for exactly one number and each number in that range has a name.
            /// </summary>
            public enum EnumType
            {
                Unknown = 0,
                VSAPI_X64 = 1, VSAPI = 2, EndpointSensorAgent = 3, AssessmentTool_x86 = 4,
                AssessmentTool_x64 = 5, ApplicationControlAgent = 6, VulnerabilityProtectionAgent_x86 = 7, VulnerabilityProtectionAgent_x64 = 8,
                SSAPI = 9, VSAPI_INIT_LAYER = 10, VSAPI_IO = 11, VSAPI_VNAS = 12,
                VSAPI_NEDA_RULE = 13, NTP_NEDA_RULE = 14, NTP_SAL_RULE_SC = 15, NSC_NPD_DRIVER = 16,
                NCIE = 17, NCIE_ELAM_SIGN_DRV_X86 = 18, DCE = 19, DA6_WHIELIST_32 = 20,
                DA6_WHIELIST_64 = 21, AEGIS = 22, ENG_BM = 23, AEGIS_TRUST_MODULE = 24,
                ENG_VSAPI_BM_RULE = 25, REDIRECTION_X86 = 26, REDIRECTION_X64 = 27, ENG_NSC_53WFP = 28,
                ENG_NSC_53WFP_X64 = 29, NTP = 30, NTP_FILTER_LOADER = 31, NEDA_RULE_D = 32,
                NEDA_KEYNAME_D = 33, AEGIS_SYS_DRIVER_X64 = 34, AEGIS_SYS_DRIVER_X86 = 35, AEGIS_WHITE_LIST_D = 36,
                PTN_AEGIS_CONFIG = 37, ENG_ICE = 38, ENG_ICE_X64 = 39, AssessmentToolEngine_x86 = 40,
                AssessmentToolEngine_x64 = 41, ENG_ICE_D = 42, ENG_ICE_X64_D = 43, NSC_NPD_DRIVER_WIN8 = 44,
                NSC_NPD_DRIVER_WIN8_X64 = 45, DA6_LIB_32 = 46, DA6_LIB_64 = 47, NCIE_GSW_ULS_KDRV = 48,
                NCIE_GSW_ULS_KDRV2 = 49, NETWOK_MONITORING_DRV_WFP = 50, NETWOK_MONITORING_DRV_WFPV2 = 51, NETWOK_MONITORING_DRV_X86 = 52,
                NETWOK_MONITORING_DRV_X64 = 53, ANTISPYWARE_KDRV = 54, ANTISPYWARE_KDRV2 = 55, ENG_TM_EBC_KDRV = 56,
                ENG_TM_EBC_KDRV2 = 57, TMUMH_KDRV = 58, TMUMH_KDRV2 = 59, OE_Adapter_Widnwos_x86 = 60,
                OE_Adapter_Widnwos_x64 = 61, PROGRAM_INSPECTION_ONLYKDRV = 62, PROGRAM_INSPECTION_ONLYKDRV2 = 63, OE_Adapter_Windows_x86_sig = 64,
                OE_Adapter_Windows_x64_sig = 65, ENGINE_FALCON_CORE = 66, ENGINE_FALCON_X64_CORE = 67, ENGINE_XOOP_LOADER = 68,
                ENGINE_XOOP_LOADER_X64 = 69, ATSE = 70, ATSE_X64 = 71, CONFIG_PTN_MANIFEST_HASH = 72,
                PTN_SMART_SCAN_AGENT_KEY = 73, PTN_CFW = 74, DLPLIGHT_PATTERN_ZIP = 75, PTN_WHITE_LIST_KEY = 76,
                PTN_SPYWARE_KEY = 77, PTN_INTRUSION_TRAP_D = 78, PTN_INTRUSION_TRAP_EXPAND_D = 79, PTN_TMSM_AGENT_KEY = 80,
                PTN_TMUFE = 81, PTN_TMMC = 82, PTN_DA6_WHIELIST = 83, PTN_AEGIS_POLICY = 84,
                PTN_AEGIS_WHITE_LIST_KEY = 85, PTN_BM_PTN = 86, PTN_SCRIPT_ANALYZER = 87, PTN_AMSPTM_GLB_PTN = 88,
                PTN_AMSPOEM_GLB_PTN = 89, PTN_AMSPOEM_LOCAL_PTN = 90, PTN_SOFTMICE_KEY = 91, PTN_BM_PTN_X64 = 92,
                PTN_TSC_CONFIG = 93, PTN_INTRUSION_PREVENTION_RULE = 94, PTN_RELEVANCE_RULE = 95, PTN_EDR_SEMANTICS_DATA_TRUSTED = 96,
                PATERN_ASSESSMENT_TOOL = 97, PTN_CERT_SAFE_SW = 98, PTN_EDRR_D2_A_FILE_CTRL_LIST = 99, PTN_EDRR_D2_A_GRAY_LIST_X64 = 100,
                PTN_SENSOR_EDRR_IOC_GRAY_X64 = 101, PTN_SENSOR_EDRR_IOC_GRAY_X32 = 102, PTN_THREAT_DETECTION = 103, PTN_MEMORY_SCAN = 104,
                PTN_EDR_TRACE = 105, PTN_DR_SECURITY_SETTING = 106, PTN_AEGIS = 107, PTN_CDP = 108,
                PTN_LCE = 109, PTN_ICE_ERR = 110, PTN_EPP_BEP = 111, PTN_X64_MEMORY_SCAN = 112,
                PTN_EDRR_INV = 113, PTN_AMSP_POLICY = 114, PTN_RTS = 115, PTN_FE_BAK = 116,
                PTN_ATSE_CONFIG_BAK = 117, PTN_ERP_TO_COMM = 118, PTN_TRUST_CONFIG = 119, PTN_ELAM_MODEL_X86 = 120,
                PTN_ELAM_MODEL_X64 = 121, PTN_ICE_CNP = 122, PTN_SAL = 123, PTN_TMUMH = 124,
                PTN_RTX_LOCAL_MODEL = 125, PTN_RTX_ATSE_TELEMETRY_ADDON_MODEL = 126, PTN_TBT = 127, PTN_TBT_TM = 128,
                PTN_AATT_DETECTION = 129, PTN_ERP = 130, PTN_EDR_NCIE = 131, CONFIG_AMSP = 132,
                CONFIG_AMSP_CR = 133, CONFIG_AMSP_UM = 134, CONFIG_AMSP_FRM = 135, CONFIG_AMSP_OTH = 136,
                CONFIG_AMSP_VSAPI = 137, CONFIG_AMSP_SSAPI = 138, CONFIG_AMSP_DCE = 139, CONFIG_AMSP_TMUFE = 140,
                CONFIG_AMSP_TMFBE = 141, CONFIG_AMSP_ICRC = 142, CONFIG_AMSP_AS = 143, CONFIG_AMSP_RSF = 144,
                CONFIG_AMSP_MSF = 145, CONFIG_AMSP_RSC = 146, CONFIG_AMSP_UR = 147, CONFIG_AMSP_UE = 148,
                CONFIG_AMSP_CR_V2 = 149, CONFIG_AMSP_UM_V2 = 150, CONFIG_AMSP_FRM_V2 = 151, CONFIG_AMSP_OTH_V2 = 152,
                CONFIG_AMSP_VSAPI_V2 = 153, CONFIG_AMSP_SSAPI_V2 = 154, CONFIG_AMSP_DCE_V2 = 155, CONFIG_AMSP_TMUFE_V2 = 156,
                CONFIG_AMSP_TMFBE_V2 = 157, CONFIG_AMSP_ICRC_V2 = 158, CONFIG_AMSP_AS_V2 = 159, CONFIG_AMSP_RSF_V2 = 160,
                CONFIG_AMSP_MSF_V2 = 161, CONFIG_AMSP_RSC_V2 = 162, CONFIG_AMSP_UR_V2 = 163, CONFIG_AMSP_UE_V2 = 164,
                CONFIG_AMSP_USYS = 165, CONFIG_AMSP_CSC = 166, CONFIG_AMSP_UEXP = 167, CONFIG_AMSP_WHE = 168,
                CONFIG_AMSP_SFVE = 169, CONFIG_AMSP_USYS_V2 = 170, CONFIG_AMSP_CSC_V2 = 171, CONFIG_AMSP_UEXP_V2 = 172,
                CONFIG_AMSP_WHE_V2 = 173, CONFIG_AMSP_SFVE_V2 = 174, CONFIG_AMSP_POLICYMGR = 175, CONFIG_AMSP_POLICYMGR_V2 = 176,
                CONFIG_AMSP_PATCH = 177, CONFIG_AMSP_PATCH_V2 = 178, CONFIG_AMSP_SPATCH = 179, CONFIG_AMSP_SPATCH_V2 = 180,
                DLPLIGHT_SERVICE_MAINMODULE = 181, DLPLIGHT_SERVICE_MAINMODULE_X64 = 182, PTN_DSVA_DETECTION = 183, PTN_DSR_DETECTION = 184,
                GROUP_V80_MANIFEST = 185, GROUP_V75_MANIFEST = 186, PTN_RULE_DETECTION = 187,
            }

            /// <summary>
            /// Static, so it only groups the enum below; it is reached as
            /// ComponentInfoData.Types.AgentInfoChecksum.EnumKClass and holds no members of its
            /// own.
            /// </summary>
            public static class AgentInfoChecksum
            {
                /// <summary>
                /// After Unknown the numbers start at 3; 1 and 2 have no name, so a cast of them
                /// yields an unnamed value for which Enum.IsDefined returns false.
                /// </summary>
                public enum EnumKClass
                {
                    Unknown = 0,
                    Amsptm = 3,
                    AmspPM = 4,
                    AmspPatch = 5,
                    AmspSPatch = 6,
                    DlpLight = 7,
                    Dsva = 8,
                }
            }
        }
    }
}
