/*
 * Maps a security-threat identifier string to a display label for a WPF binding. Several
 * identifiers collapse onto one label: for example, "OSCE-Global" and "OSCE-User" both give
 * "Blocked Program". Some identifiers are reworded, many map to themselves, and any unlisted
 * string is returned unchanged. The labels are literal English strings, so culture has no effect.
 * A non-string value gives an empty string, and ConvertBack throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace EvdeVia.Helpers
{
    /// <summary>
    /// The attribute only declares string-to-string for tools. Convert still tests the value's type
    /// at runtime.
    /// </summary>
    [ValueConversion(typeof(string), typeof(string))]
    public class AMSecurityThreatToStringConverter : IValueConverter
    {
        /// <summary>
        /// The parameter, targetType and culture arguments are unused. The result depends only on
        /// the exact text of value.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null and any non-string value skip to the empty-string return at the end.
            if (value is string secThreat)
            {
                // A C# switch on a string uses exact, case-sensitive equality, so "osce-global" or
                // a value with trailing spaces matches no case and is returned raw by default.
                switch (secThreat)
                {
                    case "OSCE-Global":
                        return "Blocked Program";
                    case "OSCE-User":
                        return "Blocked Program";
                    case "Threat-Detection":
                        return "Malware Behavior Blocking";
                    case "NON_POLICY_JUST_MEERKAT":
                        return "Newly Encountered Program";
                    // Both NON_POLICY_JUST_ADC and NON_POLICY_JUST_REMOTE_RANSOM display as
                    // "Unauthorized File Encryption".
                    case "NON_POLICY_JUST_ADC":
                        return "Unauthorized File Encryption";
                    case "NON_POLICY_JUST_REMOTE_RANSOM":
                        return "Unauthorized File Encryption";
                    case "OSCE-Default":
                        return "File modification";
                    case "Exploit-Detection":
                        return "Compromised executable file";
                    case "Census-Reputation":
                        return "Rapid Proliferation";
                    // From here the identity cases return their input unchanged, which is exactly
                    // what default does. Removing them would not change any output.
                    case "Duplicated System File":
                        return "Duplicated System File";
                    case "Hosts File Modification":
                        return "Hosts File Modification";
                    case "Suspicious Behavior":
                        return "Suspicious Behavior";
                    case "New Internet Explorer Plugin":
                        return "New Internet Explorer Plugin";
                    case "Internet Explorer Setting Modification":
                        return "Internet Explorer Setting Modification";
                    case "Security Policy Modification":
                        return "Security Policy Modification";
                    case "Program Library Injection":
                        return "Program Library Injection";
                    case "Shell Modification":
                        return "Shell Modification";
                    case "New Service":
                        return "New Service";
                    case "System File Modification":
                        return "System File Modification";
                    case "Firewall Policy Modification":
                        return "Firewall Policy Modification";
                    case "System Process Modification":
                        return "System Process Modification";
                    case "New Startup Program":
                        return "New Startup Program";
                    // "Restriction policy" is one of the few plain-text identifiers whose label is
                    // extended rather than copied.
                    case "Restriction policy":
                        return "Restriction policy for ransomware";
                    // "Ransomware" and "Associated Process" both produce the same combined label.
                    case "Ransomware":
                        return "Ransomware: Associated Process";
                    case "Associated Process":
                        return "Ransomware: Associated Process";
                    // Object-Group-1 through Object-Group-5 each map to a fileless-attack label.
                    // Any other number, for example "Object-Group-6", falls to default and is
                    // shown as is.
                    case "Object-Group-1":
                        return "Fileless attack (Run Key exploit)";
                    case "Object-Group-2":
                        return "Fileless attack (Scheduled task exploit)";
                    case "Object-Group-3":
                        return "Fileless attack (WMI exploit)";
                    case "Object-Group-4":
                        return "Fileless attack (BitsAdmin exploit)";
                    case "Object-Group-5":
                        return "Fileless attack (Script exploit)";
                    case "Self-Protection":
                        return "Self-Protection";
                    // Passing unknown identifiers through keeps new or unexpected threat names
                    // visible rather than blank.
                    default:
                        return secThreat;
                }
            }

            // Unlike the default case, this returns empty text, because there is no string to fall
            // back on.
            return string.Empty;
        }

        /// <summary>
        /// Labels cannot be mapped back to unique identifiers, since several identifiers share a
        /// label, so reverse conversion is not supported.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
