/*
 * Runs a till-type server in its own fixture and collection. It checks that a till operation and
 * its abort are stored as a linked pair of external requests, made by this server, for the card.
 */
using System;
using System.Linq;
using Brarovo.Card.Domain.BO;
using Brarovo.Card.Presentation.DTO;
using Xunit;
using ServiceRequestStatus = Brarovo.Card.Domain.BO.ServiceRequestStatus;

namespace Brarovo.Card.Tests
{
    /// <summary>
    /// Same as ServerFixture but started with ServerType.POS.
    /// </summary>
    public class PosServerFixture : ServerFixture
    {
        public PosServerFixture()
            : base(ServerType.POS)
        {
        }
    }

    /// <summary>
    /// A separate collection, so the till server fixture is not shared with the main server tests.
    /// </summary>
    [CollectionDefinition("pos-server")]
    public class PosServerCollection : ICollectionFixture<PosServerFixture>
    {
    }

    [Collection("pos-server")]
    public class PosServerTests
    {
        private readonly PosServerFixture fixture;
        private readonly TestData data;

        public PosServerTests(PosServerFixture fixture)
        {
            this.fixture = fixture;
            data = new TestData(fixture.Service);
        }

        [Fact]
        public void TillOperationsAreKeptAsExternalRequestsForTheMainServer()
        {
            data.Service.CreateAccessor(new Presentation.DTO.CardAccessor { ExternalId = "POS" + data.Code, Number = "P" + data.Code, GroupId = data.Group.Id, Activity = Presentation.DTO.ActivityStatus.ACTIVE });
            var card = data.Service.GetAccessor("POS" + data.Code);
            var id = Guid.NewGuid();

            data.Service.ExecuteTransactional(id, data.Organization, card, data.TopUp.ExternalId, 40);
            data.Service.Abort(card, id);

            var manager = fixture.Server.EntitiesManager;
            var stored = manager.GetAll<Domain.BO.ExternalServiceRequest>().Where(r => r.ClientRequestId == id).ToList();
            var processed = stored.Single(r => r.ServiceRequestStatus == ServiceRequestStatus.PROCESSED);
            var aborted = stored.Single(r => r.ServiceRequestStatus == ServiceRequestStatus.ABORTED);
            // The ABORTED request points at the PROCESSED one, which carries this server's
            // InstanceId and the card as its destination.
            Assert.Equal(processed.Id, aborted.RelatedExternalRequest);
            Assert.Equal(manager.InstanceId, processed.ExternalServerId);
            Assert.Equal(card.Id, processed.DestinationId);
        }
    }
}
