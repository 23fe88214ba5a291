/*
 * Event carrying a batch of roller records, published on the distributed event bus.
 */
using System.Collections.Generic;
using Zalvotia.Ics.Roller.Records.Dtos;

namespace Zalvotia.Ics.Roller.Records;

/// <summary>
/// 车轮记录创建事件
/// </summary>
public class RollerRecordCreateEto
{
    public List<CreateUpdateRollerRecordDto> Data { get; set; }
}
