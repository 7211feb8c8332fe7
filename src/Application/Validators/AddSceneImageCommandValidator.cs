/*
 * Rejects a scene-image add command unless the scene id, content type and image are all non-empty.
 */
using Ixdalin.Map.Api.Application.Commands;
using FluentValidation;

namespace Ixdalin.Map.Api.Application.Validators
{
    internal class AddSceneImageCommandValidator : AbstractValidator<AddSceneImageCommand>
    {
        public AddSceneImageCommandValidator()
        {
            RuleFor((command) => command.SceneId).NotEmpty().WithMessage("Scene id cannot be empty");
            RuleFor((command) => command.ContentType).NotEmpty().WithMessage("Scene image content type cannot be empty");
            // NotEmpty fails on null and also on a zero-length string or collection.
            RuleFor((command) => command.Image).NotEmpty().WithMessage("Scene image cannot be empty");
        }
    }
}
