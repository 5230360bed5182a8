/*
 * Lets WCF create CardService objects through a supplied factory rather than a parameterless
 * constructor. When the object is added as a service behavior, ApplyDispatchBehavior installs it
 * as the instance provider on each endpoint. From then on, WCF calls GetInstance whenever it needs
 * a service instance.
 */
using System;
using System.Collections.ObjectModel;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Brarovo.Card.Presentation.Host
{
    /// <summary>Hands each new CardService instance its controllers.</summary>
    public class CardServiceInstanceProvider : IInstanceProvider, IServiceBehavior
    {
        private readonly Func<CardService> factory;

        public CardServiceInstanceProvider(Func<CardService> factory)
        {
            this.factory = factory;
        }

        public object GetInstance(InstanceContext instanceContext)
        {
            return factory();
        }

        public object GetInstance(InstanceContext instanceContext, Message message)
        {
            return factory();
        }

        /// <summary>
        /// Nothing is disposed or handed back to the factory, so a released instance is simply left
        /// to the garbage collector.
        /// </summary>
        public void ReleaseInstance(InstanceContext instanceContext, object instance)
        {
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            foreach (ChannelDispatcher channelDispatcher in serviceHostBase.ChannelDispatchers)
            {
                foreach (EndpointDispatcher endpoint in channelDispatcher.Endpoints)
                {
                    // WCF applies dispatch behaviors while the host opens, so this replaces the
                    // default provider before any message arrives.
                    endpoint.DispatchRuntime.InstanceProvider = this;
                }
            }
        }

        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase,
                                         Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }
    }
}
