/*
 * Callback contract told when a service request, with its context, either finishes processing or
 * is aborted.
 */
using System.ServiceModel;
using Brarovo.Card.Domain.BO;

namespace Brarovo.Card.Presentation.Controller
{
    public interface IPOSListener
    {
        void ServiceProcessed(ServiceRequest request, ServiceRequestContext context);
        void ServiceAborted(ServiceRequest request, ServiceRequestContext context);
    }
}
