/*
 * Turns a component's raw kclass and type codes into one member of a display-ordered enum, and
 * then into that member's numeric position. ConvertToComponentId does the mapping with nested
 * switch expressions, one inner switch per kclass. It falls back to ComponentUnknown, with a debug
 * log, for any pair it does not know. GetComponentDisplayOrder reads Kclass and Type from an Item,
 * calls ConvertToComponentId, and looks the result up in an array built once from the enum's
 * values. Because that array follows declaration order, a component's position depends only on
 * where its member sits in the enum.
 */
using log4net;
using System;
using static UiBridge.ComponentInfoData.Types;

namespace EvdeVia.Helpers
{
    /// <summary>
    /// Static, with no instance state. Its only shared state is the logger and the id array, and
    /// both are set during type initialization.
    /// </summary>
    public static class ComponentHelper
    {
        /// <summary>
        /// One logger shared by every call, named after ComponentHelper through reflection on the
        /// running member's declaring type. In this class it only receives the debug message for
        /// unmapped code pairs.
        /// </summary>
        private static readonly ILog _logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Declaration order is the display order. No member has an explicit value, so C# numbers
        /// them 0, 1, 2 and so on in the order written, and GetComponentDisplayOrder returns that
        /// number. Moving or inserting a member shifts the position of every member after it.
        /// Enum.GetValues sorts by value, so giving members explicit values could reorder the
        /// lookup array away from the text. ComponentUnknown has to stay last for unmapped codes to
        /// rank after every known component.
        /// </summary>
        public enum ComponentIdSortedByDisplayOrder
        {
            /// <summary>
            /// Position 0. This member and the 21 after it, through ComponentAMSPWHE, are exactly
            /// the ids the Amsptm arm returns (positions 0 to 21), so Amsptm components rank ahead
            /// of every other class.
            /// </summary>
            ComponentAMSP,
            ComponentAMSPCR,
            ComponentAMSPFRM,
            ComponentAMSPOTH,
            ComponentAMSPUM,
            ComponentAMSPAS,
            ComponentAMSPCSC,
            ComponentAMSPDCE,
            ComponentAMSPICRC,
            ComponentAMSPMSF,
            ComponentAMSPRSF,
            ComponentAMSPRSC,
            ComponentAMSPSSAPI,
            ComponentAMSPSFVE,
            ComponentAMSPTMFBE,
            ComponentAMSPTMUFE,
            ComponentAMSPUE,
            ComponentAMSPUEXP,
            ComponentAMSPUR,
            ComponentAMSPUSYS,
            ComponentAMSPVSAPI,
            ComponentAMSPWHE,
            /// <summary>
            /// Position 22, the first after the Amsptm block. It is reached from the Core codes
            /// ATSE and ATSE_X64, so both share this one slot.
            /// </summary>
            ComponentENGATSE,
            ComponentPTNATSECONFIG,
            ComponentPTNTRENDXATSETELEMETRY,
            ComponentPTNADVERSARYTACTICSANDTECHNIQUESDETECTION,
            ComponentApplicationControlAgentModule,
            ComponentAssessmentTool_x64,
            ComponentAssessmentTool_x86,
            ComponentAssessmentToolEngine_x64,
            ComponentAssessmentToolEngine_x86,
            ComponentAssessmentToolPattern,
            ComponentAttackDiscoveryPattern,
            /// <summary>
            /// Position 33, reached only from Pattern's PTN_AEGIS_CONFIG. The same type code under
            /// Core maps to ComponentAEGISWLIST at position 92 instead, so kclass decides where it
            /// ranks.
            /// </summary>
            ComponentPTNAEGISCONFIG,
            ComponentAEGIS,
            ComponentENGBMCORESRV,
            ComponentPTNTHREATDETECTION,
            /// <summary>
            /// Position 37, from Pattern's PTN_BM_PTN. Its 64-bit counterpart follows directly at
            /// 38, from PTN_BM_PTN_X64, so the pair displays side by side.
            /// </summary>
            ComponentBehaviorMonitoringDetectionPattern_32,
            ComponentBehaviorMonitoringDetectionPattern_64,
            ComponentPTNBEP,
            ComponentCertifiedSafeSoftwarePattern,
            ComponentPTNCDP,
            ComponentENGNSC53WFPDRIVER,
            ComponentPTNCFW,
            /// <summary>
            /// Position 44, from Pattern's PTN_SENSOR_EDRR_IOC_GRAY_X64. The _32 counterpart is
            /// declared at position 68, so these two do not sit next to each other in display
            /// order.
            /// </summary>
            ComponentGrayDetectionPattern_64,
            ComponentENGFALCONCORE,
            ComponentPTNFALCONCONFIG,
            ComponentENGxHLDR,
            /// <summary>
            /// Position 48, shared by four Core codes: DCE, NCIE_ELAM_SIGN_DRV_X86,
            /// NSC_NPD_DRIVER_WIN8 and NSC_NPD_DRIVER_WIN8_X64. Plain NSC_NPD_DRIVER goes to
            /// ComponentENGTMUFE at 123 instead.
            /// </summary>
            ComponentDCE,
            ComponentTSCPTNCONFIG,
            ComponentPTNTSC,
            ComponentENGDRE,
            ComponentPTNDAMAGERECOVERY,
            /// <summary>
            /// Position 53, from both DlpLight codes, DLPLIGHT_SERVICE_MAINMODULE and its _X64
            /// form. Pattern's DLPLIGHT_PATTERN_ZIP lands on the next member,
            /// ComponentDataProtectionModule, at 54.
            /// </summary>
            ComponentPRODOSCEADDONSERVICEDLPLIGHTCLIENTMAIN,
            ComponentDataProtectionModule,
            ComponentDSR,
            ComponentPTNRULE,
            /// <summary>
            /// Position 57, from Pattern's CONFIG_PTN_MANIFEST_HASH. ComponentMANIFEST80 at 103 and
            /// ComponentMANIFEST75 at 108 come from the Dsva arm instead.
            /// </summary>
            ComponentMANIFEST,
            ComponentDSVA,
            ComponentPTNAEGISWHITELISTING,
            ComponentENGEAGLEEYEHOOKDRIVERWFP,
            ComponentENGTMEBCDRIVER,
            ComponentPTNELAMX86,
            ComponentPTNELAMX64,
            ComponentEndpointSensorAgentModule,
            ComponentPTNPROGRAMINSPECTION,
            ComponentEndpointSensorTrustedPattern,
            ComponentPTNNCIECNP,
            ComponentGrayDetectionPattern_32,
            ComponentICRC,
            ComponentPTNINTTRAPEXP,
            ComponentPTNINTTRAP,
            ComponentIntrusionPreventionRule,
            ComponentGROUPDSRU,
            ComponentGROUPMALWARE,
            ComponentGROUPPRODUCT,
            ComponentPTNSOFTMICE,
            /// <summary>
            /// Position 77, shared by Pattern's PTN_MEMORY_SCAN and PTN_X64_MEMORY_SCAN.
            /// </summary>
            ComponentPTNMEMORYSCAN,
            ComponentENGNCIE,
            ComponentPTNEDRNCIE,
            ComponentNetworkMonitoringDriver_32,
            ComponentNetworkMonitoringDriver_64,
            ComponentENGOSPREYDRIVER,
            ComponentPTNAMSPSYSTEMCONFIG,
            /// <summary>
            /// Position 84, shared by Pattern's PTN_AEGIS_POLICY and PTN_AEGIS.
            /// </summary>
            ComponentPTNAEGISPOLICY,
            ComponentPTNTRENDXLOCALMODEL,
            ComponentProgramInspectionAdapter_32,
            ComponentProgramInspectionAdapter_64,
            ComponentProgramInspectionDriver_32,
            ComponentProgramInspectionDriver_64,
            ComponentENGTMUMH,
            ComponentPTNTMUMHOSCEPRO,
            /// <summary>
            /// Position 92, from Core's AEGIS_WHITE_LIST_D and from Core's PTN_AEGIS_CONFIG.
            /// </summary>
            ComponentAEGISWLIST,
            ComponentPTNRTS,
            ComponentRedirectionService_32,
            ComponentRedirectionService_64,
            ComponentPTNNCIERR,
            ComponentRelevanceRulePattern,
            /// <summary>
            /// Positions 98 to 100, held by this member and the next two. They come from Pattern's
            /// PTN_AMSPOEM_LOCAL_PTN, PTN_AMSPOEM_GLB_PTN and PTN_AMSPTM_GLB_PTN, not from the
            /// Amsptm arm, so they rank far after the block at 0 to 21.
            /// </summary>
            ComponentAMSPLOCOEM,
            ComponentAMSPGLBOEM,
            ComponentAMSPGLBTM,
            ComponentPTNSALUNIQUE,
            ComponentScriptAnalyzerPattern,
            ComponentMANIFEST80,
            ComponentSOFTMICE,
            ComponentTMFBE,
            ComponentPTNSMARTSCANAGENT,
            ComponentPTNERP,
            ComponentMANIFEST75,
            /// <summary>
            /// Positions 109 to 111, held by this member and the next two. They are filled by the
            /// AmspPM, AmspPatch and AmspSPatch arms respectively, each from its base code and that
            /// code's _V2 form.
            /// </summary>
            ComponentAMSPPROG,
            ComponentAMSPPATCH,
            ComponentAMSPSPATCH,
            ComponentPTNSPYWARE,
            ComponentDA6,
            /// <summary>
            /// Position 114, shared by Core's DA6_WHIELIST_32, DA6_WHIELIST_64, DA6_LIB_32 and
            /// DA6_LIB_64. Core's own SSAPI type code maps to ComponentVSAPI at 124, not here.
            /// </summary>
            ComponentSSAPI,
            ComponentPTNTOCOMMCONFIG,
            ComponentAEGISSYS,
            ComponentPTNTHREATBEHAVIORTRACING,
            ComponentPTNLCE,
            ComponentPTNTHREATTRACE,
            ComponentThreatTracingPattern_64,
            ComponentPTNWHITELIST,
            ComponentPTNTRUSTCACONFIG,
            /// <summary>
            /// Position 123, shared by Core's VSAPI_NEDA_RULE, NTP_NEDA_RULE, NTP_SAL_RULE_SC and
            /// NSC_NPD_DRIVER.
            /// </summary>
            ComponentENGTMUFE,
            /// <summary>
            /// Position 124, the target of six Core codes: VSAPI, VSAPI_X64, SSAPI,
            /// VSAPI_INIT_LAYER, VSAPI_IO and VSAPI_VNAS.
            /// </summary>
            ComponentVSAPI,
            ComponentVulnerabilityProtectionAgentModule_x64,
            ComponentVulnerabilityProtectionAgentModule_x86,
            ComponentPTNTMUFE,
            /// <summary>
            /// Last known member, at position 128. A member added after it would take 129 and push
            /// ComponentUnknown to 130. GetComponentDisplayOrder follows such a change without
            /// edits because it looks the index up rather than fixing it.
            /// </summary>
            ComponentGROUPWEB,

