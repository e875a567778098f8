// Stand-in for Unity Services Core (Unity.Services.Core, .Core.Environments) and Authentication
// (Unity.Services.Authentication), in memory. Anonymous sign-in gives a new player id per profile.
// A test acts as a second player through profiles, as Unity's SwitchProfile does (here without signing out first;
// each profile keeps its own sign-in): after `await UnityServices.InitializeAsync()`,
//   AuthenticationService.Instance.SwitchProfile("second"); await AuthenticationService.Instance.SignInAnonymouslyAsync();
//   ... LobbyService / RelayService calls now act as that player ...; AuthenticationService.Instance.SwitchProfile("default");
// With the environment variable KINECTRIS_OFFLINE=1 the services cannot be reached: every request (sign-in, lobby,
// relay) fails as a web request to an unreachable server does.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Unity.Services.Core;

namespace Unity.Services.Core
{
    public enum ServicesInitializationState { Uninitialized, Initializing, Initialized }

    public class InitializationOptions { internal string environmentName = "production"; }

    public static class UnityServices
    {
        public static ServicesInitializationState State { get; private set; }
        internal static string EnvironmentName { get; private set; }

        public static Task InitializeAsync(InitializationOptions options = null)
        {
            EnvironmentName = (options ?? new InitializationOptions()).environmentName;
            State = ServicesInitializationState.Initialized;
            return Task.CompletedTask;
        }
    }

    /// <summary>Runs a service request; a refusal ends up in the returned task, as with a web request.</summary>
    internal static class ServiceRequest
    {
        internal static Task<T> Run<T>(Func<T> work)
        {
            try
            {
                if (Environment.GetEnvironmentVariable("KINECTRIS_OFFLINE") == "1") throw new HttpRequestException("The Unity services cannot be reached.");
                return Task.FromResult(work());
            }
            catch (Exception e) { return Task.FromException<T>(e); }
        }
        internal static Task Run(Action work) => Run(() => { work(); return true; });
    }
}

namespace Unity.Services.Core.Environments
{
    public static class EnvironmentsOptionsExtensions
    {
        public static InitializationOptions SetEnvironmentName(this InitializationOptions options, string environmentName)
        {
            options.environmentName = environmentName;
            return options;
        }
    }
}

namespace Unity.Services.Authentication
{
    public sealed class AuthenticationService
    {
        private static readonly AuthenticationService instance = new AuthenticationService();
        private readonly Dictionary<string, string> playerIds = new Dictionary<string, string>();
        private string profile = "default";

        /// <summary>The service, once UnityServices is initialised; null before.</summary>
        public static AuthenticationService Instance => UnityServices.State == ServicesInitializationState.Initialized ? instance : null;
        /// <summary>The signed-in player of the current profile, or null.</summary>
        internal static string CurrentPlayerId => instance.PlayerId;

        public bool IsSignedIn => playerIds.ContainsKey(profile);
        public string PlayerId => playerIds.TryGetValue(profile, out string id) ? id : null;

        public Task SignInAnonymouslyAsync() => ServiceRequest.Run(() =>
        {
            if (IsSignedIn) throw new InvalidOperationException("The player is already signed in.");
            playerIds[profile] = Guid.NewGuid().ToString("N");
        });

        public void SwitchProfile(string profile) => this.profile = profile;
    }
}
