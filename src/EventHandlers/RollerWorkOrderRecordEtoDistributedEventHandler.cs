/*
 * Relays each RollerWorkOrderRecordEto from the distributed event bus to RollerHub clients, unless
 * the record is stale. A fresh record goes to two groups: one named after its work order Id,
 * joined through RollerHub.RegisterWorkOrderId, and one named after its device number, joined
 * through RollerHub.Register.
 */
using System.Threading.Tasks;
using Zalvotia.Ics.Roller.Records.Etos;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Logging;
using Volo.Abp.DependencyInjection;
using Volo.Abp.EventBus.Distributed;

namespace Zalvotia.Ics.Roller.EventHandlers;

public class RollerWorkOrderRecordEtoDistributedEventHandler : IDistributedEventHandler<RollerWorkOrderRecordEto>,
    ITransientDependency
{
    private readonly IHubContext<RollerHub> _hubContext;
    private readonly ILogger<RollerWorkOrderRecordEtoDistributedEventHandler> _logger;

    public RollerWorkOrderRecordEtoDistributedEventHandler(IHubContext<RollerHub> hubContext,
        ILogger<RollerWorkOrderRecordEtoDistributedEventHandler> logger)
    {
        _hubContext = hubContext;
        _logger = logger;
    }

    public Task HandleEventAsync(RollerWorkOrderRecordEto eventData)
    {
        //超过5秒的记录不推送
        if (eventData.ServerTime.AddSeconds(5) <= System.DateTime.Now)
        {
            return Task.CompletedTask;
        }
        else
        {
            //向当前工单组推送工单日志新的车轮信息
            var workOrderSend = _hubContext.Clients.Group(eventData.WorkOrderId.ToString()).SendAsync("ReceiveRollerWorkOrderRecord", eventData);

            //向当前Rfid-Imei 组推送采集到的RFID车轮信息
            var deviceSend = _hubContext.Clients.Group(eventData.DeviceNo).SendAsync("ReceiveRollerRecord", eventData);
            return Task.WhenAll(workOrderSend, deviceSend);
        }
    }
}
