// Stand-in for the host's event publishing: every IConsumer<T> of the current scope handles the event in turn.
using Microsoft.Extensions.DependencyInjection;

namespace Nop.Services.Events;

public interface IConsumer<T> { Task HandleEventAsync(T eventMessage); }

public interface IEventPublisher { Task PublishAsync<TEvent>(TEvent @event); }

public class EventPublisher(IServiceProvider serviceProvider) : IEventPublisher
{
    public async Task PublishAsync<TEvent>(TEvent @event)
    {
        foreach (var consumer in serviceProvider.GetServices<IConsumer<TEvent>>())
            await consumer.HandleEventAsync(@event);
    }
}
