using System.IO;
using RestSharp;

namespace GalriTia.Web.Extensions
{
    /// <summary>
    /// Override of the default version to fix a problem with ContentLength being set wrong on Posts
    /// </summary>
    public static class RestSharpExtensions
    {
        /// <summary>
        /// Adds a file part and then sets its content length from the file on disk. A missing path
        /// throws, and so does a name that matches no part.
        /// </summary>
        public static IRestRequest AddFileWithContentLength(this IRestRequest request, string name, string path)
        {
            request.AddFile(name, path);

            request.Files.Find(file => file.Name == name).ContentLength = new FileInfo(path).Length;

            return request;
        }
    }
}
