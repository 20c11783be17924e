using UiBridge;

namespace Utility.Models
{
    /// <summary>
    /// The anti-malware row of the policy page stands for the scan engine of one Tordeto agent and
    /// the modules that work with it. Each flag is null when the agent did not report its module.
    /// </summary>
    public class AMRelatedModuleStatus
    {
        // Fields, lower case: the policy page sets them in an object initializer.
        public bool? amEnabled;
        public bool? trendXEnabled;
        public bool? bmEnabled;
        public bool? ncieEnabled;

        private readonly AgentId _agentId;

        public AMRelatedModuleStatus(AgentId agentId)
        {
            _agentId = agentId;
        }

        /// <summary>
        /// NoData while the engine itself is not reported (the caller then keeps the row as it is).
        /// Otherwise Enabled when every reported module is on, Disabled when every one is off, and
        /// PartialEnabled for a mix. Modules not reported do not count; NCIE counts for the 32-bit
        /// agent only.
        /// </summary>
        public FeatureStatus GetAMStatus()
        {
            if (amEnabled == null)
            {
                return FeatureStatus.NoData;
            }

            var modules = new List<bool?> { amEnabled, trendXEnabled, bmEnabled };
            if (_agentId == AgentId.AgentIdTordeto32bit)
            {
                modules.Add(ncieEnabled);
            }
            var reported = modules.Where(enabled => enabled.HasValue).Select(enabled => enabled!.Value).ToList();

            if (reported.All(enabled => enabled))
            {
                return FeatureStatus.Enabled;
            }
            if (reported.All(enabled => !enabled))
            {
                return FeatureStatus.Disabled;
            }
            return FeatureStatus.PartialEnabled;
        }
    }
}
