/*
 * Returns one page of an event registration's history, newest first, together with the total
 * number of entries. The registration must exist under the given item type. The page and the count
 * are queried separately. Creators for the whole page are then resolved with one principal lookup,
 * and each row is mapped to an EventHistoryDto.
 */
using GovernMetadata.BLL.V1.Domain.Exceptions;
using GovernMetadata.BLL.V1.Domain.Features.ItemTypes.EventRegistrations.EventHistory.Dto;
using GovernMetadata.BLL.V1.Infrastructure.FeatureHandling;
using GovernMetadata.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Meldevia365.BLL.Managers;

namespace GovernMetadata.BLL.V1.Domain.Features.ItemTypes.EventRegistrations.EventHistory
{
    public class GetEventHistory : IFeature<GetEventHistory.Query, GetEventHistory.Result>
    {
        private GovernMetadataQueryContainer _container;
        private IPrincipalManager _principalManager;

        public GetEventHistory(GovernMetadataQueryContainer container, 
                               IPrincipalManager principalManager) 
        { 
            _container = container;
            _principalManager = principalManager;
        }

        public async Task<Result> ExecuteAsync(Query command)
        {
            // This existence check also enforces the item type match, because the history query
            // below filters only by registration id.
            if (!_container.GM_EventRegistration.Any(x => x.Id == command.EventRegistrationId && x.ItemTypeId == command.ItemTypeId))
                throw new EventRegistrationNotFoundException(command.EventRegistrationId);

            // Ordering must come before Skip for LINQ to Entities; for example, Skip 10 with Take
            // 10 returns the 11th to 20th newest entries.
            var history = await _container.GM_EventHistory.Where(x => x.EventRegistrationId == command.EventRegistrationId)
                .OrderByDescending(x => x.Created)
                .Skip(command.Skip)
                .Take(command.Take)
                .ToListAsync();

            // The count ignores Skip and Take: with 35 entries and Skip 30, five rows come back
            // but TotalCount is 35.
            var count = await _container.GM_EventHistory.Where(x => x.EventRegistrationId == command.EventRegistrationId).CountAsync();

            // An empty page returns just the count with the default empty list and skips the
            // principal lookup.
            if (!history.Any())
                return new Result { TotalCount = count };

            // One call resolves all creator ids of the page, instead of one lookup per row.
            var principals = _principalManager.GetPrincipalByIds(history.Select(x => x.CreatedBy));

            return new Result
            {
                EventHistory = history.Select(x => new EventHistoryDto
                {
                    Id = x.Id,
                    Created = x.Created,
                    CreatedBy = new Model.Model.Principal(principals.FirstOrDefault(p => p.PrincipalID == x.CreatedBy)),
                    Comment = x.Comment,
                    EventData = JsonConvert.DeserializeObject(x.EventData)
                }),
                TotalCount = count
            };
        }

        public class Query : IFeatureCommand
        {
            public int EventRegistrationId { get; set; }
            public int ItemTypeId { get; set; }
            public int Skip { get; set; }
            /// <summary>
            /// When the caller gives no Take, the page size is 10.
            /// </summary>
            public int Take { get; set; } = 10;
        }

        public class Result : IFeatureResult
        {
            public int TotalCount { get; set; }
            public IEnumerable<EventHistoryDto> EventHistory { get; set; } = new List<EventHistoryDto>();
        }
    }
}
