/*
 * Validates a scene-add command with FluentValidation: the name and the division id must each be
 * non-empty, and each failure carries its own message.
 */
using Ixdalin.Map.Api.Application.Commands;
using FluentValidation;

namespace Ixdalin.Map.Api.Application.Validators
{
    internal class AddSceneCommandValidator : AbstractValidator<AddSceneCommand>
    {
        public AddSceneCommandValidator()
        {
            RuleFor((command) => command.Name).NotEmpty().WithMessage("Scene name cannot be empty");
            RuleFor((command) => command.DivisionId).NotEmpty().WithMessage("Division id cannot be empty");
        }
    }
}
