/*
 * Checks the organization calls of the management service, once through a WCF channel to the
 * opened host and once directly on the fixture's service, and expects a fault for a blank name
 * both ways.
 */
using System;
using System.Linq;
using System.ServiceModel;
using Brarovo.Card.Presentation.DTO;
using Brarovo.Card.Presentation.Interface;
using Xunit;

namespace Brarovo.Card.Tests
{
    [Collection("server")]
    public class HostTests
    {
        private readonly ServerFixture fixture;

        public HostTests(ServerFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void AddedOrganizationIsReadBackThroughTheManagementEndpoint()
        {
            // Opens the host, and the channel then reaches the endpoint at the base address plus
            // "management".
            fixture.Server.Open();
            var factory = new ChannelFactory<IManagementService>(new BasicHttpBinding(),
                fixture.Server.BaseAddress + "management");
            IManagementService client = factory.CreateChannel();
            try
            {
                // The Cyrillic name checks that non-ASCII text comes back unchanged over
                // BasicHttpBinding.
                client.AddOrganization(new Organization { Name = "Кафе у моста", ExternalId = "HOST-ORG" });

                Assert.Contains(client.GetOrganizations(), o => o.ExternalId == "HOST-ORG" && o.Name == "Кафе у моста");
                Assert.Contains(client.GetAllOrganizationsLight(), o => o.ExternalId == "HOST-ORG");
                // A one-space name is refused, and "Name" is expected in the fault's reason or
                // message.
                var fault = Assert.ThrowsAny<FaultException>(() => client.AddOrganization(new Organization { Name = " " }));
                Assert.Contains("Name", fault.Reason.ToString() + fault.Message);
            }
            finally
            {
                // Abort runs in finally, so the factory and its channel are torn down even when an
                // assertion fails.
                factory.Abort();
            }
        }

        [Fact]
        public void OrganizationWithEmptyNameIsRefusedWithAFault()
        {
            var fault = Assert.ThrowsAny<FaultException>(() => fixture.Service.AddOrganization(new Organization { Name = "" }));

            Assert.NotEmpty(fault.Reason.ToString());
            // The refused organization is expected not to have been stored.
            Assert.DoesNotContain(fixture.Service.GetOrganizations(), o => string.IsNullOrEmpty(o.Name));
        }
    }
}
