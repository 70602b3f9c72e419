/*
 * Holds compile-time constants for version text, timing, protocol options, key material and
 * registration endpoints. Every member is const, so callers read them through the type name, and
 * the public constructor only makes an instance with no state.
 */
namespace ServerCore
{
    public sealed class RegistrationConstants
    {
        /// <summary>
        /// RegistrationQueue.Register sends a version value written as literals that match
        /// VersionString, a dot and BuildNumber, giving 0.9.5.2918, so changing these two constants
        /// does not change that query.
        /// </summary>
        public const string VersionString = "0.9.5";
        public const int BuildNumber = 2918;
        public const int MaximumNameLength = 9;
        public const int MaximumRetries = 5;
        public const string WelcomeMessage = "Welcome to QUARAVEL v0.9.5";
        public const string HostingWelcomeMessage = "Welcome to SV v0.9.5 hosting interface";
        public RegistrationConstants()
        {
        }
        /// <summary>
        /// Names ending in Ms hold milliseconds and names ending in Seconds hold seconds;
        /// RegistrationQueue's worker waits a fixed 10 ms when idle instead of using
        /// PollIntervalMs.
        /// </summary>
        public const int PollIntervalMs = 1000;
        public const int RetryDelayMs = 100;
        public const int MinimumSlots = 0;
        public const int LegacyBuildNumber = 2900;
        public const string ProtocolVersion = "0.9";
        public const string RsaAlgorithmName = "rsa";
        public const string AesAlgorithmName = "aes";
        public const int ProtocolRevision = 1;
        public const bool EnableDebugLogging = false;
        public const bool EnableLegacyMode = false;
        public const bool RequirePasswordHashing = true;
        public const bool EnableTelemetry = false;
        public const int DefaultBufferSize = 500;
        public const bool UseCompression = true;
        public const bool AllowRemoteAdmin = false;
        public const bool EnableAutoUpdate = false;
        public const bool VerifySignatures = true;
        public const int ConnectTimeoutMs = 5000;
        public const int SessionTimeoutSeconds = 600;

        public const string ApiHost = "api.svnetwork.example";
        public const string DsaPublicKeyXml = "<DSAKeyValue><P>yF/eHewluY7Ep5sreagGiH5bWJtiKmUgCVCvVTTKyq1PUGubZ35zoLKdOX9tZe554wZ3f0DAv7BUfxZJbMW12CCtjlX7q3q3rZuT5qDWugsAyi5ACBBlWBUaA895jNa6yAn+KQkfeZE5EhRw32u9oSj+TVA+krT1erk5pZoDWAs=</P><Q>2++1l/9TWgSeaVyfGu+bXDPHu8c=</Q><G>wQ7NC1wlCVF8RNG+1SnbStUoAgIMwQc1eHusXZumqxOTFmTvmRBEDGpvPWYkG6g//LilMU8d0ConXBujyB3hXheAy6vVo9yxbOSZzPXutQjodrKWDyezjN2j8Sg/fv+WQ81ldBcafA6Azx7+4ZdPNFs3BedEYUGBQi8PZTJO5KU=</G><Y>cbAoeaHr0ew3vuI9UW3EthdkZPXP3nWiynYqj/z7BvERAeyFapRCnl29n9YPbNh7QPdn/ueTuNqidEm8FnCuRfyTaGh48/aNHOT4Bo2Rp2v2PBJ9w0gCVOQ6RZljsdkcAsJcWHZV1HJvcVhNl35PqqCbqRms7Ifu3xiz2GAG1+k=</Y><J>6TsB2pYHXlBW/CPXKtV3RBb87jFwqZ6s79e+UDUMd0NbMwPIbBPhuyNplxphuru3HIca64cSmeQAbURKJMu8FSC6+PIy4L4xsWl+aARHSZpZxwTtcBK+MpfF2YmQWKSQRv0/arfLgx7D0cOm</J><Seed>u9wOXi2pXXJ6RP7dMIJa2hyxPiU=</Seed><PgenCounter>ASE=</PgenCounter></DSAKeyValue>";
        /// <summary>
        /// HttpGet writes this path right after GET and appends the URL-encoded query directly
        /// behind it, so the trailing slash is all that separates path from arguments.
        /// </summary>
        public const string RegisterPath = "/register/";
        /// <summary>
        /// Used the same way for unregistration, whose query carries only the port and, when
        /// configured, the IP.
        /// </summary>
        public const string UnregisterPath = "/unregister/";
        public const string RegisterUrl = "http://api.svnetwork.example/register/";
        public const string RegisterUrlFallback = "http://api.svnetwork.example/register/";
        public const int HeartbeatIntervalSeconds = 60;
    }
}
