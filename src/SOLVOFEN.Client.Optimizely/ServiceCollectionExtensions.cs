/*
 * Registers the module with the service container: a singleton settings service, the module as a
 * protected shell module, and the two role-based authorization policies that the menu items
 * reference by name.
 */
using EPiServer.Authorization;
using EPiServer.Shell.Modules;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using System;
using System.Linq;
using System.Text.Encodings.Web;
using SOLVOFEN.Client.Optimizely;

namespace EPiServer.DependencyInjection
{
	public static class ServiceCollectionExtensions
	{ 
		
		public static IServiceCollection AddAlteviaApi(this IServiceCollection services)
		{
			// Because the service is a singleton, settings stored through SetCurrentSettings are
			// shared across all requests for the life of the process.
			services.AddSingleton<IAlteviaApiService, AlteviaApiService>();

			services.Configure<ProtectedModuleOptions>(
				pm =>
				{
					// The case-insensitive check stops the module from being added twice if it is
					// already listed.
					if (!pm.Items.Any(i => i.Name.Equals("SOLVOFEN.Client.Optimizely", StringComparison.OrdinalIgnoreCase)))
					{
						pm.Items.Add(new ModuleDetails { Name = "SOLVOFEN.Client.Optimizely" });
					}
				});

			// TryAddPolicy leaves any existing policy with the same name unchanged. RequireRole
			// with several roles passes when the user has any one of them.
			services.Configure<AuthorizationOptions>(
				x => x.TryAddPolicy("episerver:gpiapi", p => p.RequireRole(new string[] { "ALTEVIAAdminVirtualRole", "ALTEVIATranslatorVirtualRole" })));

			services.Configure<AuthorizationOptions>(
			   x => x.TryAddPolicy("episerver:gpiapiAdmin", p => p.RequireRole(new string[] { "ALTEVIAAdminVirtualRole" })));

			return services;
		}
	}
}