            /// <summary>
            /// Value 129, the last of 130 members. ConvertToComponentId returns it for any kclass
            /// or type without an arm, and GetComponentDisplayOrder falls back to its index, so
            /// such components rank after all known ones.
            /// </summary>
            ComponentUnknown
        }

        /// <summary>
        /// Takes raw ints rather than enums, so any value is accepted. The outer switch picks an
        /// inner switch by kclass, and the inner one matches type. Each switch ends in a discard
        /// arm, so the switch expression never throws for unmatched input and always yields a named
        /// member. The same type code can mean different ids under different kclass values. Within
        /// one switch, C# rejects an arm whose constant an earlier arm already handles, so adding a
        /// duplicate type code fails to build.
        /// </summary>
        public static ComponentIdSortedByDisplayOrder ConvertToComponentId(int kclass, int type)
        {
            // Core and Pattern use the imported EnumKClass. The Amsptm, AmspPM, AmspPatch,
            // AmspSPatch, DlpLight and Dsva classes use AgentInfoChecksum.EnumKClass, so every
            // kclass arm must be read against the enum it names. Many type codes collapse onto one
            // id; for example, the VSAPI, VSAPI_X64, SSAPI, VSAPI_INIT_LAYER, VSAPI_IO and
            // VSAPI_VNAS codes under Core all give ComponentVSAPI, so they share one display
            // position. In the Amsp arms each _V2 type maps to the same id as its base type.
            var componentIdSortedByDisplayOrder = kclass switch
            {
                (int)EnumKClass.Core => type switch
                {
                    (int)EnumType.VSAPI_X64
                        => ComponentIdSortedByDisplayOrder.ComponentVSAPI,
                    (int)EnumType.VSAPI
                        => ComponentIdSortedByDisplayOrder.ComponentVSAPI,
                    (int)EnumType.EndpointSensorAgent
                        => ComponentIdSortedByDisplayOrder.ComponentEndpointSensorAgentModule,
                    (int)EnumType.AssessmentTool_x86
                        => ComponentIdSortedByDisplayOrder.ComponentAssessmentTool_x86,
                    (int)EnumType.AssessmentTool_x64
                        => ComponentIdSortedByDisplayOrder.ComponentAssessmentTool_x64,
                    (int)EnumType.ApplicationControlAgent
                        => ComponentIdSortedByDisplayOrder.ComponentApplicationControlAgentModule,
                    (int)EnumType.VulnerabilityProtectionAgent_x86
                        => ComponentIdSortedByDisplayOrder.ComponentVulnerabilityProtectionAgentModule_x86,
                    (int)EnumType.VulnerabilityProtectionAgent_x64
                        => ComponentIdSortedByDisplayOrder.ComponentVulnerabilityProtectionAgentModule_x64,
                    (int)EnumType.SSAPI
                        => ComponentIdSortedByDisplayOrder.ComponentVSAPI,
                    (int)EnumType.VSAPI_INIT_LAYER
                        => ComponentIdSortedByDisplayOrder.ComponentVSAPI,
                    (int)EnumType.VSAPI_IO
                        => ComponentIdSortedByDisplayOrder.ComponentVSAPI,
                    (int)EnumType.VSAPI_VNAS
                        => ComponentIdSortedByDisplayOrder.ComponentVSAPI,
                    (int)EnumType.VSAPI_NEDA_RULE
                        => ComponentIdSortedByDisplayOrder.ComponentENGTMUFE,
                    (int)EnumType.NTP_NEDA_RULE
                        => ComponentIdSortedByDisplayOrder.ComponentENGTMUFE,
                    (int)EnumType.NTP_SAL_RULE_SC
                        => ComponentIdSortedByDisplayOrder.ComponentENGTMUFE,
                    (int)EnumType.NSC_NPD_DRIVER
                        => ComponentIdSortedByDisplayOrder.ComponentENGTMUFE,
                    (int)EnumType.NCIE
                        => ComponentIdSortedByDisplayOrder.ComponentENGNCIE,
                    (int)EnumType.NCIE_ELAM_SIGN_DRV_X86
                        => ComponentIdSortedByDisplayOrder.ComponentDCE,
                    (int)EnumType.DCE
                        => ComponentIdSortedByDisplayOrder.ComponentDCE,
                    (int)EnumType.DA6_WHIELIST_32
                        => ComponentIdSortedByDisplayOrder.ComponentSSAPI,
                    (int)EnumType.DA6_WHIELIST_64
                        => ComponentIdSortedByDisplayOrder.ComponentSSAPI,
                    (int)EnumType.AEGIS
                        => ComponentIdSortedByDisplayOrder.ComponentAEGIS,
                    (int)EnumType.ENG_BM
                        => ComponentIdSortedByDisplayOrder.ComponentENGBMCORESRV,
                    (int)EnumType.AEGIS_TRUST_MODULE
                        => ComponentIdSortedByDisplayOrder.ComponentAEGIS,
                    (int)EnumType.ENG_VSAPI_BM_RULE
                        => ComponentIdSortedByDisplayOrder.ComponentENGBMCORESRV,
                    (int)EnumType.REDIRECTION_X86
                        => ComponentIdSortedByDisplayOrder.ComponentRedirectionService_32,
                    (int)EnumType.REDIRECTION_X64
                        => ComponentIdSortedByDisplayOrder.ComponentRedirectionService_64,
                    (int)EnumType.ENG_NSC_53WFP
                        => ComponentIdSortedByDisplayOrder.ComponentENGNSC53WFPDRIVER,
                    (int)EnumType.ENG_NSC_53WFP_X64
                        => ComponentIdSortedByDisplayOrder.ComponentENGNSC53WFPDRIVER,
                    (int)EnumType.NTP
                        => ComponentIdSortedByDisplayOrder.ComponentTMFBE,
                    (int)EnumType.NTP_FILTER_LOADER
                        => ComponentIdSortedByDisplayOrder.ComponentTMFBE,
                    (int)EnumType.NEDA_RULE_D
                        => ComponentIdSortedByDisplayOrder.ComponentTMFBE,
                    (int)EnumType.NEDA_KEYNAME_D
                        => ComponentIdSortedByDisplayOrder.ComponentTMFBE,
                    (int)EnumType.AEGIS_SYS_DRIVER_X64
                        => ComponentIdSortedByDisplayOrder.ComponentAEGISSYS,
                    (int)EnumType.AEGIS_SYS_DRIVER_X86
                        => ComponentIdSortedByDisplayOrder.ComponentAEGISSYS,
                    (int)EnumType.AEGIS_WHITE_LIST_D
                        => ComponentIdSortedByDisplayOrder.ComponentAEGISWLIST,
                    (int)EnumType.PTN_AEGIS_CONFIG
                        => ComponentIdSortedByDisplayOrder.ComponentAEGISWLIST,
                    (int)EnumType.ENG_ICE
                        => ComponentIdSortedByDisplayOrder.ComponentICRC,
                    (int)EnumType.ENG_ICE_X64
                        => ComponentIdSortedByDisplayOrder.ComponentICRC,
                    (int)EnumType.AssessmentToolEngine_x86
                        => ComponentIdSortedByDisplayOrder.ComponentAssessmentToolEngine_x86,
                    (int)EnumType.AssessmentToolEngine_x64
                        => ComponentIdSortedByDisplayOrder.ComponentAssessmentToolEngine_x64,
                    (int)EnumType.ENG_ICE_D
                        => ComponentIdSortedByDisplayOrder.ComponentICRC,
                    (int)EnumType.ENG_ICE_X64_D
                        => ComponentIdSortedByDisplayOrder.ComponentICRC,
                    (int)EnumType.NSC_NPD_DRIVER_WIN8
                        => ComponentIdSortedByDisplayOrder.ComponentDCE,
                    (int)EnumType.NSC_NPD_DRIVER_WIN8_X64
                        => ComponentIdSortedByDisplayOrder.ComponentDCE,
                    (int)EnumType.DA6_LIB_32
                        => ComponentIdSortedByDisplayOrder.ComponentSSAPI,
                    (int)EnumType.DA6_LIB_64
                        => ComponentIdSortedByDisplayOrder.ComponentSSAPI,
                    (int)EnumType.NCIE_GSW_ULS_KDRV
                        => ComponentIdSortedByDisplayOrder.ComponentENGDRE,
                    (int)EnumType.NCIE_GSW_ULS_KDRV2
                        => ComponentIdSortedByDisplayOrder.ComponentENGDRE,
                    (int)EnumType.NETWOK_MONITORING_DRV_WFP
                        => ComponentIdSortedByDisplayOrder.ComponentENGEAGLEEYEHOOKDRIVERWFP,
                    (int)EnumType.NETWOK_MONITORING_DRV_WFPV2
                        => ComponentIdSortedByDisplayOrder.ComponentENGEAGLEEYEHOOKDRIVERWFP,
                    (int)EnumType.NETWOK_MONITORING_DRV_X86
                        => ComponentIdSortedByDisplayOrder.ComponentNetworkMonitoringDriver_32,
                    (int)EnumType.NETWOK_MONITORING_DRV_X64
                        => ComponentIdSortedByDisplayOrder.ComponentNetworkMonitoringDriver_64,
                    (int)EnumType.ANTISPYWARE_KDRV
                        => ComponentIdSortedByDisplayOrder.ComponentSOFTMICE,
                    (int)EnumType.ANTISPYWARE_KDRV2
                        => ComponentIdSortedByDisplayOrder.ComponentSOFTMICE,
                    (int)EnumType.ENG_TM_EBC_KDRV
                        => ComponentIdSortedByDisplayOrder.ComponentENGTMEBCDRIVER,
                    (int)EnumType.ENG_TM_EBC_KDRV2
                        => ComponentIdSortedByDisplayOrder.ComponentENGTMEBCDRIVER,
                    (int)EnumType.TMUMH_KDRV
                        => ComponentIdSortedByDisplayOrder.ComponentENGTMUMH,
                    (int)EnumType.TMUMH_KDRV2
                        => ComponentIdSortedByDisplayOrder.ComponentENGTMUMH,
                    (int)EnumType.OE_Adapter_Widnwos_x86
                        => ComponentIdSortedByDisplayOrder.ComponentProgramInspectionDriver_32,
                    (int)EnumType.OE_Adapter_Widnwos_x64
                        => ComponentIdSortedByDisplayOrder.ComponentProgramInspectionDriver_64,
                    (int)EnumType.PROGRAM_INSPECTION_ONLYKDRV
                        => ComponentIdSortedByDisplayOrder.ComponentENGOSPREYDRIVER,
                    (int)EnumType.PROGRAM_INSPECTION_ONLYKDRV2
                        => ComponentIdSortedByDisplayOrder.ComponentENGOSPREYDRIVER,
                    (int)EnumType.OE_Adapter_Windows_x86_sig
                        => ComponentIdSortedByDisplayOrder.ComponentProgramInspectionAdapter_32,
                    (int)EnumType.OE_Adapter_Windows_x64_sig
                        => ComponentIdSortedByDisplayOrder.ComponentProgramInspectionAdapter_64,
                    (int)EnumType.ENGINE_FALCON_CORE
                        => ComponentIdSortedByDisplayOrder.ComponentENGFALCONCORE,
                    (int)EnumType.ENGINE_FALCON_X64_CORE
                        => ComponentIdSortedByDisplayOrder.ComponentENGFALCONCORE,
                    (int)EnumType.ENGINE_XOOP_LOADER
                        => ComponentIdSortedByDisplayOrder.ComponentENGxHLDR,
                    (int)EnumType.ENGINE_XOOP_LOADER_X64
                        => ComponentIdSortedByDisplayOrder.ComponentENGxHLDR,
                    (int)EnumType.ATSE
                        => ComponentIdSortedByDisplayOrder.ComponentENGATSE,
                    (int)EnumType.ATSE_X64
                        => ComponentIdSortedByDisplayOrder.ComponentENGATSE,

                    _ => ComponentIdSortedByDisplayOrder.ComponentUnknown,
                },
                (int)EnumKClass.Pattern => type switch
                {
                    (int)EnumType.CONFIG_PTN_MANIFEST_HASH
                        => ComponentIdSortedByDisplayOrder.ComponentMANIFEST,
                    (int)EnumType.PTN_SMART_SCAN_AGENT_KEY
                        => ComponentIdSortedByDisplayOrder.ComponentPTNSMARTSCANAGENT,
                    (int)EnumType.PTN_CFW
                        => ComponentIdSortedByDisplayOrder.ComponentPTNCFW,
                    (int)EnumType.DLPLIGHT_PATTERN_ZIP
                        => ComponentIdSortedByDisplayOrder.ComponentDataProtectionModule,
                    (int)EnumType.PTN_WHITE_LIST_KEY
                        => ComponentIdSortedByDisplayOrder.ComponentPTNWHITELIST,
                    (int)EnumType.PTN_SPYWARE_KEY
                        => ComponentIdSortedByDisplayOrder.ComponentPTNSPYWARE,
                    (int)EnumType.PTN_INTRUSION_TRAP_D
                        => ComponentIdSortedByDisplayOrder.ComponentPTNINTTRAP,
                    (int)EnumType.PTN_INTRUSION_TRAP_EXPAND_D
                        => ComponentIdSortedByDisplayOrder.ComponentPTNINTTRAPEXP,
                    (int)EnumType.PTN_TMSM_AGENT_KEY
                        => ComponentIdSortedByDisplayOrder.ComponentPTNSMARTSCANAGENT,
                    (int)EnumType.PTN_TMUFE
                        => ComponentIdSortedByDisplayOrder.ComponentPTNTMUFE,
                    (int)EnumType.PTN_TMMC
                        => ComponentIdSortedByDisplayOrder.ComponentPTNTSC,
                    (int)EnumType.PTN_DA6_WHIELIST
                        => ComponentIdSortedByDisplayOrder.ComponentDA6,
                    (int)EnumType.PTN_AEGIS_POLICY
                        => ComponentIdSortedByDisplayOrder.ComponentPTNAEGISPOLICY,
                    (int)EnumType.PTN_AEGIS_WHITE_LIST_KEY
                        => ComponentIdSortedByDisplayOrder.ComponentPTNAEGISWHITELISTING,
                    (int)EnumType.PTN_BM_PTN
                        => ComponentIdSortedByDisplayOrder.ComponentBehaviorMonitoringDetectionPattern_32,
                    (int)EnumType.PTN_SCRIPT_ANALYZER
                        => ComponentIdSortedByDisplayOrder.ComponentScriptAnalyzerPattern,
                    (int)EnumType.PTN_AMSPTM_GLB_PTN
                        => ComponentIdSortedByDisplayOrder.ComponentAMSPGLBTM,
                    (int)EnumType.PTN_AMSPOEM_GLB_PTN
                        => ComponentIdSortedByDisplayOrder.ComponentAMSPGLBOEM,
                    (int)EnumType.PTN_AMSPOEM_LOCAL_PTN
                        => ComponentIdSortedByDisplayOrder.ComponentAMSPLOCOEM,
                    (int)EnumType.PTN_SOFTMICE_KEY
                        => ComponentIdSortedByDisplayOrder.ComponentPTNSOFTMICE,
                    (int)EnumType.PTN_BM_PTN_X64
                        => ComponentIdSortedByDisplayOrder.ComponentBehaviorMonitoringDetectionPattern_64,
                    (int)EnumType.PTN_TSC_CONFIG
                        => ComponentIdSortedByDisplayOrder.ComponentTSCPTNCONFIG,
                    (int)EnumType.PTN_INTRUSION_PREVENTION_RULE
                        => ComponentIdSortedByDisplayOrder.ComponentIntrusionPreventionRule,
                    (int)EnumType.PTN_RELEVANCE_RULE
                        => ComponentIdSortedByDisplayOrder.ComponentRelevanceRulePattern,
                    (int)EnumType.PTN_EDR_SEMANTICS_DATA_TRUSTED
                        => ComponentIdSortedByDisplayOrder.ComponentEndpointSensorTrustedPattern,
                    (int)EnumType.PATERN_ASSESSMENT_TOOL
                        => ComponentIdSortedByDisplayOrder.ComponentAssessmentToolPattern,
                    (int)EnumType.PTN_CERT_SAFE_SW
                        => ComponentIdSortedByDisplayOrder.ComponentCertifiedSafeSoftwarePattern,
                    (int)EnumType.PTN_EDRR_D2_A_FILE_CTRL_LIST
                        => ComponentIdSortedByDisplayOrder.ComponentAttackDiscoveryPattern,
                    (int)EnumType.PTN_EDRR_D2_A_GRAY_LIST_X64
                        => ComponentIdSortedByDisplayOrder.ComponentThreatTracingPattern_64,
                    (int)EnumType.PTN_SENSOR_EDRR_IOC_GRAY_X64
                        => ComponentIdSortedByDisplayOrder.ComponentGrayDetectionPattern_64,
                    (int)EnumType.PTN_SENSOR_EDRR_IOC_GRAY_X32
                        => ComponentIdSortedByDisplayOrder.ComponentGrayDetectionPattern_32,
                    (int)EnumType.PTN_THREAT_DETECTION
                        => ComponentIdSortedByDisplayOrder.ComponentPTNTHREATDETECTION,
                    (int)EnumType.PTN_AEGIS_CONFIG
                        => ComponentIdSortedByDisplayOrder.ComponentPTNAEGISCONFIG,
                    (int)EnumType.PTN_MEMORY_SCAN
                        => ComponentIdSortedByDisplayOrder.ComponentPTNMEMORYSCAN,
                    (int)EnumType.PTN_EDR_TRACE
                        => ComponentIdSortedByDisplayOrder.ComponentPTNTHREATTRACE,
                    (int)EnumType.PTN_DR_SECURITY_SETTING
                        => ComponentIdSortedByDisplayOrder.ComponentPTNDAMAGERECOVERY,
                    (int)EnumType.PTN_AEGIS
                        => ComponentIdSortedByDisplayOrder.ComponentPTNAEGISPOLICY,
                    (int)EnumType.PTN_CDP
                        => ComponentIdSortedByDisplayOrder.ComponentPTNCDP,
                    (int)EnumType.PTN_LCE
                        => ComponentIdSortedByDisplayOrder.ComponentPTNLCE,
                    (int)EnumType.PTN_ICE_ERR
                        => ComponentIdSortedByDisplayOrder.ComponentPTNNCIERR,
                    (int)EnumType.PTN_EPP_BEP
                        => ComponentIdSortedByDisplayOrder.ComponentPTNBEP,
                    (int)EnumType.PTN_X64_MEMORY_SCAN
                        => ComponentIdSortedByDisplayOrder.ComponentPTNMEMORYSCAN,
                    (int)EnumType.PTN_EDRR_INV
                        => ComponentIdSortedByDisplayOrder.ComponentPTNPROGRAMINSPECTION,
                    (int)EnumType.PTN_AMSP_POLICY
                        => ComponentIdSortedByDisplayOrder.ComponentPTNAMSPSYSTEMCONFIG,
                    (int)EnumType.PTN_RTS
                        => ComponentIdSortedByDisplayOrder.ComponentPTNRTS,
                    (int)EnumType.PTN_FE_BAK
                        => ComponentIdSortedByDisplayOrder.ComponentPTNFALCONCONFIG,
                    (int)EnumType.PTN_ATSE_CONFIG_BAK
                        => ComponentIdSortedByDisplayOrder.ComponentPTNATSECONFIG,
                    (int)EnumType.PTN_ERP_TO_COMM
                        => ComponentIdSortedByDisplayOrder.ComponentPTNTOCOMMCONFIG,
                    (int)EnumType.PTN_TRUST_CONFIG
                        => ComponentIdSortedByDisplayOrder.ComponentPTNTRUSTCACONFIG,
                    (int)EnumType.PTN_ELAM_MODEL_X86
                        => ComponentIdSortedByDisplayOrder.ComponentPTNELAMX86,
                    (int)EnumType.PTN_ELAM_MODEL_X64
                        => ComponentIdSortedByDisplayOrder.ComponentPTNELAMX64,
                    (int)EnumType.PTN_ICE_CNP
                        => ComponentIdSortedByDisplayOrder.ComponentPTNNCIECNP,
                    (int)EnumType.PTN_SAL
                        => ComponentIdSortedByDisplayOrder.ComponentPTNSALUNIQUE,
                    (int)EnumType.PTN_TMUMH
                        => ComponentIdSortedByDisplayOrder.ComponentPTNTMUMHOSCEPRO,
                    (int)EnumType.PTN_RTX_LOCAL_MODEL
                        => ComponentIdSortedByDisplayOrder.ComponentPTNTRENDXLOCALMODEL,
                    (int)EnumType.PTN_RTX_ATSE_TELEMETRY_ADDON_MODEL
                        => ComponentIdSortedByDisplayOrder.ComponentPTNTRENDXATSETELEMETRY,
                    (int)EnumType.PTN_TBT
                        => ComponentIdSortedByDisplayOrder.ComponentPTNTHREATBEHAVIORTRACING,
                    (int)EnumType.PTN_TBT_TM
                        => ComponentIdSortedByDisplayOrder.ComponentPTNTHREATBEHAVIORTRACING,
                    (int)EnumType.PTN_AATT_DETECTION
                        => ComponentIdSortedByDisplayOrder.ComponentPTNADVERSARYTACTICSANDTECHNIQUESDETECTION,
                    (int)EnumType.PTN_ERP
                        => ComponentIdSortedByDisplayOrder.ComponentPTNERP,
                    (int)EnumType.PTN_EDR_NCIE
                        => ComponentIdSortedByDisplayOrder.ComponentPTNEDRNCIE,

                    _ => ComponentIdSortedByDisplayOrder.ComponentUnknown,
                },
                (int)AgentInfoChecksum.EnumKClass.Amsptm => type switch
                {
                    (int)EnumType.CONFIG_AMSP => ComponentIdSortedByDisplayOrder.ComponentAMSP,
                    (int)EnumType.CONFIG_AMSP_CR => ComponentIdSortedByDisplayOrder.ComponentAMSPCR,
                    (int)EnumType.CONFIG_AMSP_UM => ComponentIdSortedByDisplayOrder.ComponentAMSPUM,
                    (int)EnumType.CONFIG_AMSP_FRM => ComponentIdSortedByDisplayOrder.ComponentAMSPFRM,
                    (int)EnumType.CONFIG_AMSP_OTH => ComponentIdSortedByDisplayOrder.ComponentAMSPOTH,
                    (int)EnumType.CONFIG_AMSP_VSAPI => ComponentIdSortedByDisplayOrder.ComponentAMSPVSAPI,
                    (int)EnumType.CONFIG_AMSP_SSAPI => ComponentIdSortedByDisplayOrder.ComponentAMSPSSAPI,
                    (int)EnumType.CONFIG_AMSP_DCE => ComponentIdSortedByDisplayOrder.ComponentAMSPDCE,
                    (int)EnumType.CONFIG_AMSP_TMUFE => ComponentIdSortedByDisplayOrder.ComponentAMSPTMUFE,
                    (int)EnumType.CONFIG_AMSP_TMFBE => ComponentIdSortedByDisplayOrder.ComponentAMSPTMFBE,
                    (int)EnumType.CONFIG_AMSP_ICRC => ComponentIdSortedByDisplayOrder.ComponentAMSPICRC,
                    (int)EnumType.CONFIG_AMSP_AS => ComponentIdSortedByDisplayOrder.ComponentAMSPAS,
                    (int)EnumType.CONFIG_AMSP_RSF => ComponentIdSortedByDisplayOrder.ComponentAMSPRSF,
                    (int)EnumType.CONFIG_AMSP_MSF => ComponentIdSortedByDisplayOrder.ComponentAMSPMSF,
                    (int)EnumType.CONFIG_AMSP_RSC => ComponentIdSortedByDisplayOrder.ComponentAMSPRSC,
                    (int)EnumType.CONFIG_AMSP_UR => ComponentIdSortedByDisplayOrder.ComponentAMSPUR,
                    (int)EnumType.CONFIG_AMSP_UE => ComponentIdSortedByDisplayOrder.ComponentAMSPUE,
                    (int)EnumType.CONFIG_AMSP_CR_V2 => ComponentIdSortedByDisplayOrder.ComponentAMSPCR,
                    (int)EnumType.CONFIG_AMSP_UM_V2 => ComponentIdSortedByDisplayOrder.ComponentAMSPUM,
                    (int)EnumType.CONFIG_AMSP_FRM_V2 => ComponentIdSortedByDisplayOrder.ComponentAMSPFRM,
                    (int)EnumType.CONFIG_AMSP_OTH_V2 => ComponentIdSortedByDisplayOrder.ComponentAMSPOTH,
                    (int)EnumType.CONFIG_AMSP_VSAPI_V2 => ComponentIdSortedByDisplayOrder.ComponentAMSPVSAPI,
                    (int)EnumType.CONFIG_AMSP_SSAPI_V2 => ComponentIdSortedByDisplayOrder.ComponentAMSPSSAPI,
                    (int)EnumType.CONFIG_AMSP_DCE_V2 => ComponentIdSortedByDisplayOrder.ComponentAMSPDCE,
                    (int)EnumType.CONFIG_AMSP_TMUFE_V2 => ComponentIdSortedByDisplayOrder.ComponentAMSPTMUFE,
                    (int)EnumType.CONFIG_AMSP_TMFBE_V2 => ComponentIdSortedByDisplayOrder.ComponentAMSPTMFBE,
                    (int)EnumType.CONFIG_AMSP_ICRC_V2 => ComponentIdSortedByDisplayOrder.ComponentAMSPICRC,
                    (int)EnumType.CONFIG_AMSP_AS_V2 => ComponentIdSortedByDisplayOrder.ComponentAMSPAS,
                    (int)EnumType.CONFIG_AMSP_RSF_V2 => ComponentIdSortedByDisplayOrder.ComponentAMSPRSF,
                    (int)EnumType.CONFIG_AMSP_MSF_V2 => ComponentIdSortedByDisplayOrder.ComponentAMSPMSF,
                    (int)EnumType.CONFIG_AMSP_RSC_V2 => ComponentIdSortedByDisplayOrder.ComponentAMSPRSC,
                    (int)EnumType.CONFIG_AMSP_UR_V2 => ComponentIdSortedByDisplayOrder.ComponentAMSPUR,
                    (int)EnumType.CONFIG_AMSP_UE_V2 => ComponentIdSortedByDisplayOrder.ComponentAMSPUE,
                    (int)EnumType.CONFIG_AMSP_USYS => ComponentIdSortedByDisplayOrder.ComponentAMSPUSYS,
                    (int)EnumType.CONFIG_AMSP_CSC => ComponentIdSortedByDisplayOrder.ComponentAMSPCSC,
                    (int)EnumType.CONFIG_AMSP_UEXP => ComponentIdSortedByDisplayOrder.ComponentAMSPUEXP,
                    (int)EnumType.CONFIG_AMSP_WHE => ComponentIdSortedByDisplayOrder.ComponentAMSPWHE,
                    (int)EnumType.CONFIG_AMSP_SFVE => ComponentIdSortedByDisplayOrder.ComponentAMSPSFVE,
                    (int)EnumType.CONFIG_AMSP_USYS_V2 => ComponentIdSortedByDisplayOrder.ComponentAMSPUSYS,
                    (int)EnumType.CONFIG_AMSP_CSC_V2 => ComponentIdSortedByDisplayOrder.ComponentAMSPCSC,
                    (int)EnumType.CONFIG_AMSP_UEXP_V2 => ComponentIdSortedByDisplayOrder.ComponentAMSPUEXP,
                    (int)EnumType.CONFIG_AMSP_WHE_V2 => ComponentIdSortedByDisplayOrder.ComponentAMSPWHE,
                    (int)EnumType.CONFIG_AMSP_SFVE_V2 => ComponentIdSortedByDisplayOrder.ComponentAMSPSFVE,

                    _ => ComponentIdSortedByDisplayOrder.ComponentUnknown
                },
                (int)AgentInfoChecksum.EnumKClass.AmspPM => type switch
                {
                    (int)EnumType.CONFIG_AMSP_POLICYMGR => ComponentIdSortedByDisplayOrder.ComponentAMSPPROG,
                    (int)EnumType.CONFIG_AMSP_POLICYMGR_V2 => ComponentIdSortedByDisplayOrder.ComponentAMSPPROG,
                    _ => ComponentIdSortedByDisplayOrder.ComponentUnknown
                },
                (int)AgentInfoChecksum.EnumKClass.AmspPatch => type switch
                {
                    (int)EnumType.CONFIG_AMSP_PATCH => ComponentIdSortedByDisplayOrder.ComponentAMSPPATCH,
                    (int)EnumType.CONFIG_AMSP_PATCH_V2 => ComponentIdSortedByDisplayOrder.ComponentAMSPPATCH,
                    _ => ComponentIdSortedByDisplayOrder.ComponentUnknown
                },
                (int)AgentInfoChecksum.EnumKClass.AmspSPatch => type switch
                {
                    (int)EnumType.CONFIG_AMSP_SPATCH => ComponentIdSortedByDisplayOrder.ComponentAMSPSPATCH,
                    (int)EnumType.CONFIG_AMSP_SPATCH_V2 => ComponentIdSortedByDisplayOrder.ComponentAMSPSPATCH,
                    _ => ComponentIdSortedByDisplayOrder.ComponentUnknown
                },
                (int)AgentInfoChecksum.EnumKClass.DlpLight => type switch
                {
                    (int)EnumType.DLPLIGHT_SERVICE_MAINMODULE
                        => ComponentIdSortedByDisplayOrder.ComponentPRODOSCEADDONSERVICEDLPLIGHTCLIENTMAIN,
                    (int)EnumType.DLPLIGHT_SERVICE_MAINMODULE_X64
                        => ComponentIdSortedByDisplayOrder.ComponentPRODOSCEADDONSERVICEDLPLIGHTCLIENTMAIN,
                    _ => ComponentIdSortedByDisplayOrder.ComponentUnknown
                },
                (int)AgentInfoChecksum.EnumKClass.Dsva => type switch
                {
                    (int)EnumType.PTN_DSVA_DETECTION
                        => ComponentIdSortedByDisplayOrder.ComponentDSVA,
                    (int)EnumType.PTN_DSR_DETECTION
                        => ComponentIdSortedByDisplayOrder.ComponentDSR,
                    (int)EnumType.GROUP_V80_MANIFEST
                        => ComponentIdSortedByDisplayOrder.ComponentMANIFEST80,
                    (int)EnumType.GROUP_V75_MANIFEST
                        => ComponentIdSortedByDisplayOrder.ComponentMANIFEST75,
                    (int)EnumType.PTN_RULE_DETECTION
                        => ComponentIdSortedByDisplayOrder.ComponentPTNRULE,
                    _ => ComponentIdSortedByDisplayOrder.ComponentUnknown

                },

                _ => ComponentIdSortedByDisplayOrder.ComponentUnknown
            };

            // Both kinds of miss reach this branch. One is a kclass outside the eight handled
            // classes; the other is a handled kclass with a type its inner switch lacks. For
            // example, Core with a type code absent from the Core arm goes through that arm's
            // discard to ComponentUnknown and is logged here.
            if (componentIdSortedByDisplayOrder == ComponentIdSortedByDisplayOrder.ComponentUnknown)
            {
                // Logged at debug level, so the raw pair appears only when that level is enabled
                // for this logger. The method returns the same ComponentUnknown either way, so
                // logging never changes the result.
                _logger.Debug($"Unknown Component: kclass:{kclass}, type:{type}");
            }

            // Callers get an enum member, not a position; GetComponentDisplayOrder turns it into
            // one. Example: kclass Core with type ATSE_X64 returns ComponentENGATSE, the 23rd
            // member declared, whose position is 22.
            return componentIdSortedByDisplayOrder;
        }

