/*
 * Runs as a Quartz job. It takes the entities manager and the POS controller from the merged data
 * map and lists the queued external requests in one transaction. It then handles each one in its
 * own scoped transaction. Process loads the request again by id and skips it if its status has
 * changed since the listing. A failure is logged, the request is marked Failed with the exception
 * message, and the loop goes on to the next request. A static lock keeps two runs in this process
 * from interleaving.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Card.Common;
using Brarovo.Card.Domain.BO;
using log4net;
using Quartz;

namespace Brarovo.Card.Presentation.Controller
{
    /// <summary>
    /// Processes the queued external requests that tills uploaded, oldest first: a processed one runs
    /// its service through the POS controller, an aborted one aborts the request of its related
    /// external request. With ids in the data map only those are taken.
    /// </summary>
    public class OfflineProcessingJob : IJob
    {
        public const string EntitiesManagerKey = "ENTITIES_MANAGER";
        public const string PosControllerKey = "POS_CONTROLLER";

        private static readonly ILog Log = LogManager.GetLogger(typeof(OfflineProcessingJob));
        private static readonly object RunLock = new object();

        public void Execute(JobExecutionContext context)
        {
            var entitiesManager = (EntitiesManager)context.MergedJobDataMap[EntitiesManagerKey];
            var posController = (POSController)context.MergedJobDataMap[PosControllerKey];
            // The optional filter is text in the form made by Util.IdsToString. When the map gives
            // null, every queued request is taken.
            string ids = context.MergedJobDataMap.GetString(MainServerController.ExternalRequestsCode);
            ICollection<Guid> only = ids == null ? null : Util.StringToIds(ids);

            // Runs do not overlap: each would take the same queued requests.
            lock (RunLock)
            {
                IList<ExternalServiceRequest> queued = null;
                // ToList runs the query while the transaction is still open, so the loop below
                // works on plain objects after it ends.
                entitiesManager.RunTransacted(() => queued = entitiesManager.Query<ExternalServiceRequest>()
                    .Where(r => r.Status == ExternalServiceRequestStatus.Queued)
                    .OrderBy(r => r.Date)
                    .ToList());
                foreach (var request in queued.Where(r => only == null || only.Contains(r.Id)))
                {
                    try
                    {
                        // Only the id crosses into the scoped transaction; Process loads its own
                        // copy of the request there.
                        entitiesManager.RunTransactedScoped(() => Process(entitiesManager, posController, request.Id));
                    }
                    catch (Exception e)
                    {
                        Log.Warn("External request " + request.Id + " failed", e);
                        // The Failed mark goes on the object from the listing query and is saved
                        // in a new scope of its own.
                        request.Status = ExternalServiceRequestStatus.Failed;
                        request.ErrorText = e.Message;
                        entitiesManager.RunTransactedScoped(() => entitiesManager.SaveOrUpdate(request));
                    }
                }
            }
        }

        private static void Process(EntitiesManager entitiesManager, POSController posController, Guid id)
        {
            var request = entitiesManager.GetById<ExternalServiceRequest>(id);
            // Because the status was moved on since the listing, a second pass over the same id
            // does nothing.
            if (request.Status != ExternalServiceRequestStatus.Queued)
            {
                return;
            }
            if (request.ServiceRequestStatus == ServiceRequestStatus.ABORTED)
            {
                // An abort needs the related request to be already processed and to carry its
                // service request id. Otherwise the exception below marks this request Failed.
                var related = entitiesManager.GetById<ExternalServiceRequest>(request.RelatedExternalRequest ?? Guid.Empty);
                if (related == null || related.ServiceRequestId == null)
                {
                    throw new InvalidOperationException("Related request " + request.RelatedExternalRequest + " is not processed");
                }
                posController.AbortRequest(related.ServiceRequestId.Value, null);
            }
            else
            {
                // The response's request id is stored on the request, and it is what a later abort
                // of this request reads as related.ServiceRequestId.
                ServiceResponse response = posController.ProcessService(request.ClientRequestId,
                    entitiesManager.GetById<Service>(request.ServiceId),
                    entitiesManager.GetById<Accountable>(request.SourceId),
                    entitiesManager.GetById<Accountable>(request.DestinationId),
                    request.Value, null);
                request.ServiceRequestId = response.RequestId;
            }
            // Processed and the time are set only after the service or abort call returns, so a
            // throw leaves the status to the catch in Execute.
            request.Status = ExternalServiceRequestStatus.Processed;
            request.ProcessingTime = DateTime.Now;
            entitiesManager.SaveOrUpdate(request);
        }
    }
}
