/*
 * Validates a scene update: the scene id, name, division id and concurrency token must all be
 * non-empty, each failing with its own message.
 */
using Ixdalin.Map.Api.Application.Commands;
using FluentValidation;

namespace Ixdalin.Map.Api.Application.Validators
{
    internal class UpdateSceneCommandValidator : AbstractValidator<UpdateSceneCommand>
    {
        public UpdateSceneCommandValidator()
        {
            RuleFor((command) => command.SceneId).NotEmpty().WithMessage("Scene id cannot be empty");
            RuleFor((command) => command.Name).NotEmpty().WithMessage("Scene name cannot be empty");
            RuleFor((command) => command.DivisionId).NotEmpty().WithMessage("Division id cannot be empty");
            // As with removal, an update without a concurrency token is refused.
            RuleFor((command) => command.ConcurrencyToken).NotEmpty().WithMessage("Scene concurrency token cannot be empty");
        }
    }
}
