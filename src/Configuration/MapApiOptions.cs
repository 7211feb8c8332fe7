/*
 * Options class carrying the connection string setting for the map API.
 */
namespace Ixdalin.Map.Api.Configuration
{
    public class MapApiOptions
    {
        public string ConnectionString { get; set; }
    }
}
