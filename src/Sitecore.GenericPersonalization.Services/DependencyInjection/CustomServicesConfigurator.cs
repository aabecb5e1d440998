/*
 * Registers GenericPersonalizationFacetService as the transient implementation of
 * IGenericPersonalizationFacetService, so each resolution gets a new instance.
 */
using Microsoft.Extensions.DependencyInjection;
using Sitecore.DependencyInjection;

namespace Sitecore.GenericPersonalization.Services.DependencyInjection
{
    internal class CustomServicesConfigurator : IServicesConfigurator
    {
        public void Configure(IServiceCollection serviceCollection)
        {
            serviceCollection.AddTransient<IGenericPersonalizationFacetService, GenericPersonalizationFacetService>();
        }
    }
}
