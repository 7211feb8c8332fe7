using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Ixdalin.Map.Domain.Common
{
    /// <summary>
    /// Outcome of a command; on success the handlers add the entities they touched, the one the
    /// request was about last.
    /// </summary>
    public class OperationResult
    {
        public bool Success { get; private set; } = true;

        public string Message { get; private set; }

        public HttpStatusCode StatusCode { get; private set; } = HttpStatusCode.OK;

        public List<Entity> Entities { get; } = new List<Entity>();

        public int AffectedEntityId => Entities.LastOrDefault()?.Id ?? 0;

        public static OperationResult FailureResult(HttpStatusCode statusCode, string message) =>
            new OperationResult { Success = false, StatusCode = statusCode, Message = message };
    }
}
