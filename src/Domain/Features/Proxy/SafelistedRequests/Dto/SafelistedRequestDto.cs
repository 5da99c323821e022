/*
 * A read-only view of one safelist entry, as returned by GetAllSafelistedRequests.
 */
namespace GovernMetadata.BLL.V1.Domain.Features.Proxy.SafelistedRequests.Dto
{
    public class SafelistedRequestDto
    {
        public int Id { get; set; }
        public string Url { get; set; }
        public string Method { get; set; }
    }
}
