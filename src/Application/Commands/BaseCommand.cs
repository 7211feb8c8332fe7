namespace Ixdalin.Map.Api.Application.Commands {
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using Ixdalin.Map.Api.Application.Services;

  /// <summary>
  /// Base command for our scene commands.
  /// </summary>
  internal abstract class BaseCommand {
    /// <summary>
    /// Gets the list of divisions the user has access to.
    /// </summary>
    public IReadOnlyList<string> GrantedDivisions { get; }

    /// <summary>
    /// Gets the context to identify who/which service changed the entity.
    /// </summary>
    public IDictionary<string, string> Context { get; }

    /// <summary>
    /// GrantedDivisions is copied once into a list, so later changes to the user service do not
    /// reach this command. A null context or user service throws.
    /// </summary>
    protected BaseCommand(IUserService userService,
                          IDictionary<string, string> context) {
      if (userService == null) {
        throw new ArgumentNullException(nameof(userService));
      }
      Context = context ?? throw new ArgumentNullException(nameof(context));
      GrantedDivisions = userService.GrantedDivisions.ToList();
    }
  }
}
