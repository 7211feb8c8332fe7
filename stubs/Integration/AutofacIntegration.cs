// Stand-in for MassTransit.Autofac, which no registry serves here: the consumer registration and
// endpoint configuration that the map service calls, handed on to MassTransit 7's own
// registration (MassTransit.Extensions.DependencyInjection, populated into Autofac).
using Autofac;
using MassTransit.ExtensionsDependencyInjectionIntegration;

namespace MassTransit.AutofacIntegration
{
    public interface IContainerBuilderConfigurator
    {
        void AddConsumer<T>() where T : class, IConsumer;
    }

    public class ContainerBuilderConfigurator : IContainerBuilderConfigurator
    {
        private readonly IServiceCollectionBusConfigurator _configurator;

        public ContainerBuilderConfigurator(IServiceCollectionBusConfigurator configurator)
        {
            _configurator = configurator;
        }

        public void AddConsumer<T>() where T : class, IConsumer => _configurator.AddConsumer<T>();
    }

    public static class AutofacReceiveEndpointExtensions
    {
        public static void ConfigureConsumer<T>(this IReceiveEndpointConfigurator configurator, IComponentContext context)
            where T : class, IConsumer =>
            configurator.ConfigureConsumer<T>(context.Resolve<IBusRegistrationContext>());
    }
}
