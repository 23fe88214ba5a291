/*
 * Exposes a POST endpoint that pushes one posted record straight to real-time subscribers of its
 * DeviceNo, skipping the event bus and the handler's freshness check.
 */
using Zalvotia.Ics.Roller.Records.Dtos;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Zalvotia.Ics.Roller
{
    [Route("api/roller/signalr/test")]
    public class TestController: RollerSignalRController
    {
        RealTimeEventBus _eventBus = new RealTimeEventBus();
        [HttpPost]
        public async Task PostAsync([FromBody] CreateUpdateRollerRecordDto input)
        {
            // The record is wrapped in a one-item list to match the callback signature.
            List<CreateUpdateRollerRecordDto> data = new List<CreateUpdateRollerRecordDto>() { input };
            //推送消息
            _eventBus.Pub(input.DeviceNo, data);
            await Task.CompletedTask;
        }
    }
}
