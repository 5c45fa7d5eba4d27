/*
 * Plain data classes that Newtonsoft.Json maps to and from the payload field of pipe messages.
 * Each JsonProperty string fixes the snake_case key used on the wire, so renaming a C# property is
 * harmless, but changing an attribute string breaks the other side. PipeMessage factories turn
 * these objects into JSON, and PipeMessage.GetPayload reads them back.
 */
using Newtonsoft.Json;

namespace dradeTra.SharedKernel.Dto
{
    public sealed class StartupAddPayload
    {
        [JsonProperty("path")] public string ExecutablePath { get; set; }
    }

    public sealed class KillSwitchPayload
    {
        [JsonProperty("enabled")] public bool Enabled { get; set; }
    }

    public sealed class TapEnsurePayload
    {
        [JsonProperty("tapctl_path")] public string TapCtlPath { get; set; }
        [JsonProperty("oemvista_path")] public string OemVistaInfPath { get; set; }
        [JsonProperty("tapinstall_path")] public string TapInstallPath { get; set; }
    }

    public sealed class TapEnsureResult
    {
        [JsonProperty("exists")] public bool Exists { get; set; }
    }

    public sealed class OpenVpnConfigurePayload
    {
        [JsonProperty("openvpn_path")] public string OpenVpnPath { get; set; }
        [JsonProperty("ovpn_path")] public string OvpnPath { get; set; }
        [JsonProperty("username")] public string Username { get; set; }
        [JsonProperty("password")] public string Password { get; set; }
        [JsonProperty("enable_smartcard")] public bool EnableSmartCard { get; set; }
        /// <summary>
        /// Newtonsoft keeps the initializer value when the key is absent, so a payload without
        /// max_retries yields 10, while an explicit 0 stays 0.
        /// </summary>
        [JsonProperty("max_retries")] public int MaxRetries { get; set; } = 10;
    }

    public sealed class OpenVpnWriteOvpnPayload
    {
        [JsonProperty("path")] public string Path { get; set; }
        [JsonProperty("contents")] public string Contents { get; set; }
    }

    public sealed class WireGuardConfigurePayload
    {
        [JsonProperty("conf")] public string Configuration { get; set; }
        /// <summary>
        /// As in the OpenVPN payload, an omitted max_retries means 10.
        /// </summary>
        [JsonProperty("max_retries")] public int MaxRetries { get; set; } = 10;
    }

    public sealed class StatePayload
    {
        [JsonProperty("state")] public VpnState State { get; set; }
    }

    public sealed class BoolPayload
    {
        [JsonProperty("value")] public bool Value { get; set; }
    }

    /// <summary>
    /// Pipe payload for vpn.* push events (Service -> UI).
    /// </summary>
    public sealed class VpnEventPayload
    {
        [JsonProperty("state")] public VpnState State { get; set; }
        [JsonProperty("ip")] public string PublicIp { get; set; }
        [JsonProperty("protocol")] public string Protocol { get; set; }
        /// <summary>
        /// Unlike VpnTunnelEventArgs, the protocol here is a string rather than a VpnProtocols
        /// value, so mapping between the two needs a conversion.
        /// </summary>
        [JsonProperty("attempt")] public int RetryAttempt { get; set; }
        [JsonProperty("max")] public int MaxRetries { get; set; }
        [JsonProperty("note")] public string Note { get; set; }
    }
}
