using System;
using log4net;
using Brarovo.Card.Domain.BO;
using Brarovo.Card.Domain.DAL;
using Brarovo.Card.Domain.Exceptions;

namespace Brarovo.Card.Presentation.Controller {
  /// <summary>
  /// Интерфейс, через который сервер POS получает уведомления об изменениях состояния сессий
  /// </summary>
  public class POSServerListener : IPOSListener {
    private static readonly ILog LOG = LogManager.GetLogger(typeof(POSServerListener));

    protected EntitiesManager EntitiesManager {
      get;
      set;
    }

    #region Implementation of IPOSListener

    public void ServiceProcessed(ServiceRequest request, ServiceRequestContext context) {
      SaveContextRequestAsExternal(request);
    }

    public void ServiceAborted(ServiceRequest request, ServiceRequestContext context) {
      SaveContextRequestAsExternal(request);
    }

    #endregion

    protected virtual void SaveContextRequestAsExternal(ServiceRequest request) {
      if (request.IsAutomatic || request.ParentRequest != null) {
        LOG.DebugFormat("Automatic service {0} was processed. No export required.", request.Service.ExternalId);
        return;
      }

      var externalRequest = new ExternalServiceRequest(request) {
                                                                  ExternalServerId = EntitiesManager.InstanceId
                                                                };

      if (externalRequest.ServiceRequestStatus == ServiceRequestStatus.ABORTED) {
        var repository = (IExternalServiceRequestRepository)EntitiesManager.GetRepository<ExternalServiceRequest>();
        ExternalServiceRequest relatedRequest = repository.GetByRequestId(request.Id);
        if (relatedRequest == null) {
          throw new BusinessProcessException("Cannot abort operation. Related request is not found",
            "Невозможно отменить операцию. Операция не найдена.");
        }
        externalRequest.RelatedExternalRequest = relatedRequest.Id;
        externalRequest.ProcessingTime = DateTime.Now;
      }

      // НЕ убирать сохранение с этой стороны. Так мы сможем в дальнейшем выяснить,
      // Какая карта и над кем произвела какую операцию.
      // Эти данные могут иметь значение для нас при разборе инцидентов.
      externalRequest.ProcessingRevision = EntitiesManager.ImportedRevision;
      externalRequest.SaveOrUpdate();
    }
  }
}
