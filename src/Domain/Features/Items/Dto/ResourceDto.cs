/*
 * One named resource in an event payload, carrying its data through IResourceData.
 */
using GovernMetadata.Model.Resources;

namespace GovernMetadata.BLL.V1.Domain.Features.Items.Dto
{
    public class ResourceDto
    {
        public string Name { get; set; }

        public IResourceData Data { get; set; }
    }
}
