/*
 * Checks a scene-node add command: the scene, module node, module and name fields must be
 * non-empty, and properties must be present.
 */
using Ixdalin.Map.Api.Application.Commands;
using FluentValidation;

namespace Ixdalin.Map.Api.Application.Validators
{
    internal class AddSceneNodeCommandValidator : AbstractValidator<AddSceneNodeCommand>
    {
        public AddSceneNodeCommandValidator()
        {
            RuleFor((command) => command.SceneId).NotEmpty().WithMessage("Scene node id cannot be empty");
            RuleFor((command) => command.ModuleNodeId).NotEmpty().WithMessage("Scene node module node id cannot be empty");
            RuleFor((command) => command.ModuleId).NotEmpty().WithMessage("Scene node module id cannot be empty");
            RuleFor((command) => command.Name).NotEmpty().WithMessage("Scene node name cannot be empty");
            // Only a null properties value fails here; unlike NotEmpty, NotNull lets an empty set
            // of properties pass.
            RuleFor((command) => command.Properties).NotNull().WithMessage("Properties cannot be null");
        }
    }
}
