/*
 * Check-in against a caller-supplied base URL; the null check runs only after the base constructor
 * has finished.
 */
namespace CalleZo.IxteTro.Scenario
{
    using System;

    public class ScenarioCheckIn : CheckInBase
    {
        public ScenarioCheckIn(Uri urlBase)
            : base("ScenarioCheckin", urlBase)
        {
            if (urlBase == null)
            {
                throw new ArgumentNullException(nameof(urlBase));
            }
        }
    }
}
