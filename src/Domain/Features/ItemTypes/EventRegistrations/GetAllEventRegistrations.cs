/*
 * Lists every event registration of one item type. Rows are loaded with ToListAsync first, and
 * then mapped in memory to EventRegistrationDto, with each stored configuration string turned into
 * an EventBaseConfiguration by Parse. An item type id with no registrations, or one that does not
 * exist, yields an empty sequence rather than an exception.
 */
using GovernMetadata.BLL.V1.Domain.Events.Configurations;
using GovernMetadata.BLL.V1.Domain.Features.ItemTypes.EventRegistrations.Dto;
using GovernMetadata.BLL.V1.Infrastructure.EventPublishing;
using GovernMetadata.BLL.V1.Infrastructure.FeatureHandling;
using GovernMetadata.Model;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

namespace GovernMetadata.BLL.V1.Domain.Features.ItemTypes.EventRegistrations
{
    public class GetAllEventRegistrations : IFeature<GetAllEventRegistrations.Query, GetAllEventRegistrations.Result>
    {
        private GovernMetadataQueryContainer _container;

        public GetAllEventRegistrations(GovernMetadataQueryContainer container)
        {
            _container = container;
        }

        public async Task<Result> ExecuteAsync(Query command)
        {
            // Materializing before the Select keeps the Parse call in .NET code, which LINQ to
            // Entities could not translate into SQL.
            var eventRegistrations = await _container.GM_EventRegistration.Where(x => x.ItemTypeId == command.ItemTypeId)
                                                                           .ToListAsync();

            return new Result
            { 
                Registrations = eventRegistrations.Select(x => 
                    new EventRegistrationDto
                    { 
                        Id = x.Id,
                        Name = x.Name,
                        Enabled = x.Enabled,
                        EventName = x.EventName,
                        Configuration = EventBaseConfiguration.Parse(x.Configuration)
                    })
            };
        }

        public class Query : IFeatureCommand
        {
            public int ItemTypeId { get; set; }
        }

        public class Result : IFeatureResult
        {
            public IEnumerable<EventRegistrationDto> Registrations { get; set; } = new List<EventRegistrationDto>();
        }
    }
}
