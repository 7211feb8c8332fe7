/*
 * Validates each MediatR request against all injected FluentValidation validators before it
 * reaches its handler, and stops the pipeline with a domain exception when any rule fails.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ixdalin.Map.Domain.Exceptions;
using FluentValidation;
using MediatR;

namespace Ixdalin.Map.Api.Application.Behaviors
{
    internal class ValidatorBehavior<TRequest, TResponse> : IPipelineBehavior<TRequest, TResponse>
    {
        private readonly IValidator<TRequest>[] _validators;

        public ValidatorBehavior(IValidator<TRequest>[] validators) => _validators = validators;

        public Task<TResponse> Handle(TRequest request, CancellationToken cancellationToken, RequestHandlerDelegate<TResponse> next)
        {
            // Runs every validator synchronously and flattens their errors into one list; with no
            // validators the list is empty and the request passes straight through.
            var failures = _validators.Select(validator => validator.Validate(request))
                .SelectMany(result => result.Errors)
                .Where(error => error != null)
                .ToList();

            if (failures.Any())
            {
                // The next step is never invoked on this path; the FluentValidation failures
                // travel as the inner exception.
                throw new MapDomainException(
                    "Command Validation Errors for type " + typeof(TRequest).Name,
                    new ValidationException("Validation exception", failures)
                );
            }

            return next();
        }
    }
}
