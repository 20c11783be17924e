/*
 * Translates the firewall rule that matched a record into localized text for display. The mapped
 * rules cover the High, Medium and Low levels, an exception, Opp, a default block, the Ids*
 * entries and Netvirus. Input that is not a Rule, or a Rule with no mapping, produces an empty
 * string, and the mapping is one-way.
 */
using System.Data;
using System.Globalization;
using System.Windows.Data;
using UiBridge;

namespace EvdeVia.Helpers
{
    /// <summary>
    /// The attribute only advertises source and target types to tooling and does not enforce them,
    /// because the pattern match below does.
    /// </summary>
    [ValueConversion(typeof(FirewallRecord.Types.Rule), typeof(string))]
    public class FWRuleToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null or any non-Rule value bypasses the switch and returns an empty string.
            if (value is FirewallRecord.Types.Rule fwRule)
            {
                // Each listed rule, including the eleven Ids* entries, has a dedicated resource. A
                // Rule value outside this list, such as a member added later, falls to the discard
                // arm and shows blank text instead of its member name. To label such a rule, add
                // both an arm here and a matching resource.
                return fwRule switch
                {
                    FirewallRecord.Types.Rule.High => L10N.Resources.FwRuleLevelHigh,
                    FirewallRecord.Types.Rule.Medium => L10N.Resources.FwRuleLevelMedium,
                    FirewallRecord.Types.Rule.Low => L10N.Resources.FwRuleLevelLow,
                    FirewallRecord.Types.Rule.Exception => L10N.Resources.FwRuleException,
                    FirewallRecord.Types.Rule.Opp => L10N.Resources.FwRuleOpp,
                    FirewallRecord.Types.Rule.DefaultBlock => L10N.Resources.FwRuleDefaultBlock,
                    FirewallRecord.Types.Rule.IdsTooBigFragment => L10N.Resources.FwRuleIdsTooBigFragment,
                    FirewallRecord.Types.Rule.IdsPingOfDeath => L10N.Resources.FwRuleIdsPingOfDeath,
                    FirewallRecord.Types.Rule.IdsConflictedArp => L10N.Resources.FwRuleIdsConflictedArp,
                    FirewallRecord.Types.Rule.IdsSynFlood => L10N.Resources.FwRuleIdsSynFlood,
                    FirewallRecord.Types.Rule.IdsOverlappingFragment => L10N.Resources.FwRuleIdsOverlappingFragment,
                    FirewallRecord.Types.Rule.IdsTearDrop => L10N.Resources.FwRuleIdsTearDrop,
                    FirewallRecord.Types.Rule.IdsTinyFragment => L10N.Resources.FwRuleIdsTinyFragment,
                    FirewallRecord.Types.Rule.IdsFragmentedIgmp => L10N.Resources.FwRuleIdsFragmentedIgmp,
                    FirewallRecord.Types.Rule.IdsLandAttack => L10N.Resources.FwRuleIdsLandAttack,
                    FirewallRecord.Types.Rule.IdsTraceroute => L10N.Resources.FwRuleIdsTraceroute,
                    FirewallRecord.Types.Rule.Netvirus => L10N.Resources.FwRuleNetvirus,
                    _ => string.Empty
                };
            }
            // The shared fallback for inputs of the wrong type keeps bound cells empty instead of
            // showing type names.
            return string.Empty;
        }
        /// <summary>
        /// The conversion is one-way only, so a two-way binding throws NotImplementedException.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }
}
