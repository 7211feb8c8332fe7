/*
 * Answers a version command by publishing a fact describing this service: a fixed id, name and
 * description, plus the executing assembly's version and its file's product version.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using Ixdalin.MessageBroker.Contracts.Commands.Versions;
using Ixdalin.MessageBroker.Contracts.Facts.Versions;
using FileVersionInfo = System.Diagnostics.FileVersionInfo;
using MassTransit;
using Microsoft.Extensions.Logging;

namespace Ixdalin.Map.Api.Consumers
{
	internal class VersionConsumer : IConsumer<ISendVersionCommand>
	{
		private readonly ILogger<VersionConsumer> _logger;

		public VersionConsumer(ILogger<VersionConsumer> logger)
		{
			_logger = logger ?? throw new ArgumentNullException(nameof(logger));
		}

		public async Task Consume(ConsumeContext<ISendVersionCommand> context)
		{
			if (context?.Message == null)
			{
				return;
			}

			_logger.LogDebug("Received version request");
			// The fact is published rather than sent as a response, so it goes to all subscribers
			// of IVersionFact instead of back to one requester.
			await context.Publish<IVersionFact>(HandleMessage(context.Message));
		}
		
		private IVersionFact HandleMessage(ISendVersionCommand command)
		{
			Assembly assembly = Assembly.GetExecutingAssembly();
			// Version.ToString yields all defined components, for example 1.0.0.0.
			string assemblyVersion = assembly.GetName().Version.ToString();
			// ProductVersion is read from the version resource of the assembly file on disk, so it
			// can differ from the assembly version.
			var fileVersionInfo = FileVersionInfo.GetVersionInfo(assembly.Location);

			return new VersionFact
			{
				Id = "AccessManagementSystemMap", 
				Name = "Access Management System Map Service",
				Description = "Provides services related to Map for Access Management System.",
				IsApi = false,
				Version = assemblyVersion,
				ProductVersion = fileVersionInfo.ProductVersion
			};
		}
		
		private class VersionFact : IVersionFact
		{
			public string Id { get; set; }
			public string Name { get; set; }
			public string Description { get; set; }
			public bool IsApi { get; set; }

			public string Version { get; set; }
			public string ProductVersion { get; set; }
		}
	}
}
