using GovernMetadata.Model.Values;

namespace GovernMetadata.Model.Definitions
{
    public interface ISchema
    {
        string Type { get; }

        /// <summary>The GM_Metadata column that holds this type's value.</summary>
        string DatabaseColumnName { get; }

        bool IsValidSchema();

        object GetDefaultValue();

        /// <summary>The value shown for one stored row.</summary>
        object GetValueObject(MetadataValue value);

        /// <summary>A filter's text as a value of the column's type.</summary>
        object GetValueObject(string filterValue);
    }
}
