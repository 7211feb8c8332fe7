/*
 * Rejects a scene-removal command unless it names the scene and carries a concurrency token;
 * NotEmpty fails on null, blank or default values.
 */
using Ixdalin.Map.Api.Application.Commands;
using FluentValidation;

namespace Ixdalin.Map.Api.Application.Validators
{
    internal class RemoveSceneCommandValidator : AbstractValidator<RemoveSceneCommand>
    {
        public RemoveSceneCommandValidator()
        {
            RuleFor((command) => command.SceneId).NotEmpty().WithMessage("Scene id cannot be empty");
            RuleFor((command) => command.ConcurrencyToken).NotEmpty().WithMessage("Scene concurrency token cannot be empty");
        }
    }
}
