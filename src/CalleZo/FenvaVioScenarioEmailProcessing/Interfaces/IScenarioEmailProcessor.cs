namespace CalleZo.FenvaVioScenarioEmailProcessing.Interfaces
{
    /// <summary>
    /// Reports the current item as a training-scenario email when it is one.
    /// </summary>
    public interface IScenarioEmailProcessor
    {
        /// <returns>true when the item was handled as a scenario email.</returns>
        bool ProcessAsPossibleScenarioEmail();
    }
}
