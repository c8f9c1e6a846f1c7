/*
 * Registers the licensing client stack in a service collection: a configuration source, a shared
 * token cache, factories for auth providers and clients, and two named HttpClients with timeout
 * and retry policies. Each public entry point adds an IGenesisConfiguration in its own way, then
 * goes through SetupGenesisClient, which adds the rest.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Polly;
using Quabevia.Licensing.Genesis.Authentication;

namespace Quabevia.Licensing.Genesis
{
    public static class DependencyInjection
    {
        public static IHttpClientBuilder ConfigureGenesisHttpClient(this IServiceCollection service)
        {
            // The timeout handler is added first, so it sits outside the retry handler: the 15
            // seconds cover the first attempt and both retries together. Transient failures
            // (network errors, 5xx and 408) are retried after 100 ms and then after 1 s.
            return service.AddHttpClient("GenesisClient")
                .AddPolicyHandler(Policy.TimeoutAsync<System.Net.Http.HttpResponseMessage>(TimeSpan.FromSeconds(15)))
                .AddTransientHttpErrorPolicy(builder => builder.WaitAndRetryAsync(new[] {
                    TimeSpan.FromMilliseconds(100),
                    TimeSpan.FromSeconds(1)
                    ,
                }));
        }

        public static IServiceCollection AddGenesisClientFromConfig(this IServiceCollection services)
        {
            return services.AddSingleton<IGenesisConfiguration, DynamicGenesisConfiguration>().SetupGenesisClient<GenesisClient>();
        }

        public static IServiceCollection AddGenesisClient(this IServiceCollection services, IGenesisConfiguration configuration)
        {
            return services.AddGenesisClient<GenesisClient>(configuration);
        }

        public static IServiceCollection AddGenesisClient<T>(this IServiceCollection services, IGenesisConfiguration configuration)
            where T: class, IGenesisClient, new()
        {
            // The given instance is registered as it is and shared by every client the factory
            // builds.
            return services.AddSingleton(configuration).SetupGenesisClient<T>();
        }

        private static IServiceCollection SetupGenesisClient<T>(this IServiceCollection services)
            where T : class, IGenesisClient, new()
        {
            services.AddSingleton<TokenCacheManager>();
            services.AddSingleton<IGenesisClientFactory, GenesisClientFactory<T>>();
            services.AddSingleton<IAuthProviderFactory, AuthProviderFactory>();

            services.ConfigureGenesisHttpClient();
            // The auth provider client has the same outer 15-second timeout but slower retries,
            // after 1 s and then 3 s.
            services.AddHttpClient("AuthProvider")
                .AddPolicyHandler(Policy.TimeoutAsync<System.Net.Http.HttpResponseMessage>(TimeSpan.FromSeconds(15)))
                .AddTransientHttpErrorPolicy(builder => builder.WaitAndRetryAsync(new[] {
                    TimeSpan.FromSeconds(1),
                    TimeSpan.FromSeconds(3)
                }));

            return services;
        }
    }
}
