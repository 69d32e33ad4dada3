// Stand-in for Optimizely CMS's service locator and its service registration.
using System;
using System.IO;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Framework.Localization;
using EPiServer.Notification;
using Microsoft.Extensions.DependencyInjection;

namespace EPiServer.ServiceLocation
{
    public class ServiceLocator
    {
        private readonly IServiceProvider provider;

        private ServiceLocator(IServiceProvider provider)
        {
            this.provider = provider;
        }

        public static ServiceLocator Current { get; private set; }

        public static void SetServiceProvider(IServiceProvider provider)
        {
            Current = new ServiceLocator(provider);
        }

        public T GetInstance<T>()
        {
            return provider.GetRequiredService<T>();
        }
    }

    public static class CmsStandInServiceCollectionExtensions
    {
        // Puts the CMS stand-in into a host's services, with the host's enabled languages (the first is the master language).
        public static IServiceCollection AddCmsStandIn(this IServiceCollection services, params string[] languages)
        {
            services.AddHttpContextAccessor();
            services.AddSingleton<InMemoryContentStore>();
            services.AddSingleton<IContentLoader>(s => s.GetRequiredService<InMemoryContentStore>());
            services.AddSingleton<IContentRepository>(s => s.GetRequiredService<InMemoryContentStore>());
            services.AddSingleton<IContentVersionRepository>(s => s.GetRequiredService<InMemoryContentStore>());
            services.AddSingleton<IContentCacheRemover>(s => s.GetRequiredService<InMemoryContentStore>());
            services.AddSingleton<IPublishedStateAssessor>(s => s.GetRequiredService<InMemoryContentStore>());
            services.AddSingleton<ContentAssetHelper>();
            services.AddSingleton<ILanguageBranchRepository>(new LanguageBranchRepository(languages));
            services.AddSingleton(new LocalizationService(Path.Combine(AppContext.BaseDirectory, "lang")));
            services.AddSingleton<INotifier, InMemoryNotifier>();
            return services;
        }
    }
}
