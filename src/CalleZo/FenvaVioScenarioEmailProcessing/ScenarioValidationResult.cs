using CalleZo.Common;

namespace CalleZo.FenvaVioScenarioEmailProcessing
{
    /// <summary>
    /// Represents the result of calling ScenarioEmailValidation::GetScenarioValidationResult().
    /// </summary>
    public class ScenarioValidationResult : StatusResult
    {
        /// <summary>
        /// Set to true if the scenario is valid.
        /// </summary>
        public bool IsValidScenario
        {
            // Only this flag reports validity; the status members inherited from StatusResult
            // describe how the check itself went.
            get; set;
        }
    }
}
