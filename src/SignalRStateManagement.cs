/*
 * Keeps per-user heartbeat times and subscribed IMEIs in static dictionaries, so every instance
 * sees the same data.
 */
using System;
using System.Collections.Concurrent;

namespace Zalvotia.Ics.Roller;

/// <summary>
/// Hub 的SignalR连接状态管理。
/// </summary>
public class SignalRStateManagement
{
    /// <summary>
    /// 根据用户Id客户端心跳
    /// </summary>
    static ConcurrentDictionary<Guid, DateTime> _cache = new ConcurrentDictionary<Guid, DateTime>();

    /// <summary>
    /// 根据用户Id缓存订阅的Imei
    /// </summary>
    static ConcurrentDictionary<Guid, string[]> _userImeiCache = new ConcurrentDictionary<Guid, string[]>();

    public bool CheckUser(Guid userId)
    {
        var result = _cache.TryGetValue(userId, out DateTime datetime);
        // A user counts as alive only within 10 seconds of the last Heartbeat. For example, a beat
        // at 10:00:00 counts until just before 10:00:10.
        return result && datetime.AddSeconds(10) > DateTime.Now;
    }

    public void Heartbeat(Guid userId)
    {
        var nowTime = DateTime.Now;
        _cache.AddOrUpdate(userId, nowTime, (updateUserId, updateTime) => { return nowTime; });
    }

    public void Register(Guid userId, string[] imeis)
    {
        // A repeat registration replaces the stored IMEI array.
        _userImeiCache.AddOrUpdate(userId, imeis, (updateUserId, updateImeis) => { return imeis; });
    }
}
