/*
 * Splits requestable resources into those with no request attached and those already claimed. Both
 * are lazy queries that are evaluated again on each enumeration.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AI.Bot.Packets.Requests;
using Entities;
using Maps;
using Supplies;

namespace AI.Bot.Packets.Bindings {
    public class RequestableResourceCollection<A, T> : ResourceCollection<A, T> where T : RequestableResource<A> {
        public IEnumerable<T> GetOpenForRequest() {
            return Resources.Where(resource => !resource.HasRequest());
        }

        public IEnumerable<T> GetWithRequest() {
            return Resources.Where(resource => resource.HasRequest());
        }
    }
}
