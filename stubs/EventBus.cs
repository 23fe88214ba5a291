// Stand-in for Volo.Abp.EventBus and Volo.Abp.EventBus.Distributed (the registry serves only Volo.Abp.Core).
// The message broker between this program and the services that publish roller records is not rebuilt:
// PublishAsync hands the event, in this process, to each handler of its type that the modules registered.
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Volo.Abp.EventBus.Distributed;
using Volo.Abp.Modularity;

namespace Volo.Abp.EventBus.Distributed
{
    public interface IDistributedEventHandler<TEvent>
    {
        Task HandleEventAsync(TEvent eventData);
    }

    public interface IDistributedEventBus
    {
        Task PublishAsync<TEvent>(TEvent eventData);
    }

    public class InProcessDistributedEventBus(IServiceScopeFactory scopeFactory) : IDistributedEventBus
    {
        public async Task PublishAsync<TEvent>(TEvent eventData)
        {
            using var scope = scopeFactory.CreateScope();
            foreach (var handler in scope.ServiceProvider.GetServices<IDistributedEventHandler<TEvent>>())
            {
                await handler.HandleEventAsync(eventData);
            }
        }
    }
}

namespace Volo.Abp.EventBus
{
    public class AbpEventBusModule : AbpModule
    {
        public override void PostConfigureServices(ServiceConfigurationContext context)
        {
            context.Services.AddSingleton<IDistributedEventBus, InProcessDistributedEventBus>();
            var registeredTypes = context.Services
                .Where(service => !service.IsKeyedService && service.ServiceType == service.ImplementationType)
                .Select(service => service.ImplementationType).Distinct().ToList();
            foreach (var type in registeredTypes)
            {
                foreach (var handlerType in type.GetInterfaces().Where(i =>
                             i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IDistributedEventHandler<>)))
                {
                    context.Services.TryAddEnumerable(ServiceDescriptor.Transient(handlerType, type));
                }
            }
        }
    }
}
