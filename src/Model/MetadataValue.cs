/*
 * Holds the four value columns of a metadata row apart from the entity, built either from a loaded
 * GM_Metadata or from a raw SQL record. Schemas then read the column they need through
 * GetValueObject.
 */
using System;
using System.Data;

namespace GovernMetadata.Model.Values
{
    /// <summary>The value columns of one GM_Metadata row.</summary>
    public class MetadataValue
    {
        public string ValueText { get; set; }
        public bool? ValueBool { get; set; }
        public Guid? ValueTermId { get; set; }
        public int? ValuePrincipalId { get; set; }

        /// <summary>
        /// Copies only the value columns; the ids and the name are dropped.
        /// </summary>
        public static MetadataValue FromGM_Metadata(GM_Metadata metadata)
        {
            return new MetadataValue
            {
                ValueText = metadata.ValueText,
                ValueBool = metadata.ValueBool,
                ValueTermId = metadata.ValueTermId,
                ValuePrincipalId = metadata.ValuePrincipalId
            };
        }

        /// <summary>
        /// The "as" casts turn DBNull into null. A column of another CLR type, such as a bigint
        /// read as long, also gives null rather than throwing.
        /// </summary>
        public static MetadataValue FromDataRecord(IDataRecord row)
        {
            return new MetadataValue
            {
                ValueText = row["ValueText"] as string,
                ValueBool = row["ValueBool"] as bool?,
                ValueTermId = row["ValueTermId"] as Guid?,
                ValuePrincipalId = row["ValuePrincipalId"] as int?
            };
        }
    }
}
