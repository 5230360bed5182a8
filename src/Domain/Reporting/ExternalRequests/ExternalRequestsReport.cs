using System;
using System.Collections.Generic;
using Brarovo.Card.Domain.BO;

namespace Brarovo.Card.Domain.Reporting.ExternalRequests
{
    public class ExternalRequestsReport
    {
        public DateTime DateFrom { get; set; }

        public DateTime DateTo { get; set; }

        public List<ExternalServiceRequest> Items { get; set; }
    }
}
