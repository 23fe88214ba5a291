/*
 * Runs the program on a real Kestrel port and checks the roller hub through SignalR clients, the
 * in-process event bus and one HTTP endpoint. One RollerApp serves every test in the class, so
 * each test uses its own device numbers and new work-order ids. Pushes queue per connection and
 * are read in arrival order. A test that expects an event to be dropped publishes it before one
 * that is pushed, then checks that what it reads comes from the later one.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.EventBus.Distributed;
using Xunit;
using Zalvotia.Ics.Roller.Records;
using Zalvotia.Ics.Roller.Records.Dtos;
using Zalvotia.Ics.Roller.Records.Etos;

namespace Zalvotia.Ics.Roller.Tests;

public class RollerApp : WebApplicationFactory<Program>
{
    public RollerApp()
    {
        // Port 0 lets the OS pick a free port, and StartServer runs the host before any test uses
        // the fixture.
        UseKestrel(0);
        StartServer();
    }

    public IDistributedEventBus EventBus => Services.GetRequiredService<IDistributedEventBus>();

    /// <summary>A started hub connection that queues what the hub sends it.</summary>
    public async Task<(HubConnection Hub, ChannelReader<(string Name, JsonElement Body)> Received)> ConnectAsync(string token = null)
    {
        // A null token sends no access token, so TokenSignInHandler finds no userId:userName pair
        // and the connection stays anonymous.
        var hub = new HubConnectionBuilder()
            .WithUrl(new Uri(ClientOptions.BaseAddress, "/ics-hubs/roller"), options => options.AccessTokenProvider = () => Task.FromResult(token))
            .Build();
        var received = Channel.CreateUnbounded<(string, JsonElement)>();
        // Each push is queued with its method name and its body kept as raw JSON, whatever its
        // shape.
        foreach (var name in new[] { "ReceiveMessage", "ReceiveRollerWorkOrderRecord", "ReceiveRollerRecord" })
        {
            hub.On<JsonElement>(name, body => received.Writer.TryWrite((name, body)));
        }
        await hub.StartAsync();
        return (hub, received.Reader);
    }
}

public class RollerHubTests(RollerApp app) : IClassFixture<RollerApp>
{
    /// <summary>
    /// After ten seconds ReadAsync throws OperationCanceledException, so a push that never comes
    /// fails the test instead of hanging it.
    /// </summary>
    private static async Task<(string Name, JsonElement Body)> NextAsync(ChannelReader<(string, JsonElement)> received)
    {
        return await received.ReadAsync(new CancellationTokenSource(TimeSpan.FromSeconds(10)).Token);
    }

    /// <summary>
    /// RecordTime is local time ageSeconds in the past, and an age of 5 is expected to be too old
    /// to push.
    /// </summary>
    private static CreateUpdateRollerRecordDto Record(string imei, double ageSeconds = 0)
    {
        return new CreateUpdateRollerRecordDto { DeviceNo = imei, RecordTime = DateTime.Now.AddSeconds(-ageSeconds) };
    }

    [Fact]
    public async Task WorkOrderRecord_IsPushedToItsDeviceAndWorkOrder_UnlessFiveSecondsOld()
    {
        var (hub, received) = await app.ConnectAsync();
        var workOrderId = Guid.NewGuid();
        await hub.InvokeAsync("Register", new[] { "wo-imei-1" });
        await hub.InvokeAsync("RegisterWorkOrderId", workOrderId);

        // Five seconds old, so it is expected to give no push, as the serverTime check below
        // shows.
        var eto = new RollerWorkOrderRecordEto { WorkOrderId = workOrderId, DeviceNo = "wo-imei-1", ServerTime = DateTime.Now.AddSeconds(-5) };
        await app.EventBus.PublishAsync(eto);
        // Restamped to now, it is expected to give two pushes, one under each name checked below.
        eto.ServerTime = DateTime.Now;
        await app.EventBus.PublishAsync(eto);
        await app.EventBus.PublishAsync(new RollerRecordCreateEto { Data = [Record("wo-imei-1")] });

        // Order() makes the check hold whichever push of the pair arrives first.
        var events = new[] { await NextAsync(received), await NextAsync(received) };
        Assert.Equal(new[] { "ReceiveRollerRecord", "ReceiveRollerWorkOrderRecord" }, events.Select(e => e.Name).Order());
        Assert.All(events, e => Assert.True(e.Body.GetProperty("serverTime").GetDateTime() > DateTime.Now.AddSeconds(-4)));
        Assert.Equal(JsonValueKind.Array, (await NextAsync(received)).Body.ValueKind);
    }

    [Fact]
    public async Task RegisteringAgain_EndsThePushesOfTheEarlierDevicesAndWorkOrder()
    {
        var (hub, received) = await app.ConnectAsync();
        Guid firstOrder = Guid.NewGuid(), secondOrder = Guid.NewGuid();
        await hub.InvokeAsync("Register", new[] { "again-imei-1" });
        await hub.InvokeAsync("RegisterWorkOrderId", firstOrder);
        // Registering again replaces the earlier device and work order, so their events should not
        // be pushed.
        await hub.InvokeAsync("Register", new[] { "again-imei-2" });
        await hub.InvokeAsync("RegisterWorkOrderId", secondOrder);

        await app.EventBus.PublishAsync(new RollerWorkOrderRecordEto { WorkOrderId = firstOrder, DeviceNo = "again-imei-1", ServerTime = DateTime.Now });
        await app.EventBus.PublishAsync(new RollerWorkOrderRecordEto { WorkOrderId = secondOrder, DeviceNo = "again-imei-2", ServerTime = DateTime.Now });

        // A push for firstOrder would come first and fail these checks, since its event was
        // published first.
        foreach (var (_, body) in new[] { await NextAsync(received), await NextAsync(received) })
        {
            Assert.Equal(secondOrder, body.GetProperty("workOrderId").GetGuid());
            Assert.Equal("again-imei-2", body.GetProperty("deviceNo").GetString());
        }
    }

    [Fact]
    public async Task SendMessage_ReachesTheTargetUserWithTheSendersName()
    {
        var senderId = Guid.NewGuid().ToString();
        var targetId = Guid.NewGuid().ToString();
        // Tokens are userId:userName, which TokenSignInHandler splits into the NameIdentifier and
        // Name claims.
        var (sender, _) = await app.ConnectAsync(senderId + ":alice");
        var (_, received) = await app.ConnectAsync(targetId + ":bob");

        // targetId matches bob's NameIdentifier claim, which SignalR's default user id provider
        // reads, and alice comes from the sender's Name claim.
        await sender.InvokeAsync("SendMessage", targetId, "hello");

        var (name, body) = await NextAsync(received);
        Assert.Equal("ReceiveMessage", name);
        Assert.Equal("这里是RollerHub：alice:hello", body.GetString());
    }

    [Fact]
    public async Task RollerRecordCreateEto_PushesTheWholeList_WhenItsFirstRecordIsFresh()
    {
        var (hub, received) = await app.ConnectAsync();
        await hub.InvokeAsync("Register", new[] { "create-imei-1" });

        await app.EventBus.PublishAsync(new RollerRecordCreateEto { Data = [Record("create-imei-1", 5)] });
        await app.EventBus.PublishAsync(new RollerRecordCreateEto { Data = [] });
        // Fresh first record and minute-old second: the whole list is expected to be pushed, so
        // only the first record's age counts.
        await app.EventBus.PublishAsync(new RollerRecordCreateEto { Data = [Record("create-imei-1"), Record("create-imei-1", 60)] });

        // Two records in the first push read show that neither earlier publish was pushed.
        var (name, body) = await NextAsync(received);
        Assert.Equal("ReceiveRollerRecord", name);
        Assert.Equal(2, body.GetArrayLength());
    }

    [Fact]
    public async Task TestEndpoint_PushesThePostedRecordToItsDevice()
    {
        var (hub, received) = await app.ConnectAsync();
        await hub.InvokeAsync("Register", new[] { "post-imei-1" });

        // The endpoint is expected to push the posted record, as a one-element array, to
        // connections registered for its device.
        var response = await app.CreateClient().PostAsJsonAsync("/api/roller/signalr/test", Record("post-imei-1"));

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var (name, body) = await NextAsync(received);
        Assert.Equal("ReceiveRollerRecord", name);
        Assert.Equal("post-imei-1", Assert.Single(body.EnumerateArray()).GetProperty("deviceNo").GetString());
    }

    [Fact]
    public async Task UnRegister_StopsThePushesOfTheDevice()
    {
        var (hub, received) = await app.ConnectAsync();
        await hub.InvokeAsync("Register", new[] { "unregister-imei-1" });
        await hub.InvokeAsync("UnRegister");

        await app.EventBus.PublishAsync(new RollerRecordCreateEto { Data = [Record("unregister-imei-1")] });
        await app.EventBus.PublishAsync(new RollerWorkOrderRecordEto { WorkOrderId = Guid.NewGuid(), DeviceNo = "unregister-imei-1", ServerTime = DateTime.Now });
        // Registering after UnRegister must work, and its push should be the first one read.
        await hub.InvokeAsync("Register", new[] { "unregister-imei-2" });
        await app.EventBus.PublishAsync(new RollerRecordCreateEto { Data = [Record("unregister-imei-2")] });

        var (_, body) = await NextAsync(received);
        Assert.Equal("unregister-imei-2", body[0].GetProperty("deviceNo").GetString());
    }

    [Fact]
    public async Task Heartbeat_IsRecordedForTheSignedInUser()
    {
        var userId = Guid.NewGuid();
        var (signedIn, _) = await app.ConnectAsync(userId + ":carol");
        var (anonymous, _) = await app.ConnectAsync();

        await signedIn.InvokeAsync("Heartbeat", "heartbeat-imei-1");
        // InvokeAsync throws when the hub method fails, so a heartbeat without a user id must be
        // accepted.
        await anonymous.InvokeAsync("Heartbeat", "heartbeat-imei-1");

        // A new instance is expected to see the heartbeat, so the state CheckUser reads is not
        // kept per instance.
        Assert.True(new SignalRStateManagement().CheckUser(userId));
        Assert.False(new SignalRStateManagement().CheckUser(Guid.NewGuid()));
    }
}
