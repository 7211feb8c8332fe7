using Ixdalin.Map.Api.Application.Commands;
using FluentValidation;

namespace Ixdalin.Map.Api.Application.Validators
{
    internal class UpdateSceneImageCommandValidator : AbstractValidator<UpdateSceneImageCommand>
    {
        public UpdateSceneImageCommandValidator()
        {
            RuleFor(command => command.SceneId).NotEmpty().WithMessage("Scene id cannot be empty");
            RuleFor(command => command.ContentType).NotEmpty().WithMessage("Scene image content type cannot be empty");
            RuleFor(command => command.Image).NotEmpty().WithMessage("Scene image cannot be empty");
            RuleFor(command => command.ConcurrencyToken).NotEmpty().WithMessage("Scene image concurrency token cannot be empty");
        }
    }
}
