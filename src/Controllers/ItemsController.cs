/*
 * Exposes item endpoints for create, update, delete, fetching one item, listing with paging,
 * filters and free-text search, and fetching a named resource of an item. Each action resolves its
 * feature from the Ioc container. It then runs a Query or Command through a FeaturePipeline that
 * the constructor builds with a LogRequestPipelineBehavior. Only the list action reshapes its
 * input: it normalises the paging values, splits the filter string and adjusts the free text
 * before building the query.
 */
using Meldevia365.BLL.Attributes;
using GovernMetadata.BLL.V1.Domain.Features.Items;
using GovernMetadata.BLL.V1.Domain.Features.Items.Dto;
using GovernMetadata.BLL.V1.Domain.Features.Items.Resources;
using GovernMetadata.BLL.V1.Domain.PipelineBehaviors;
using GovernMetadata.BLL.V1.Infrastructure.FeatureHandling;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using Meldevia365.BLL.IoC;
using Meldevia365.BLL.Managers;

namespace GovernMetadata.BLL.V1.Controllers
{
    [RoutePrefix("api/meldevia/governmetadata/v1/items")]
    [APIVersion("GovernMetadata", "1.0.0.0", true, false, "ShowGovernMetadataModule")]
    public class ItemsController : ApiController
    {
        /// <summary>
        /// Created per controller instance in the constructor and used by every action.
        /// </summary>
        private FeaturePipeline _featurePipeline;

        public ItemsController(ILogger logger)
        {
            _featurePipeline = new FeaturePipeline();
            _featurePipeline.AddBehavior(new LogRequestPipelineBehavior(logger));
        }

        [HttpPost]
        [Route]
        public async Task<CreateItem.Result> Create(CreateItem.Command command)

        {
            var feature = Ioc.Resolve<CreateItem>();
            return await _featurePipeline.ExecuteAsync<CreateItem.Command, CreateItem.Result>(feature, command);
        }

        [HttpPut]
        [Route("{itemId}")]
        public async Task<UpdateItem.Result> Update(int itemId, UpdateItem.Command command)
        {
            // The route id overwrites any ItemId in the body; if no body is bound, command is null
            // and this assignment throws.
            command.ItemId = itemId;
            var feature = Ioc.Resolve<UpdateItem>();
            return await _featurePipeline.ExecuteAsync<UpdateItem.Command, UpdateItem.Result>(feature, command);
        }

        [HttpDelete]
        [Route("{itemId}")]
        public async Task<DeleteItem.Result> Delete(int itemId)
        {
            var command = new DeleteItem.Command
            {
                ItemId = itemId
            };

            var feature = Ioc.Resolve<DeleteItem>();
            return await _featurePipeline.ExecuteAsync<DeleteItem.Command, DeleteItem.Result>(feature, command);
        }

        [HttpGet]
        [Route("{itemId}")]
        public async Task<GetAll.Result.Item> GetSingle(int itemId)
        {
            // The single-item response uses the same GetAll.Result.Item type as the list entries,
            // so both endpoints return one shape per item.
            var feature = Ioc.Resolve<GetSingle>();
            var result = await _featurePipeline.ExecuteAsync<GetSingle.Query, GetSingle.Result>(feature, new GetSingle.Query
            {
                ItemId = itemId
            });
            return result.Item;
        }

        /// <summary>
        /// get all the items
        /// </summary>
        /// <param name="skip">skip rows</param>
        /// <param name="take">take rows - max 100 (default 30)</param>
        /// <param name="orderby">order by - default: empty.</param>
        /// <param name="filter">filter values (seperated by ,)- default: empty.</param>
        /// <param name="freetext">free text; a trailing wildcard is added when the text holds none, and surrounding quotes are removed</param>
        [HttpGet]
        [Route]
        [Meldevia365.BLL.WebApiFilters.EnableSelectExpand(ResponseType = typeof(GetAll.Result))]
        public async Task<GetAll.Result> GetAll([FromUri(Name = "skip")] int skip = 0,
            [FromUri(Name = "take")] int take = 30,
            [FromUri(Name = "orderby")] string orderby = "",
            [FromUri(Name = "filter")] string filter = "",
            [FromUri(Name = "freetext")] string freetext = "")
        {
            // Null is replaced with empty so that the Contains, Trim and Split calls below never
            // run on null.
            if (freetext == null)
                freetext = "";

            if (filter == null)
                filter = "";

            // Only the lower bound of skip and the upper bound of take are adjusted: skip -5
            // becomes 0 and take 250 becomes 100, while a take of 0 or less passes through
            // unchanged.
            if (skip < 0)
                skip = 0;

            if (take > 100)
                take = 100;

            // A wildcard is appended only when the text is non-empty and has no '*'. A quoted
            // "report" becomes report*, with the quotes stripped first so the '*' lands after the
            // term. Text that already holds a '*' skips this step.
            if (freetext.Contains("*") == false && !string.IsNullOrEmpty(freetext))
                freetext = freetext.Trim('\"') + "*";

            var filters = new List<string>();
            // Blank entries are dropped and the rest trimmed: "a, ,b " gives [a, b], and an empty
            // filter gives an empty list because the single empty piece is discarded.
            filters.AddRange(filter.Split(',').Where(s => !string.IsNullOrWhiteSpace(s)).Select(s => s.Trim()));

            var feature = Ioc.Resolve<GetAll>();

            // Quotes are trimmed from Freetext again here, which only changes text that already
            // held a '*' and so skipped the step above; for example, a quoted "rep*" becomes rep*.
            return await _featurePipeline.ExecuteAsync<GetAll.Query, GetAll.Result>(feature, new GetAll.Query
            {
                Filters = filters,
                Skip = skip,
                Take = take,
                OrderBy = orderby,
                Freetext = freetext.Trim('\"')
            });
        }


        [HttpGet]
        [Route("{itemId}/Resources/{resourceName}")]
        public async Task<ResourceDto> GetSingleResource(int itemId, string resourceName)
        {
            var feature = Ioc.Resolve<GetSingleResource>();
            // The item id and resource name from the route go into the query unchanged, and only
            // the Resource part of the result is returned.
            var result = await _featurePipeline.ExecuteAsync<GetSingleResource.Query, GetSingleResource.Result>(feature, new GetSingleResource.Query
            {
                ItemId = itemId,
                ResourceName = resourceName
            });
            return result.Resource;
        }
    }
}
