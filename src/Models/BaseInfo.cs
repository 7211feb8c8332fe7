namespace Ixdalin.Map.Api.Models
{
    /// <summary>
    /// Base of the API models: the id and the row version as the client's concurrency token.
    /// </summary>
    public abstract class BaseInfo
    {
        public int Id { get; set; }

        public byte[] ConcurrencyToken { get; set; }
    }
}