        /// <summary>
        /// Built once during type initialization and never written afterward in this class.
        /// Enum.GetValues returns the members sorted by underlying value. Those values run 0 to 129
        /// in declaration order, so element i is the member whose value is i, and the array index
        /// is the display position. It is declared after _logger, so static initialization in
        /// textual order sets the logger first.
        /// </summary>
        private static readonly ComponentIdSortedByDisplayOrder[] componentDisplayOrder = System.Enum.GetValues<ComponentIdSortedByDisplayOrder>();

        /// <summary>
        /// Ranks a component for display. It maps the item's Kclass and Type through
        /// ConvertToComponentId and returns that id's position, from 0 for ComponentAMSP to 129 for
        /// ComponentUnknown. Several codes share one id and therefore one position, and ties are
        /// not broken here. A null component fails with NullReferenceException when Kclass is read,
        /// before any lookup.
        /// </summary>
        public static int GetComponentDisplayOrder(Item component)
        {
            // Array.IndexOf checks each element in turn, a linear scan over 130 entries per call,
            // and returns -1 when nothing matches. Example: Pattern with PTN_BM_PTN_X64 gives
            // ComponentBehaviorMonitoringDetectionPattern_64, found at index 38.
            int idx = System.Array.IndexOf(componentDisplayOrder, ComponentHelper.ConvertToComponentId(component.Kclass, component.Type));
            // On -1, the position of ComponentUnknown (129) is used instead. The result thus stays
            // within 0 to 129, and an id that is not found ranks last with the unmapped ones
            // instead of first at -1.
            return idx == -1 ? System.Array.IndexOf(componentDisplayOrder, ComponentIdSortedByDisplayOrder.ComponentUnknown) : idx;
        }
    }
}
