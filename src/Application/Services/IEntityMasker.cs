/*
 * Generic contract that takes granted division ids and a BaseInfo entity and returns an entity of
 * the same type.
 */
using System.Collections.Generic;
using Ixdalin.Map.Api.Models;

namespace Ixdalin.Map.Api.Application.Services
{
    public interface IEntityMasker
    {
        T MaskContent<T>(IEnumerable<string> grantedDivisionIds, T entity) where T : BaseInfo;
    }
}
