/*
 * Wraps every MediatR request in a pipeline step that writes one information log entry before the
 * next step runs and one after it completes; the first entry names the request type and the second
 * names the response type.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using System.Threading;
using System.Threading.Tasks;

namespace Ixdalin.Map.Api.Application.Behaviors
{
    internal class LoggingBehavior<TRequest, TResponse> : IPipelineBehavior<TRequest, TResponse>
    {
        private readonly ILogger<LoggingBehavior<TRequest, TResponse>> _logger;

        public LoggingBehavior(ILogger<LoggingBehavior<TRequest, TResponse>> logger) => _logger = logger;

        public async Task<TResponse> Handle(TRequest request, CancellationToken cancellationToken, RequestHandlerDelegate<TResponse> next)
        {
            _logger.LogInformation("Handling " + typeof(TRequest).Name);

            var response = await next();

            _logger.LogInformation("Handled " + typeof(TResponse).Name);

            return response;
        }
    }
}
