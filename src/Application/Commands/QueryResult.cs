namespace Ixdalin.Map.Api.Application.Commands
{
    /// <summary>
    /// Answer of the get-by-id commands; Result is null when nothing has the id.
    /// </summary>
    internal class QueryResult<TResult>
    {
        public QueryResult(TResult result) => Result = result;

        public TResult Result { get; }
    }
}
