namespace Ixdalin.Map.Api.Application.Commands {
  using System;
  using MediatR;

  /// <summary>
  /// A container for holding a command with its relevant metadata which constitutes unique request Id
  /// </summary>
  /// <typeparam name="TCommand">The command type</typeparam>
  /// <typeparam name="TResponse">The command response type</typeparam>
  internal class IdentifiedCommand<TCommand, TResponse>
    : IRequest<TResponse> where TCommand : IRequest<TResponse> {
    /// <summary>
    /// The command which is executing on the idempotency context
    /// </summary>
    public TCommand Command { get; }

    /// <summary>
    /// Unique identifier of the command execution
    /// </summary>
    public Guid Id { get; }

    /// <inheritdoc />
    public IdentifiedCommand(TCommand command, Guid id) {
      // Only the command is checked for null. An empty Guid id is accepted as it stands.
      if (command == null) {
        throw new ArgumentNullException(nameof(command));
      }
      Command = command;
      Id = id;
    }
  }
}
