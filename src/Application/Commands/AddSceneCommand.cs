/*
 * Holds the input for creating a scene as a MediatR request answered with an OperationResult. Its
 * get-only properties are set once in the constructor, and the user service and context dictionary
 * are handed on to BaseCommand.
 */
using System.Runtime.Serialization;
using Ixdalin.Map.Api.Application.Services;
using Ixdalin.Map.Domain.Common;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using MediatR;

namespace Ixdalin.Map.Api.Application.Commands
{
    internal class AddSceneCommand : BaseCommand, IRequest<OperationResult>
    {
        [DataMember]
        [Required]
        public string Name { get; }

        [DataMember]
        public string Description { get; }

        [DataMember]
        public int? ParentSceneId { get; }

        [DataMember]
        [Required]
        public bool IsHome { get; }
        
        [DataMember]
        [Required]
        public string DivisionId { get; }
        
        public AddSceneCommand(string name, string description, int? parentSceneId, bool isHome, string divisionId, IUserService userService, IDictionary<string, string> context) : base(userService, context)
        {
            Name = name;
            // Empty and null descriptions both become null, so later code sees one no-description
            // value; Name gets no such normalisation.
            Description = string.IsNullOrEmpty(description) ? null : description;
            ParentSceneId = parentSceneId;
            IsHome = isHome;
            DivisionId = divisionId;
        }
    }
}
