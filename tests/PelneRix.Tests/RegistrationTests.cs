/*
 * Registers the add-in assembly into a registry redirected to a new folder through
 * ADX_ADDIN_REGISTRY. It checks the stored friendly name and description and that the registered
 * entry loads as an AddinModule, then unregisters and expects no entry.
 */
using System;
using System.IO;
using AddinExpress.MSO;
using Xunit;

namespace PelneRix.Tests
{
    public class RegistrationTests
    {
        [Fact]
        public void RegisteringRecordsTheAddinForTheHostAndUnregisteringRemovesIt()
        {
            string registry = Path.Combine(TestEnvironment.Root, "registry-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("ADX_ADDIN_REGISTRY", registry);
            try
            {
                ADXAddinModule.RegisterAssembly(typeof(AddinModule).Assembly.Location);
                var registration = ADXAddinModule.GetRegistration(AddinModule.ADD_IN_NAME);
                Assert.Equal("Talvivio Reporter", registration["FriendlyName"]);
                Assert.Equal("PelneRix", registration["Description"]);
                Assert.IsType<AddinModule>(ADXAddinModule.LoadRegistered(AddinModule.ADD_IN_NAME));

                ADXAddinModule.RegisterAssembly(typeof(AddinModule).Assembly.Location, unregister: true);
                Assert.Null(ADXAddinModule.GetRegistration(AddinModule.ADD_IN_NAME));
            }
            finally
            {
                // Cleared in finally so later tests use the default registry.
                Environment.SetEnvironmentVariable("ADX_ADDIN_REGISTRY", null);
            }
        }
    }
}
