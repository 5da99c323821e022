/*
 * Reads a resource embedded in the executing assembly as text, finding it by the end of its
 * manifest name, and gives null when no stream opens.
 */
using System.IO;
using System.Linq;
using System.Reflection;

namespace GovernMetadata.BLL.V1.Infrastructure.EmbeddedResources
{
    public static class EmbeddedResourceUtility
    {
        public static string GetEmbeddedResource(string resource)
        {
            var assembly = Assembly.GetExecutingAssembly();

            // The path is turned into manifest form. For example, "Sql/Get Items.sql" matches a
            // name ending "Sql.Get_Items.sql". First throws when nothing matches and takes the
            // earliest name when several share the suffix.
            var resourceFullName = assembly.GetManifestResourceNames().First(x => x.EndsWith(resource.Replace(" ", "_").Replace("\\", ".").Replace("/", ".")));

            using (var stream = assembly.GetManifestResourceStream(resourceFullName))
            {
                if (stream == null)
                {
                    return null;
                }

                using (var reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    }
}
