/*
 * Contract that exposes a sequence of granted division ids.
 */
using System.Collections.Generic;

namespace Ixdalin.Map.Api.Application.Services
{
    public interface IUserService 
    {
        IEnumerable<string> GrantedDivisions { get; }
    }
}
