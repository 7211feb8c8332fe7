/*
 * Starts the service and builds its container. BuildContainer copies logging and the EF Core
 * context from a Microsoft service collection into Autofac, then registers repositories, queries,
 * services, AutoMapper and MediatR, whose handlers and validators are found by scanning this
 * assembly. Main uses one short-lived scope for the schema and runs the bus from the root
 * container.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Autofac;
using Autofac.Extensions.DependencyInjection;
using AutoMapper;
using FluentValidation;
using Ixdalin.Map.Api.Application.Behaviors;
using Ixdalin.Map.Api.Application.Commands;
using Ixdalin.Map.Api.Application.Mappings;
using Ixdalin.Map.Api.Application.Queries;
using Ixdalin.Map.Api.Application.Services;
using Ixdalin.Map.Api.Configuration;
using Ixdalin.Map.Domain.AggregatesModel.SceneAggregate;
using Ixdalin.Map.Infrastructure;
using Ixdalin.Map.Infrastructure.Idempotency;
using Ixdalin.Map.Infrastructure.Repositories;
using Ixdalin.MessageBroker.Integration.Configuration;
using MassTransit;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Ixdalin.Map.Api
{
    /// <summary>
    /// The start: settings, the container, the schema, then the bus until SIGTERM or Ctrl+C.
    /// </summary>
    public static class Program
    {
        public static async Task Main()
        {
            // Disposed when Main returns, after the bus has stopped.
            using var container = BuildContainer(LoadConfiguration());
            using (var scope = container.BeginLifetimeScope())
            {
                // EnsureCreated creates the database and tables only when the database is missing
                // and applies no migrations; the scope disposes this context right after.
                scope.Resolve<MapContext>().Database.EnsureCreated();
            }

            var bus = container.Resolve<IBusControl>();
            await bus.StartAsync();
            // Completed by the first signal; TrySetResult lets a second signal pass without
            // throwing.
            var stopped = new TaskCompletionSource<bool>();
            void Stop(PosixSignalContext context)
            {
                // Cancelling the default action keeps the process alive so the code after the wait
                // can stop the bus.
                context.Cancel = true;
                stopped.TrySetResult(true);
            }
            using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, Stop))
            using (PosixSignalRegistration.Create(PosixSignal.SIGINT, Stop))
            {
                await stopped.Task;
            }
            await bus.StopAsync();
        }

        /// <summary>
        /// appsettings.json beside the program, each value overridable from the environment
        /// (MapApiOptions__ConnectionString, MessageBroker__Host, ...).
        /// </summary>
        internal static IConfiguration LoadConfiguration() => new ConfigurationBuilder()
            .SetBasePath(AppContext.BaseDirectory)
            .AddJsonFile("appsettings.json")
            .AddEnvironmentVariables()
            .Build();

        internal static IContainer BuildContainer(IConfiguration configuration)
        {
            // Only the connection string is read here; the options object is registered as an
            // instance below.
            var options = new MapApiOptions { ConnectionString = configuration["MapApiOptions:ConnectionString"] };
            var services = new ServiceCollection();
            services.AddLogging(logging => logging.AddConsole());
            services.AddDbContext<MapContext>(o => o.UseMySql(options.ConnectionString,
                new MariaDbServerVersion(new Version(10, 11)), mySql => mySql.EnableRetryOnFailure()));

            var builder = new ContainerBuilder();
            // Populate copies the service collection's registrations, including the scoped
            // MapContext, into Autofac.
            builder.Populate(services);
            builder.RegisterInstance(options);
            // Per lifetime scope so the repository and the request manager share the scope's one
            // MapContext.
            builder.RegisterType<SceneRepository>().As<ISceneRepository>().InstancePerLifetimeScope();
            builder.RegisterType<RequestManager>().As<IRequestManager>().InstancePerLifetimeScope();
            // Registered without a lifetime, so Autofac makes a new instance per dependency.
            builder.RegisterType<SceneQueries>().As<ISceneQueries>();
            builder.RegisterType<SceneNodeQueries>().As<ISceneNodeQueries>();
            builder.RegisterType<SceneService>().As<ISceneService>();
            builder.RegisterType<SceneNodeService>().As<ISceneNodeService>();
            builder.RegisterType<SceneImageService>().As<ISceneImageService>();
            builder.RegisterType<EntityMasker>().As<IEntityMasker>();
            builder.RegisterType<SceneTreeShakingService>().As<ISceneTreeShakingService>();
            // The mapper configuration is built once and shared.
            builder.Register(c => new MapperConfiguration(cfg => cfg.AddProfile<MapProfile>()).CreateMapper())
                .As<IMapper>().SingleInstance();

            var assembly = typeof(Program).Assembly;
            // One mediator per scope, so events published by MapContext reach handlers resolved in
            // the same scope.
            builder.RegisterType<Mediator>().As<IMediator>().InstancePerLifetimeScope();
            builder.Register<ServiceFactory>(c =>
            {
                // The context passed to the delegate is temporary; resolving IComponentContext
                // gives one the mediator can keep and use later.
                var context = c.Resolve<IComponentContext>();
                return context.Resolve;
            });
            // Closed request handlers, notification handlers and validators in this assembly are
            // found by scanning.
            builder.RegisterAssemblyTypes(assembly).AsClosedTypesOf(typeof(IRequestHandler<,>));
            builder.RegisterAssemblyTypes(assembly).AsClosedTypesOf(typeof(INotificationHandler<>));
            builder.RegisterAssemblyTypes(assembly).AsClosedTypesOf(typeof(IValidator<>));
            builder.RegisterGeneric(typeof(IdentifiedCommandHandler<,>)).As(typeof(IRequestHandler<,>));
            // Both behaviors wrap every request sent through the mediator.
            builder.RegisterGeneric(typeof(LoggingBehavior<,>)).As(typeof(IPipelineBehavior<,>));
            builder.RegisterGeneric(typeof(ValidatorBehavior<,>)).As(typeof(IPipelineBehavior<,>));

            // Registers the message broker from the configuration; Main resolves IBusControl from
            // the container built here.
            builder.AddMessageBroker(configuration, new MessageBrokerConfiguration());
            return builder.Build();
        }
    }
}
