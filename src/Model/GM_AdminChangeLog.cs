/*
 * Entity holding a comment together with its creation time and the creating principal's id.
 */
using System;

namespace GovernMetadata.Model
{
    public class GM_AdminChangeLog
    {
        public int Id { get; set; }
        public string Comment { get; set; }
        public DateTimeOffset Created { get; set; }
        public int CreatedBy { get; set; }
    }
}
