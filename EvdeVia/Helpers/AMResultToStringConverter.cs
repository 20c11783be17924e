/*
 * Converts an AntiMalwareRecord.Types.Result value into display text for a WPF binding, in one
 * direction only. Convert first checks that the bound value is that enum type and then switches on
 * it, returning a string property from L10N.Resources for each listed member. Any other input,
 * including null, and any enum value without a case yields an empty string instead of an
 * exception, so the bound element shows blank text. ConvertBack always throws, so the converter
 * suits only OneWay or OneTime bindings.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using UiBridge;

namespace EvdeVia.Helpers
{
    /// <summary>
    /// WPF tools and designers read this attribute to learn the source and target types. It is not
    /// checked at runtime, so Convert still has to test the type of the value itself.
    /// </summary>
    [ValueConversion(typeof(AntiMalwareRecord.Types.Result), typeof(string))]
    public class AMResultToStringConverter : IValueConverter
    {
        /// <summary>
        /// The targetType, parameter and culture arguments are ignored. The text comes entirely
        /// from the resource property chosen by the switch below.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value or a value of any other type fails this pattern test and skips to the
            // final empty-string return.
            if (value is AntiMalwareRecord.Types.Result result)
            {
                // Every case returns at once, so the order of the cases does not matter. A member
                // added to the enum later gets no text until a case is added here, because it
                // falls through to default.
                switch (result)
                {
                    case AntiMalwareRecord.Types.Result.Cleaned:
                        // In most cases the resource name is "AmResult" followed by the member
                        // name. Pass and Passed are separate members, each with its own resource.
                        return L10N.Resources.AmResultCleaned;
                    case AntiMalwareRecord.Types.Result.Deleted:
                        return L10N.Resources.AmResultDeleted;
                    case AntiMalwareRecord.Types.Result.Quarantined:
                        return L10N.Resources.AmResultQuarantined;
                    case AntiMalwareRecord.Types.Result.AccessDenied:
                        return L10N.Resources.AmResultAccessDenied;
                    case AntiMalwareRecord.Types.Result.Passed:
                        return L10N.Resources.AmResultPassed;
                    case AntiMalwareRecord.Types.Result.Renamed:
                        return L10N.Resources.AmResultRenamed;
                    case AntiMalwareRecord.Types.Result.PassedPotentialRisk:
                        return L10N.Resources.AmResultPassedPotentialRisk;
                    case AntiMalwareRecord.Types.Result.Encrypted:
                        return L10N.Resources.AmResultEncrypted;
                    case AntiMalwareRecord.Types.Result.Detected:
                        return L10N.Resources.AmResultDetected;
                    case AntiMalwareRecord.Types.Result.ActionRequired:
                        return L10N.Resources.AmResultActionRequired;
                    case AntiMalwareRecord.Types.Result.Successful:
                        return L10N.Resources.AmResultSuccessful;
                    case AntiMalwareRecord.Types.Result.UnableToClean:
                        return L10N.Resources.AmResultUnableToClean;
                    case AntiMalwareRecord.Types.Result.UnableToQuarantine:
                        return L10N.Resources.AmResultUnableToQuarantine;
                    case AntiMalwareRecord.Types.Result.UnableToDelete:
                        return L10N.Resources.AmResultUnableToDelete;
                    case AntiMalwareRecord.Types.Result.UnableToRename:
                        return L10N.Resources.AmResultUnableToRename;
                    case AntiMalwareRecord.Types.Result.UnableToCleanOrQuarantine:
                        return L10N.Resources.AmResultUnableToCleanOrQuarantine;
                    case AntiMalwareRecord.Types.Result.UnableToCleanOrDelete:
                        return L10N.Resources.AmResultUnableToCleanOrDelete;
                    case AntiMalwareRecord.Types.Result.UnableToCleanOrRename:
                        return L10N.Resources.AmResultUnableToCleanOrRename;
                    case AntiMalwareRecord.Types.Result.Logged:
                        return L10N.Resources.AmResultLogged;
                    case AntiMalwareRecord.Types.Result.Pass:
                        return L10N.Resources.AmResultPass;
                    case AntiMalwareRecord.Types.Result.Ask:
                        return L10N.Resources.AmResultAsk;
                    case AntiMalwareRecord.Types.Result.Deny:
                        return L10N.Resources.AmResultDeny;
                    case AntiMalwareRecord.Types.Result.Terminated:
                        return L10N.Resources.AmResultTerminated;
                    case AntiMalwareRecord.Types.Result.DenyReadOnly:
                        return L10N.Resources.AmResultDenyReadOnly;
                    case AntiMalwareRecord.Types.Result.DenyReadWriteOnly:
                        return L10N.Resources.AmResultDenyReadWriteOnly;
                    case AntiMalwareRecord.Types.Result.DenyReadExecuteOnly:
                        return L10N.Resources.AmResultDenyReadExecuteOnly;
                    case AntiMalwareRecord.Types.Result.FeedbackOnly:
                        return L10N.Resources.AmResultFeedbackOnly;
                    case AntiMalwareRecord.Types.Result.Clean:
                        return L10N.Resources.AmResultClean;
                    case AntiMalwareRecord.Types.Result.LogOnly:
                        return L10N.Resources.AmResultLogOnly;
                    case AntiMalwareRecord.Types.Result.Other:
                        return L10N.Resources.AmResultOther;
                    case AntiMalwareRecord.Types.Result.Assess:
                        return L10N.Resources.AmResultAssess;
                    case AntiMalwareRecord.Types.Result.TerminatedFilesRestored:
                        return L10N.Resources.AmResultTerminatedFilesRestored;
                    case AntiMalwareRecord.Types.Result.TerminatedSomeFilesNotRestored:
                        return L10N.Resources.AmResultTerminatedSomeFilesNotRestored;
                    case AntiMalwareRecord.Types.Result.TerminatedFilesNotRestored:
                        return L10N.Resources.AmResultTerminatedFilesNotRestored;
                    case AntiMalwareRecord.Types.Result.TerminatedRestartFilesRestored:
                        return L10N.Resources.AmResultTerminatedRestartFilesRestored;
                    case AntiMalwareRecord.Types.Result.TerminatedRestartSomeFilesNotRestored:
                        return L10N.Resources.AmResultTerminatedRestartSomeFilesNotRestored;
                    case AntiMalwareRecord.Types.Result.TerminatedRestartFilesNotRestored:
                        return L10N.Resources.AmResultTerminatedRestartFilesNotRestored;
                    case AntiMalwareRecord.Types.Result.Approved:
                        return L10N.Resources.AmResultApproved;
                    case AntiMalwareRecord.Types.Result.Blocked:
                        return L10N.Resources.AmResultBlocked;
                    case AntiMalwareRecord.Types.Result.Unknown:
                        return L10N.Resources.AmResultUnknown;
                    case AntiMalwareRecord.Types.Result.ScanOnly:
                        return L10N.Resources.AmResultScanOnly;
                    case AntiMalwareRecord.Types.Result.Cleanup:
                        return L10N.Resources.AmResultCleanup;
                    case AntiMalwareRecord.Types.Result.Reboot:
                        return L10N.Resources.AmResultReboot;
                    case AntiMalwareRecord.Types.Result.UnsafeToDelete:
                        return L10N.Resources.AmResultUnsafeToDelete;
                    case AntiMalwareRecord.Types.Result.IncompleteScan:
                        return L10N.Resources.AmResultIncompleteScan;
                    case AntiMalwareRecord.Types.Result.CleanupFailure:
                        return L10N.Resources.AmResultCleanupFailure;
                    // QuarantinedObsolete reuses the AmResultQuarantined resource, so Quarantined
                    // and QuarantinedObsolete display identical text.
                    case AntiMalwareRecord.Types.Result.QuarantinedObsolete:
                        return L10N.Resources.AmResultQuarantined;
                    case AntiMalwareRecord.Types.Result.QuarantinedFailed:
                        return L10N.Resources.AmResultQuarantinedFailed;
                    // AccessDeniedObsolete likewise shares AmResultAccessDenied with AccessDenied.
                    case AntiMalwareRecord.Types.Result.AccessDeniedObsolete:
                        return L10N.Resources.AmResultAccessDenied;
                    case AntiMalwareRecord.Types.Result.ScanFailed:
                        return L10N.Resources.AmResultScanFailed;
                    case AntiMalwareRecord.Types.Result.Failed:
                        return L10N.Resources.AmResultFailed;
                    // The resource property here is AmResultFailedTerminate, which does not repeat
                    // the member name FailedTerminated. Renaming either one means updating this
                    // line by hand.
                    case AntiMalwareRecord.Types.Result.FailedTerminated:
                        return L10N.Resources.AmResultFailedTerminate;
                    // This branch catches enum values with no case, such as a number cast to the
                    // enum that matches no listed member, and shows them as blank.
                    default:
                        return string.Empty;
                }
            }

            // This is reached only when the value was not a Result, for example null during
            // binding setup or a bound property of the wrong type.
            return string.Empty;
        }

        /// <summary>
        /// Display text cannot be turned back into an enum value, so any binding that writes from
        /// target to source will fail here.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A TwoWay or OneWayToSource binding that pushes a value back would raise this
            // exception.
            throw new NotSupportedException();
        }
    }
}
