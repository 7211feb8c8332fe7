/*
 * Computes the user's granted division ids once, from the claims of the supplied user context, and
 * exposes them as GrantedDivisions.
 */
using Ixdalin.MessageBroker.Contracts.Payloads;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixdalin.Map.Api.Application.Services
{
    class UserService : IUserService
    {
        const string GrantedDivisionClaim = "http://boschsecurity.com/claims/granteddivision";

        public UserService(UserContext userContext)
        {
            if (userContext == null)
            {
                throw new ArgumentNullException(nameof(userContext));
            }

            GrantedDivisions = GetUserDivisionIds(userContext);
        }

        public IEnumerable<string> GrantedDivisions { get; }

        /// <summary>
        /// Returns empty when there are no claims or none of the granted-division type. Otherwise
        /// it keeps the text before the first comma of each such claim: "12,North" gives "12", and
        /// a value with no comma is kept whole.
        /// </summary>
        static IEnumerable<string> GetUserDivisionIds(UserContext userContext)
        {
            if (userContext.Claims == null)
            {
                return Enumerable.Empty<string>();
            }

            var divisions = userContext.Claims.Where(x => x.Type == GrantedDivisionClaim).ToList();
            if (divisions.Any())
            {
                // Select is lazy, so each enumeration of GrantedDivisions splits the values again.
                return divisions.Select(x => x.Value.Split(new[] { ',' })[0]);
            }

            return Enumerable.Empty<string>();
        }
    }
}
