/*
 * Holds callbacks in memory in a two-level map, from device key to connection ID to callback,
 * shared by every instance through a static field. Sub registers a callback, UnSub removes a
 * connection from every key, and Pub calls the callbacks for one key. Callbacks run synchronously
 * on the thread that calls Pub.
 */
using Zalvotia.Ics.Roller;
using Zalvotia.Ics.Roller.Records.Dtos;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Zalvotia.Ics.Roller
{
    /// <summary>
    /// sub-topic 主题-连接ID-订阅回调
    /// 处理连接，处理事件
    /// </summary>
    public class RealTimeEventBus
    {
        /// <summary>
        /// Outer key is the device identifier passed to Sub and Pub; inner key is the connection
        /// ID.
        /// </summary>
        static ConcurrentDictionary<string, ConcurrentDictionary<string, Action<List<CreateUpdateRollerRecordDto>>>> _cache = new ConcurrentDictionary<string, ConcurrentDictionary<string, Action<List<CreateUpdateRollerRecordDto>>>>();


        /// <summary>
        /// 取消订阅
        /// </summary>
        /// <param name="connectionId"></param>
        public void UnSub(string connectionId)
        {            
            // A connection may be subscribed under several keys, so every key is scanned; emptied
            // inner maps stay in the outer map.
            foreach (var item in _cache)
            {
                if (item.Value.ContainsKey(connectionId))
                {
                    try { 
                        item.Value.TryRemove(connectionId, out _);
                    }catch
                    {

                    }
                }
            }
        }

        /// <summary>
        /// 添加订阅
        /// </summary>
        /// <param name="imei"></param>
        /// <param name="connectionId"></param>
        public void Sub(string imei, string connectionId, Action<List<CreateUpdateRollerRecordDto>> callback)
        {
            // Creates an empty inner map the first time a key is seen, so Pub afterwards finds the
            // key even with no callbacks left.
            var item = _cache.GetOrAdd(imei, new ConcurrentDictionary<string, Action<List<CreateUpdateRollerRecordDto>>>());
            // A repeat Sub for the same connection and key keeps the first callback and ignores
            // the new one.
            if (!item.ContainsKey(connectionId))
            {
                try {
                    item.TryAdd(connectionId, callback);
                }
                catch
                {

                }
            }            
        }

        /// <summary>
        /// 事件发布
        /// </summary>
        /// <param name="imei"></param>
        /// <param name="data"></param>
        public void Pub(string imei, List<CreateUpdateRollerRecordDto> data)
        {                        
            if(_cache.TryGetValue(imei,out var item))
            {
                foreach (var a in item)
                {
                    // Null callbacks are removed while looping, which ConcurrentDictionary
                    // enumeration tolerates.
                    if (a.Value == null)
                    {
                        try
                        {
                            item.TryRemove(a.Key, out _);
                            continue;
                        }
                        catch
                        {
                            continue;
                        }
                    }
                    // If a callback throws, the exception leaves Pub and the remaining callbacks
                    // for this call are skipped.
                    a.Value.Invoke(data);
                }
            }            
        }

    }
}
