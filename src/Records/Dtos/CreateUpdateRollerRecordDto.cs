using System;

namespace Zalvotia.Ics.Roller.Records.Dtos;

/// <summary>
/// RFID门采集到的车轮记录
/// </summary>
public class CreateUpdateRollerRecordDto
{
    /// <summary>
    /// 设备号(Imei)
    /// </summary>
    public string DeviceNo { get; set; }

    /// <summary>
    /// 采集时间
    /// </summary>
    public DateTime RecordTime { get; set; }
}
