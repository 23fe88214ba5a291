/*
 * Pushes roller records to clients subscribed by work order or by device IMEI, and tracks each
 * connection's subscriptions so they can be undone. Register and RegisterWorkOrderId join SignalR
 * groups and record the group names in static dictionaries keyed by connection Id.
 * ClearConnectionImeisAsync, UnRegister and OnDisconnectedAsync read those dictionaries to leave
 * the groups again. Register also subscribes the caller on the RealTimeEventBus and stores its
 * IMEIs per user in SignalRStateManagement, which Heartbeat also updates.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR;
using Volo.Abp.AspNetCore.SignalR;

namespace Zalvotia.Ics.Roller;

/// <summary>
/// 后台从RFID门到修前库房的SignalR交互对象
/// </summary>
public class RollerHub : AbpHub
{
    /// <summary>
    /// 移除连接后清除缓存
    /// </summary>
    /// <param name="exception"></param>
    /// <returns></returns>
    public override async Task OnDisconnectedAsync(Exception exception)
    {
        var connectionId = Context.ConnectionId;
        await base.OnDisconnectedAsync(exception);
        if (_dicConnectionIdGroupName.ContainsKey(connectionId))
        {
            var groupName = _dicConnectionIdGroupName[connectionId];
            await Groups.RemoveFromGroupAsync(connectionId, groupName);
        }

        // This runs before the IMEI entry is removed because it needs that entry to know which
        // groups to leave.
        await ClearConnectionImeisAsync(connectionId);
        _dicConnectionIdGroupName.TryRemove(connectionId, out _);
        _dicConnectionImeis.TryRemove(connectionId, out _);
    }

    /// <summary>
    /// 消息发送-点对点
    /// </summary>
    /// <param name="targetUserId">目标用户Id</param>
    /// <param name="message"></param>
    /// <returns></returns>
    public async Task SendMessage(string targetUserId, string message)
    {
        var sendMsg = "这里是RollerHub：" + CurrentUser.UserName + ":" + message;
        await Clients.User(targetUserId).SendAsync("ReceiveMessage", sendMsg);
    }

    /// <summary>
    /// 客户端心跳
    /// </summary>
    /// <returns></returns>
    public Task Heartbeat(string imei)
    {
        if (CurrentUser.Id.HasValue)
        {
            _stateManagement.Heartbeat(CurrentUser.Id.Value);
        }
        return Task.CompletedTask;
    }

    /// <summary>
    /// 订阅指定Imei的程序事件
    /// </summary>
    /// <param name="imeis"></param>
    public async Task Register(string[] imeis)
    {
        //1、后台缓存当前连接订阅了哪些IMEI的消息通知
        //2、后台缓存当前连接订阅了哪些IMEI在哪个连接
        var connectionId = Context.ConnectionId;
        // Clearing the previous subscription first makes a second call replace rather than add.
        // For example, Register([A,B]) then Register([C]) leaves groups A and B and joins only C.
        await ClearConnectionImeisAsync(connectionId);
        var caller = Clients.Caller;
        foreach (var imei in imeis)
        {
            //加入Imei群组
            await Groups.AddToGroupAsync(connectionId, imei);
            _eventBus.Sub(imei, connectionId, data => caller.SendAsync("ReceiveRollerRecord", data));
        }

        // The stored array is the one passed in, and a later call overwrites it whole.
        _dicConnectionImeis.AddOrUpdate(connectionId, imeis, (k, oldVal) => { return imeis; });
        if (CurrentUser.Id.HasValue)
        {
            _stateManagement.Register(CurrentUser.Id.Value, imeis);
        }
    }

    /// <summary>
    /// 取消订阅指定Imei的程序事件
    /// </summary>
    public async Task UnRegister()
    {
        await ClearConnectionImeisAsync(Context.ConnectionId);
        _dicConnectionImeis.TryRemove(Context.ConnectionId, out _);
    }

    /// <summary>
    /// SignalR连接在请求网络时携带的工单Id
    /// </summary>
    /// <returns></returns>
    public async Task RegisterWorkOrderId(Guid workorderId)
    {
        var connectionId = Context.ConnectionId;
        // A connection stays in at most one work-order group: the old group is left before the new
        // one is joined, and the indexer overwrites the stored name.
        if (_dicConnectionIdGroupName.ContainsKey(connectionId))
        {
            var groupName = _dicConnectionIdGroupName[connectionId];
            await Groups.RemoveFromGroupAsync(connectionId, groupName);
        }

        await Groups.AddToGroupAsync(connectionId, workorderId.ToString());
        _dicConnectionIdGroupName[connectionId] = workorderId.ToString();
    }

    /// <summary>
    /// 清除连接缓存的Imei
    /// </summary>
    /// <param name="connectionId"></param>
    /// <returns></returns>
    private async Task ClearConnectionImeisAsync(string connectionId)
    {
        // This unsubscribes from the event bus even when no IMEIs were recorded for the
        // connection.
        _eventBus.UnSub(connectionId);
        if (_dicConnectionImeis.TryGetValue(connectionId, out string[] imeis))
        {
            foreach (var imei in imeis)
            {
                //移出Imei群组
                await Groups.RemoveFromGroupAsync(connectionId, imei);
            }
        }
    }

    private readonly RealTimeEventBus _eventBus = new();

    private readonly SignalRStateManagement _stateManagement = new();

    /// <summary>
    /// These dictionaries are static so the mappings outlive the hub instance, which SignalR
    /// creates per call. This one maps a connection Id to its work-order group name.
    /// </summary>
    private static ConcurrentDictionary<string, string> _dicConnectionIdGroupName = new();
    
    /// <summary>
    /// 连接Id-收到的Imeis字符串数组
    /// </summary>
    private static ConcurrentDictionary<string, string[]> _dicConnectionImeis = new();
}
