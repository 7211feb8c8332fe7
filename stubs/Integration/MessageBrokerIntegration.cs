// Stand-in for the broker integration library (Ixdalin.MessageBroker.Integration), which no
// registry serves: only the part that builds the MassTransit bus on RabbitMQ from a service's
// IMessageBrokerConfiguration, with the host and credentials from the "MessageBroker" settings.
using Autofac;
using Autofac.Extensions.DependencyInjection;
using MassTransit;
using MassTransit.AutofacIntegration;
using MassTransit.RabbitMqTransport;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Ixdalin.MessageBroker.Integration.Configuration
{
    public interface IMessageBrokerConfiguration
    {
        void ConfigureContainer(IContainerBuilderConfigurator config);

        void ConfigureEndpoints(IComponentContext context, IRabbitMqBusFactoryConfigurator config);
    }

    public static class MessageBrokerContainerBuilderExtensions
    {
        /// <summary>
        /// Registers the bus (IBusControl, IBus, IPublishEndpoint, ...) and the service's consumers.
        /// </summary>
        public static void AddMessageBroker(this ContainerBuilder builder, IConfiguration settings,
            IMessageBrokerConfiguration configuration)
        {
            var section = settings.GetSection("MessageBroker");
            var services = new ServiceCollection();
            services.AddMassTransit(x =>
            {
                configuration.ConfigureContainer(new ContainerBuilderConfigurator(x));
                x.UsingRabbitMq((context, config) =>
                {
                    config.Host(section["Host"], "/", host =>
                    {
                        host.Username(section["Username"]);
                        host.Password(section["Password"]);
                    });
                    configuration.ConfigureEndpoints(context.GetRequiredService<IComponentContext>(), config);
                });
            });
            builder.Populate(services);
        }
    }
}
