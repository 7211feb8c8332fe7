/*
 * Wires the map service's bus consumers: eight consumers are registered in the Autofac container,
 * then attached to one RabbitMQ receive endpoint resolved from that container.
 */
using Ixdalin.Map.Api.Consumers;
using Ixdalin.MessageBroker.Integration.Configuration;
using Autofac;
using MassTransit;
using MassTransit.AutofacIntegration;
using MassTransit.RabbitMqTransport;

namespace Ixdalin.Map.Api.Configuration
{
	internal class MessageBrokerConfiguration : IMessageBrokerConfiguration
	{
		/// <summary>
		/// A consumer must be added both here and at the endpoint below: ConfigureConsumer resolves
		/// it from the container built from these registrations.
		/// </summary>
		public void ConfigureContainer(IContainerBuilderConfigurator config)
		{
			config.AddConsumer<ScenesRequestConsumer>();
			config.AddConsumer<SceneModifyRequestConsumer>();
			config.AddConsumer<SceneNodesRequestConsumer>();
			config.AddConsumer<SceneNodeModifyRequestConsumer>();
			config.AddConsumer<SceneImagesRequestConsumer>();
			config.AddConsumer<SceneImageModifyRequestConsumer>();
			config.AddConsumer<AmsEventConsumer>();
			config.AddConsumer<VersionConsumer>();
		}
		
		public void ConfigureEndpoints(IComponentContext context, IRabbitMqBusFactoryConfigurator config)
		{
			// The endpoint is given no queue name, and all eight consumers share it, each handling
			// its own message type.
			config.ReceiveEndpoint(ec =>
			{
				ec.ConfigureConsumer<ScenesRequestConsumer>(context);
				ec.ConfigureConsumer<SceneModifyRequestConsumer>(context);
				ec.ConfigureConsumer<SceneNodesRequestConsumer>(context);
				ec.ConfigureConsumer<SceneNodeModifyRequestConsumer>(context);
				ec.ConfigureConsumer<SceneImagesRequestConsumer>(context);
				ec.ConfigureConsumer<SceneImageModifyRequestConsumer>(context);
				ec.ConfigureConsumer<AmsEventConsumer>(context);
				ec.ConfigureConsumer<VersionConsumer>(context);
			});
		}
	}
}
