/*
 * One metadata field in an event payload: its internal name and a dynamically typed value.
 */
namespace GovernMetadata.BLL.V1.Domain.Features.Items.Dto
{
    public class MetadataDto
    {
        public string InternalName { get; set; }

        public dynamic Value { get; set; }
    }
}
