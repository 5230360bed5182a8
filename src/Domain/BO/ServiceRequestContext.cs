using System;
using System.Collections.Generic;

namespace Brarovo.Card.Domain.BO
{
    /// <summary>
    /// What the service being run on this thread left behind: its request and the additional services to run after it.
    /// </summary>
    public class ServiceRequestContext
    {
        [ThreadStatic]
        private static ServiceRequestContext instance;

        private ServiceRequestContext()
        {
            AdditionalServices = new List<Service>();
        }

        /// <summary>The context of the current thread.</summary>
        public static ServiceRequestContext Instance
        {
            get { return instance ?? (instance = new ServiceRequestContext()); }
        }

        public ServiceRequest ServiceRequest { get; set; }

        public IList<Service> AdditionalServices { get; set; }

        /// <summary>Forgets the last service's request and additional services.</summary>
        public void ClearServiceInfo()
        {
            ServiceRequest = null;
            AdditionalServices = new List<Service>();
        }

        /// <summary>Forgets everything the context holds (at the end of a processing).</summary>
        public void Clear()
        {
            ClearServiceInfo();
        }
    }
}
