using Ixdalin.Map.Api.Application.Commands;
using FluentValidation;

namespace Ixdalin.Map.Api.Application.Validators
{
    internal class UpdateSceneNodeCommandValidator : AbstractValidator<UpdateSceneNodeCommand>
    {
        public UpdateSceneNodeCommandValidator()
        {
            RuleFor(command => command.SceneId).NotEmpty().WithMessage("Scene node id cannot be empty");
            RuleFor(command => command.SceneNodeId).NotEmpty().WithMessage("Scene node id cannot be empty");
            RuleFor(command => command.ModuleNodeId).NotEmpty().WithMessage("Scene node module node id cannot be empty");
            RuleFor(command => command.ModuleId).NotEmpty().WithMessage("Scene node module id cannot be empty");
            RuleFor(command => command.Name).NotEmpty().WithMessage("Scene node name cannot be empty");
            RuleFor(command => command.Properties).NotNull().WithMessage("Properties cannot be null");
            RuleFor(command => command.ConcurrencyToken).NotEmpty().WithMessage("Scene node concurrency token cannot be empty");
        }
    }
}
