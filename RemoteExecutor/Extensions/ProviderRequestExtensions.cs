/*
 * Maps the provider name carried by a request to a new instance of one of three visual providers.
 * It compares the name exactly against each provider type's assembly-qualified name.
 */
using Activities.Desktop.Core;
using Activities.Desktop.Core.Java;
using Activities.Desktop.Core.Sap;
using VisualProvider;
using VisualProvider.Remote.Commands;

namespace RemoteExecutor.Extensions
{
    internal static class ProviderRequestExtensions
    {
        internal static IVisualProviderXPath GetVisualProvider(this IProviderRequest request)
        {
            var name = request.Provider;
            if (name == typeof(WindowsDesktopProvider).AssemblyQualifiedName)
            {
                return new WindowsDesktopProvider();
            }

            if (name == typeof(SapGuiProvider).AssemblyQualifiedName)
            {
                return new SapGuiProvider();
            }

            if (name == typeof(JavaProvider).AssemblyQualifiedName)
            {
                return new JavaProvider();
            }

            // Any other name yields null, including null or the same type name with a different
            // assembly version; callers report it as Unknown_Provider.
            return null;
        }
    }
}
