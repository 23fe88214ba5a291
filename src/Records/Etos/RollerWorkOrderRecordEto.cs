/*
 * Event for one roller record of a work order, published on the distributed event bus.
 */
using System;

namespace Zalvotia.Ics.Roller.Records.Etos;

/// <summary>
/// 工单日志新的车轮记录事件
/// </summary>
public class RollerWorkOrderRecordEto
{
    public Guid WorkOrderId { get; set; }

    public string DeviceNo { get; set; }

    public DateTime ServerTime { get; set; }
}
