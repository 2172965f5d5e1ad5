/*
 * Creates a new ResourceSchemeHandler for every request on the custom scheme named by
 * Configs.Scheme.
 */
using CefSharp;

namespace lanrilin.EventHandlers
{
    class ResourceSchemeHandlerFactory : ISchemeHandlerFactory
    {
        public IResourceHandler Create(IBrowser browser, IFrame frame, string schemeName, IRequest request)
        {
            return new ResourceSchemeHandler();
        }

        public static string SchemeName
        {
            get { return Configs.Scheme; }
        }
    }
}
