/*
 * Turns a pair of boxed ints supplied by a WPF MultiBinding into a localized component name for
 * display. Convert checks that both values are ints and passes them to
 * ComponentHelper.ConvertToComponentId to obtain a ComponentIdSortedByDisplayOrder value. It then
 * hands that value to GetL10NString, which picks the matching string property from the L10N
 * Resources class through one switch. The converter holds no instance state, since its only field
 * is a static logger, so a single instance can serve many bindings at once. ConvertBack always
 * throws, so the class supports one-way display only. The using static directive lets static
 * members and nested types of ComponentHelper be named without the class prefix.
 */
using static EvdeVia.Helpers.ComponentHelper;
using EvdeVia.L10N;
using System.Reflection;
using System.Windows.Data;
using log4net;

namespace EvdeVia.Helpers
{
    /// <summary>
    /// Multi-binding converter that turns a component class and type code pair into the localized
    /// display name of that component. It is one-way only, and every failure path yields an empty string rather
    /// than throwing or returning null. This keeps a bound text cell blank instead of showing a
    /// binding error.
    /// </summary>
    public class ToComponentNameConverter : IMultiValueConverter
    {
        /// <summary>
        /// Logger named after the declaring type found through reflection during type
        /// initialization, so any entry it writes carries this converter's full type name. The
        /// null-forgiving operators rely on both reflection calls returning a value, which holds
        /// for a member declared inside a class.
        /// </summary>
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod()!.DeclaringType!);

