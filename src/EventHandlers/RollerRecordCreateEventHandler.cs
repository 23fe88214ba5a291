/*
 * Forwards roller records arriving on the distributed event bus to real-time subscribers of the
 * record's device. It keeps only recent data, forwards each whole batch under its first record's
 * DeviceNo, and completes synchronously.
 */
using Zalvotia.Ics.Roller.Records;
using Zalvotia.Ics.Roller.Records.Dtos;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.AspNetCore.SignalR;
using Volo.Abp.DependencyInjection;
using Volo.Abp.EventBus;
using Volo.Abp.EventBus.Distributed;
using Microsoft.Extensions.Logging;

namespace Zalvotia.Ics.Roller.EventHandlers
{
    public class RollerRecordCreateEventHandler : IDistributedEventHandler<RollerRecordCreateEto>, ITransientDependency
    {

        private readonly RealTimeEventBus _eventBus;
        private readonly ILogger<RollerRecordCreateEventHandler> _logger;
        public RollerRecordCreateEventHandler(ILogger<RollerRecordCreateEventHandler> logger)
        {
            // RealTimeEventBus keeps its subscriptions in a static dictionary, so this new
            // instance still reaches callbacks registered through any other instance.
            _eventBus = new RealTimeEventBus();
            _logger = logger;
        }
        public Task HandleEventAsync(RollerRecordCreateEto eventData)
        {
            // Null or empty batches are ignored, because the first record supplies both the
            // freshness check and the topic.
            if (eventData.Data != null && eventData.Data.Count > 0)
            {
                //判斷從安全距離内收到的數據
                if (eventData.Data[0].RecordTime.AddSeconds(5) > DateTime.Now)
                {
                    // Only the first record's RecordTime is tested: recorded at 10:00:00 and
                    // handled at 10:00:04 it passes, but handled at 10:00:06 the whole batch is
                    // dropped without logging.
                    _logger.LogInformation("RollerRecordCreateEventHandler {0}", eventData.Data.Count);
                    CreateUpdateRollerRecordDto firstRecord = eventData.Data.First();
                    //推送消息
                    _eventBus.Pub(firstRecord.DeviceNo, eventData.Data);
                    _logger.LogInformation("_eventBus.Pub {0}", firstRecord.DeviceNo);
                }
            }
            return Task.CompletedTask;
        }
    }
}
