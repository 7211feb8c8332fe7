namespace Ixdalin.Map.Api.Application.Commands {
  using System.Threading;
  using System.Threading.Tasks;
  using MediatR;
  using Infrastructure.Idempotency;

  /// <summary>
  /// Provides a base implementation for onetimerequests.
  /// </summary>
  internal class IdentifiedCommandHandler<TCommand, TResponse>
    : IRequestHandler<IdentifiedCommand<TCommand, TResponse>, TResponse>
    where TCommand : IRequest<TResponse> {
    private readonly IMediator _mediator;
    private readonly IRequestManager _requestManager;

    /// <inheritdoc />
    public IdentifiedCommandHandler(IMediator mediator,
                                    IRequestManager requestManager) {
      _mediator = mediator;
      _requestManager = requestManager;
    }

    /// <inheritdoc />
    protected virtual TResponse CreateResultForDuplicateRequest() => default;

    /// <inheritdoc />
    public async Task<TResponse> Handle(IdentifiedCommand<TCommand, TResponse> message,
                                        CancellationToken cancellationToken) {
      // When the id has been seen before, the command is not run again and the default response is
      // returned.
      if (await _requestManager.ExistAsync(message.Id)) {
        return CreateResultForDuplicateRequest();
      }
      // The id is recorded before the command runs, so a retry of a request that failed is still
      // treated as a duplicate.
      await _requestManager.CreateRequestForCommandAsync<TCommand>(message.Id);
      // The command is sent without the caller cancellation token, so it cannot be cancelled
      // part way through. Any exception in the inner command reaches the caller.
      var result = await _mediator.Send(message.Command, default);
      return result;
    }
  }
}
