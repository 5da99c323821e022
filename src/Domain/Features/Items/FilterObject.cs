/*
 * One parsed filter condition: field name, normalized operator, value text.
 */
namespace GovernMetadata.BLL.V1.Domain.Features.Items
{
    public class FilterObject
    {
        public string Name { get; set; }

        public string Operator { get; set; }

        public string Value { get; set; }
    }
}
