/*
 * Rejects a scene-node removal command unless both the node id and the concurrency token are
 * non-empty; null, blank or default values fail NotEmpty.
 */
using Ixdalin.Map.Api.Application.Commands;
using FluentValidation;

namespace Ixdalin.Map.Api.Application.Validators
{
    internal class RemoveSceneNodeCommandValidator : AbstractValidator<RemoveSceneNodeCommand>
    {
        public RemoveSceneNodeCommandValidator()
        {
            RuleFor((command) => command.SceneNodeId).NotEmpty().WithMessage("Scene node id cannot be empty");
            RuleFor((command) => command.ConcurrencyToken).NotEmpty().WithMessage("Scene node concurrency token cannot be empty");
        }
    }
}