        /// <summary>
        /// Maps one component id to its display string through a single switch with one case per
        /// id. Each case returns at once, so no break is needed, and the braces around each body
        /// only scope it. ComponentUnknown returns string.Empty, and so does any value with no
        /// case, such as a newly added enum member not yet listed here or an out-of-range int cast
        /// to the enum. A missing mapping therefore shows as a blank cell rather than an error.
        /// Adding a component needs both a new case here and a matching property in Resources.
        /// </summary>
        private static string GetL10NString(ComponentIdSortedByDisplayOrder componentId)
        {
            // The returned text is in whatever culture Resources applies when its properties are
            // read. The culture argument given to Convert is not passed down, so a
            // ConverterCulture set on the binding does not change the language. Case order has no
            // effect on the result, because C# requires every case label to be a distinct
            // constant.
            switch (componentId)
            {
                // Most resource keys follow the enum member name with underscores put back between
                // name parts, as in ComponentAEGISSYS reading Resources.ComponentAEGIS_SYS. The
                // pattern is not uniform across the switch, so each key is written out by hand
                // rather than built from the enum name with string formatting or reflection.
                case ComponentIdSortedByDisplayOrder.ComponentAEGIS:
                    {
                        return Resources.ComponentAEGIS;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentAEGISSYS:
                    {
                        return Resources.ComponentAEGIS_SYS;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentAEGISWLIST:
                    {
                        return Resources.ComponentAEGIS_WLIST;
                    }
                // This PTN AEGIS entry sits among the AEGIS cases, while the other PTN AEGIS
                // entries appear further down. The grouping in this list only aids reading and has
                // no effect on lookup.
                case ComponentIdSortedByDisplayOrder.ComponentPTNAEGISWHITELISTING:
                    {
                        return Resources.ComponentPTN_AEGIS_WHITE_LISTING;
                    }
                // Each AMSP member below maps one-to-one to an AMSP_ key. For example,
                // ComponentAMSPVSAPI reads ComponentAMSP_VSAPI, while ComponentVSAPI further down
                // reads its own ComponentVSAPI key. Ids that share a suffix under different
                // prefixes therefore have separate display strings, and editing one leaves the
                // other unchanged.
                case ComponentIdSortedByDisplayOrder.ComponentAMSP:
                    {
                        return Resources.ComponentAMSP;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentAMSPAS:
                    {
                        return Resources.ComponentAMSP_AS;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentAMSPCR:
                    {
                        return Resources.ComponentAMSP_CR;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentAMSPCSC:
                    {
                        return Resources.ComponentAMSP_CSC;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentAMSPDCE:
                    {
                        return Resources.ComponentAMSP_DCE;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentAMSPFRM:
                    {
                        return Resources.ComponentAMSP_FRM;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentAMSPGLBOEM:
                    {
                        return Resources.ComponentAMSP_GLBOEM;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentAMSPGLBTM:
                    {
                        return Resources.ComponentAMSP_GLBTM;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentAMSPICRC:
                    {
                        return Resources.ComponentAMSP_ICRC;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentAMSPLOCOEM:
                    {
                        return Resources.ComponentAMSP_LOCOEM;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentAMSPMSF:
                    {
                        return Resources.ComponentAMSP_MSF;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentAMSPOTH:
                    {
                        return Resources.ComponentAMSP_OTH;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentAMSPPATCH:
                    {
                        return Resources.ComponentAMSP_PATCH;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentAMSPPROG:
                    {
                        return Resources.ComponentAMSP_PROG;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentAMSPRSC:
                    {
                        return Resources.ComponentAMSP_RSC;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentAMSPRSF:
                    {
                        return Resources.ComponentAMSP_RSF;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentAMSPSFVE:
                    {
                        return Resources.ComponentAMSP_SFVE;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentAMSPSPATCH:
                    {
                        return Resources.ComponentAMSP_SPATCH;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentAMSPSSAPI:
                    {
                        return Resources.ComponentAMSP_SSAPI;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentAMSPTMFBE:
                    {
                        return Resources.ComponentAMSP_TMFBE;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentAMSPTMUFE:
                    {
                        return Resources.ComponentAMSP_TMUFE;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentAMSPUE:
                    {
                        return Resources.ComponentAMSP_UE;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentAMSPUEXP:
                    {
                        return Resources.ComponentAMSP_UEXP;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentAMSPUM:
                    {
                        return Resources.ComponentAMSP_UM;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentAMSPUR:
                    {
                        return Resources.ComponentAMSP_UR;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentAMSPUSYS:
                    {
                        return Resources.ComponentAMSP_USYS;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentAMSPVSAPI:
                    {
                        return Resources.ComponentAMSP_VSAPI;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentAMSPWHE:
                    {
                        return Resources.ComponentAMSP_WHE;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentDA6:
                    {
                        return Resources.ComponentDA6;
                    }
                // ComponentDCE is a different member from ComponentAMSPDCE above and reads a
                // different resource property, so the two can be renamed or retranslated
                // independently.
                case ComponentIdSortedByDisplayOrder.ComponentDCE:
                    {
                        return Resources.ComponentDCE;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentDSR:
                    {
                        return Resources.ComponentDSR;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentDSVA:
                    {
                        return Resources.ComponentDSVA;
                    }
                // ComponentENGTMUFE, ComponentAMSPTMUFE and ComponentPTNTMUFE are three separate
                // members, each with its own key. Mapping one of them to another's resource would
                // make two different components show the same name.
                case ComponentIdSortedByDisplayOrder.ComponentENGTMUFE:
                    {
                        return Resources.ComponentENG_TMUFE;
                    }
                // GROUP ids get their own display strings exactly like single components; this
                // switch draws no distinction between a group and an individual component.
                case ComponentIdSortedByDisplayOrder.ComponentGROUPDSRU:
                    {
                        return Resources.ComponentGROUP_DSRU;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentGROUPMALWARE:
                    {
                        return Resources.ComponentGROUP_MALWARE;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentGROUPPRODUCT:
                    {
                        return Resources.ComponentGROUP_PRODUCT;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentGROUPWEB:
                    {
                        return Resources.ComponentGROUP_WEB;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentICRC:
                    {
                        return Resources.ComponentICRC;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentMANIFEST:
                    {
                        return Resources.ComponentMANIFEST;
                    }
                // Numeric suffixes carry over into the key after an underscore, so
                // ComponentMANIFEST75 reads ComponentMANIFEST_75 and ComponentMANIFEST80 reads
                // ComponentMANIFEST_80.
                case ComponentIdSortedByDisplayOrder.ComponentMANIFEST75:
                    {
                        return Resources.ComponentMANIFEST_75;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentMANIFEST80:
                    {
                        return Resources.ComponentMANIFEST_80;
                    }
                // Long PTN names get an underscore at every word boundary in the key, unlike the
                // enum member, which runs the words together.
                case ComponentIdSortedByDisplayOrder.ComponentPTNADVERSARYTACTICSANDTECHNIQUESDETECTION:
                    {
                        return Resources.ComponentPTN_ADVERSARY_TACTICS_AND_TECHNIQUES_DETECTION;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentPTNAEGISCONFIG:
                    {
                        return Resources.ComponentPTN_AEGIS_CONFIG;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentPTNAEGISPOLICY:
                    {
                        return Resources.ComponentPTN_AEGIS_POLICY;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentPTNAMSPSYSTEMCONFIG:
                    {
                        return Resources.ComponentPTN_AMSP_SYSTEM_CONFIG;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentPTNATSECONFIG:
                    {
                        return Resources.ComponentPTN_ATSE_CONFIG;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentPTNCDP:
                    {
                        return Resources.ComponentPTN_CDP;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentPTNDAMAGERECOVERY:
                    {
                        return Resources.ComponentPTN_DAMAGE_RECOVERY;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentPTNEDRNCIE:
                    {
                        return Resources.ComponentPTN_EDR_NCIE;
                    }
                // The X64 and X86 ELAM entries are distinct members with distinct keys, so each
                // architecture can carry its own label.
                case ComponentIdSortedByDisplayOrder.ComponentPTNELAMX64:
                    {
                        return Resources.ComponentPTN_ELAM_X64;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentPTNELAMX86:
                    {
                        return Resources.ComponentPTN_ELAM_X86;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentPTNERP:
                    {
                        return Resources.ComponentPTN_ERP;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentPTNFALCONCONFIG:
                    {
                        return Resources.ComponentPTN_FALCON_CONFIG;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentPTNINTTRAP:
                    {
                        return Resources.ComponentPTN_INTTRAP;
                    }
                // ComponentPTNINTTRAPEXP reads ComponentPTN_INTTRAPEXP with no underscore before
                // EXP. Unlike MANIFEST_75 above, the trailing part stays joined here.
                case ComponentIdSortedByDisplayOrder.ComponentPTNINTTRAPEXP:
                    {
                        return Resources.ComponentPTN_INTTRAPEXP;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentPTNLCE:
                    {
                        return Resources.ComponentPTN_LCE;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentPTNMEMORYSCAN:
                    {
                        return Resources.ComponentPTN_MEMORY_SCAN;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentPTNPROGRAMINSPECTION:
                    {
                        return Resources.ComponentPTN_PROGRAM_INSPECTION;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentPTNRTS:
                    {
                        return Resources.ComponentPTN_RTS;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentPTNRULE:
                    {
                        return Resources.ComponentPTN_RULE;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentPTNSPYWARE:
                    {
                        return Resources.ComponentPTN_SPYWARE;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentPTNTHREATBEHAVIORTRACING:
                    {
                        return Resources.ComponentPTN_THREAT_BEHAVIOR_TRACING;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentPTNTHREATDETECTION:
                    {
                        return Resources.ComponentPTN_THREAT_DETECTION;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentPTNTHREATTRACE:
                    {
                        return Resources.ComponentPTN_THREAT_TRACE;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentPTNTMUFE:
                    {
                        return Resources.ComponentPTN_TMUFE;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentPTNTOCOMMCONFIG:
                    {
                        return Resources.ComponentPTN_TOCOMM_CONFIG;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentPTNTRUSTCACONFIG:
                    {
                        return Resources.ComponentPTN_TRUSTCA_CONFIG;
                    }
                // The key ComponentPTN_SMARTSCANAGENT keeps its suffix as one word, so a key
                // guessed from the enum name by inserting underscores at word breaks would not
                // exist here.
                case ComponentIdSortedByDisplayOrder.ComponentPTNSMARTSCANAGENT:
                    {
                        return Resources.ComponentPTN_SMARTSCANAGENT;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentPTNWHITELIST:
                    {
                        return Resources.ComponentPTN_WHITELIST;
                    }
                // ComponentSOFTMICE and ComponentPTNSOFTMICE below map to two separate properties,
                // ComponentSOFTMICE and ComponentPTN_SOFTMICE.
                case ComponentIdSortedByDisplayOrder.ComponentSOFTMICE:
                    {
                        return Resources.ComponentSOFTMICE;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentPTNSOFTMICE:
                    {
                        return Resources.ComponentPTN_SOFTMICE;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentSSAPI:
                    {
                        return Resources.ComponentSSAPI;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentTMFBE:
                    {
                        return Resources.ComponentTMFBE;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentPTNTSC:
                    {
                        return Resources.ComponentPTN_TSC;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentTSCPTNCONFIG:
                    {
                        return Resources.ComponentTSC_PTN_CONFIG;
                    }
                // ComponentUnknown returns the empty string directly instead of a resource. An
                // unresolved class and type pair therefore shows a blank cell, the same outcome as
                // the default branch at the end of the switch.
                case ComponentIdSortedByDisplayOrder.ComponentUnknown:
                    {
                        return string.Empty;
                    }
                // ComponentVSAPI reads its own key, separate from ComponentAMSP_VSAPI above.
                case ComponentIdSortedByDisplayOrder.ComponentVSAPI:
                    {
                        return Resources.ComponentVSAPI;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentENGTMUMH:
                    {
                        return Resources.ComponentENG_TMUMH;
                    }
                // The lower-case x in ComponentENGxHLDR is kept in the key ComponentENG_xHLDR.
                // Resource property names are case-sensitive C# identifiers, so the casing must
                // match exactly.
                case ComponentIdSortedByDisplayOrder.ComponentENGxHLDR:
                    {
                        return Resources.ComponentENG_xHLDR;
                    }
                // In this case and the next, the enum member and the resource key use different
                // middle words, TRENDX in the member and PELTATO in the key. The link between them
                // exists only in this switch, so renaming either side means updating these two
                // lines by hand.
                case ComponentIdSortedByDisplayOrder.ComponentPTNTRENDXLOCALMODEL:
                    {
                        return Resources.ComponentPTN_PELTATO_LOCAL_MODEL;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentPTNTRENDXATSETELEMETRY:
                    {
                        return Resources.ComponentPTN_PELTATO_ATSE_TELEMETRY;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentENGATSE:
                    {
                        return Resources.ComponentENG_ATSE;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentENGBMCORESRV:
                    {
                        return Resources.ComponentENG_BM_CORE_SRV;
                    }
                // OSCEPRO stays one word in the key ComponentPTN_TMUMH_OSCEPRO, while TMUMH is
                // split from it by an underscore.
                case ComponentIdSortedByDisplayOrder.ComponentPTNTMUMHOSCEPRO:
                    {
                        return Resources.ComponentPTN_TMUMH_OSCEPRO;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentENGDRE:
                    {
                        return Resources.ComponentENG_DRE;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentENGFALCONCORE:
                    {
                        return Resources.ComponentENG_FALCON_CORE;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentENGTMEBCDRIVER:
                    {
                        return Resources.ComponentENG_TMEBC_DRIVER;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentENGNSC53WFPDRIVER:
                    {
                        return Resources.ComponentENG_NSC53_WFP_DRIVER;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentPTNCFW:
                    {
                        return Resources.ComponentPTN_CFW;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentPTNBEP:
                    {
                        return Resources.ComponentPTN_BEP;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentPTNSALUNIQUE:
                    {
                        return Resources.ComponentPTN_SAL_UNIQUE;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentPTNNCIECNP:
                    {
                        return Resources.ComponentPTN_NCIE_CNP;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentPTNNCIERR:
                    {
                        return Resources.ComponentPTN_NCIE_RR;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentENGNCIE:
                    {
                        return Resources.ComponentENG_NCIE;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentENGEAGLEEYEHOOKDRIVERWFP:
                    {
                        return Resources.ComponentENG_EAGLEEYE_HOOK_DRIVER_WFP;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentENGOSPREYDRIVER:
                    {
                        return Resources.ComponentENG_OSPREY_DRIVER;
                    }
                // This long PROD name gains an underscore at each word boundary in its key,
                // ComponentPROD_OSCE_ADD_ON_SERVICE_DLP_LIGHT_CLIENT_MAIN.
                case ComponentIdSortedByDisplayOrder.ComponentPRODOSCEADDONSERVICEDLPLIGHTCLIENTMAIN:
                    {
                        return Resources.ComponentPROD_OSCE_ADD_ON_SERVICE_DLP_LIGHT_CLIENT_MAIN;
                    }
                // From this case to the end of the list, members use mixed-case names, and each
                // key is the enum member name unchanged, as here with
                // ComponentEndpointSensorAgentModule.
                case ComponentIdSortedByDisplayOrder.ComponentEndpointSensorAgentModule:
                    {
                        return Resources.ComponentEndpointSensorAgentModule;
                    }
                // The _x86 and _x64 variants, and the _32 and _64 variants further down, are
                // separate members with separate keys. The suffix style differs between entries
                // and is copied exactly as it appears in each member name.
                case ComponentIdSortedByDisplayOrder.ComponentAssessmentTool_x86:
                    {
                        return Resources.ComponentAssessmentTool_x86;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentAssessmentTool_x64:
                    {
                        return Resources.ComponentAssessmentTool_x64;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentApplicationControlAgentModule:
                    {
                        return Resources.ComponentApplicationControlAgentModule;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentVulnerabilityProtectionAgentModule_x86:
                    {
                        return Resources.ComponentVulnerabilityProtectionAgentModule_x86;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentVulnerabilityProtectionAgentModule_x64:
                    {
                        return Resources.ComponentVulnerabilityProtectionAgentModule_x64;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentRedirectionService_32:
                    {
                        return Resources.ComponentRedirectionService_32;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentRedirectionService_64:
                    {
                        return Resources.ComponentRedirectionService_64;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentAssessmentToolEngine_x86:
                    {
                        return Resources.ComponentAssessmentToolEngine_x86;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentAssessmentToolEngine_x64:
                    {
                        return Resources.ComponentAssessmentToolEngine_x64;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentNetworkMonitoringDriver_32:
                    {
                        return Resources.ComponentNetworkMonitoringDriver_32;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentNetworkMonitoringDriver_64:
                    {
                        return Resources.ComponentNetworkMonitoringDriver_64;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentProgramInspectionDriver_32:
                    {
                        return Resources.ComponentProgramInspectionDriver_32;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentProgramInspectionDriver_64:
                    {
                        return Resources.ComponentProgramInspectionDriver_64;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentProgramInspectionAdapter_32:
                    {
                        return Resources.ComponentProgramInspectionAdapter_32;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentProgramInspectionAdapter_64:
                    {
                        return Resources.ComponentProgramInspectionAdapter_64;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentDataProtectionModule:
                    {
                        return Resources.ComponentDataProtectionModule;
                    }
                // The _32 and _64 behavior-monitoring entries are not adjacent, since
                // ComponentScriptAnalyzerPattern sits between them. Because lookup is by label,
                // this placement does not matter.
                case ComponentIdSortedByDisplayOrder.ComponentBehaviorMonitoringDetectionPattern_32:
                    {
                        return Resources.ComponentBehaviorMonitoringDetectionPattern_32;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentScriptAnalyzerPattern:
                    {
                        return Resources.ComponentScriptAnalyzerPattern;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentBehaviorMonitoringDetectionPattern_64:
                    {
                        return Resources.ComponentBehaviorMonitoringDetectionPattern_64;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentIntrusionPreventionRule:
                    {
                        return Resources.ComponentIntrusionPreventionRule;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentRelevanceRulePattern:
                    {
                        return Resources.ComponentRelevanceRulePattern;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentEndpointSensorTrustedPattern:
                    {
                        return Resources.ComponentEndpointSensorTrustedPattern;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentAssessmentToolPattern:
                    {
                        return Resources.ComponentAssessmentToolPattern;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentCertifiedSafeSoftwarePattern:
                    {
                        return Resources.ComponentCertifiedSafeSoftwarePattern;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentAttackDiscoveryPattern:
                    {
                        return Resources.ComponentAttackDiscoveryPattern;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentThreatTracingPattern_64:
                    {
                        return Resources.ComponentThreatTracingPattern_64;
                    }
                // The _64 gray-detection entry comes before _32, the reverse of most pairs above,
                // which again has no effect on lookup.
                case ComponentIdSortedByDisplayOrder.ComponentGrayDetectionPattern_64:
                    {
                        return Resources.ComponentGrayDetectionPattern_64;
                    }
                case ComponentIdSortedByDisplayOrder.ComponentGrayDetectionPattern_32:
                    {
                        return Resources.ComponentGrayDetectionPattern_32;
                    }
                // Reached for any value without a case above. It returns empty rather than
                // throwing, so a binding that receives an unexpected id does not fail. Nothing is
                // logged here, so a missing mapping shows up only as a blank cell.
                default:
                    {
                        return string.Empty;
                    }
            }
        }

        /// <summary>
        /// values[0] must be the component class (Kclass) and values[1] its type code, both boxed
        /// ints. The binding order in the view's MultiBinding must match this positional order.
        /// Swapping the two bindings produces a different or unknown component, not an error.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter,
                              System.Globalization.CultureInfo culture)
        {
            // values is indexed directly, so a MultiBinding with fewer than two child bindings
            // throws IndexOutOfRangeException here. Neither element is checked for length
            // beforehand.
            // A non-int first value, for example DependencyProperty.UnsetValue while the binding
            // is still resolving, or a long or a string, skips straight to the empty result. Only
            // an exact boxed int passes this test.
            if (values[0] is int kclass)
            {
                // values[1] is read only after values[0] has matched as an int, so a non-int first
                // value returns empty without the second element ever being touched.
                if (values[1] is int componentType)
                {
                    // The pair of ints is resolved into one display-order id by ComponentHelper.
                    // The rules for how the class and the type code select a component live there,
                    // not here.
                    var componentId = ComponentHelper.ConvertToComponentId(kclass, componentType);

                    // The result is the string from GetL10NString, which may be empty for
                    // ComponentUnknown or an id with no case. targetType is ignored, so a string
                    // comes back whatever type the bound property expects.
                    return GetL10NString(componentId);
                }
            }

            // Reached when either value is not a boxed int, for example null or a long. No log
            // entry is written, so a wrong source type shows only as blank text.
            return string.Empty;
        }

        /// <summary>
        /// The MultiBinding using this converter must be OneWay or OneTime, because any binding
        /// that pushes the displayed text back to its sources reaches the throw below.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter,
                                    System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
