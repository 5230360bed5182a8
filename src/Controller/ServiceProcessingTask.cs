/*
 * Pairs a domain service with the service request it belongs to. Equality and hashing use only
 * Service, so two tasks for the same service compare equal and hash alike whatever their
 * ParentRequest.
 */
using Brarovo.Card.Domain.BO;
using log4net;
using System;
using Brarovo.Card.Domain.BO.Events;
using Brarovo.Card.Domain.BO.Tx;
using Brarovo.Card.Domain.DAL;
using Brarovo.Card.Domain.Exceptions;
using DomainEventType = Brarovo.Card.Domain.BO.Events.EventType;
using PresentationEventType = Brarovo.Card.Presentation.DTO.EventType;

namespace Brarovo.Card.Presentation.Controller
{
    internal class ServiceProcessingTask
    {
        public virtual Domain.BO.Service Service { get; set; }

        public virtual Domain.BO.ServiceRequest ParentRequest { get; set; }

        public override bool Equals(object obj)
        {
            // A null or non-task argument is unequal; two tasks whose Service is null are equal,
            // matching the hash of 0 below.
            if(!(obj is ServiceProcessingTask))
                { return false; }

            var serviceTask = (ServiceProcessingTask)obj;

            return Service == null ? serviceTask.Service == null : Service.Equals(serviceTask.Service);
        }

        public override int GetHashCode()
        {
            return Service == null ? 0 : Service.GetHashCode();
        }
    }
}
