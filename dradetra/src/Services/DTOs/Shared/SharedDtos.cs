using System.Collections.Generic;
using dradeTra.SharedKernel;
using Newtonsoft.Json;

namespace dradetra.Services.DTOs.Shared
{
    public class ApplicationDataDto
    {
        public SettingsDto settings { get; set; }
        /// <summary>
        /// A VpnProtocols name; SettingsDto._SetProtocol keeps it.
        /// </summary>
        public string protocol { get; set; }
        public bool is_premium { get; set; }
        /// <summary>
        /// Milliseconds since the Unix epoch.
        /// </summary>
        public long expires_date_ms { get; set; }
        /// <summary>
        /// The oldest app version the backend still serves.
        /// </summary>
        public string version { get; set; }
        public List<CountryDto> countries { get; set; }
    }

    public class CountryDto
    {
        public string name { get; set; }
        public string[] ips { get; set; }
        public int connection_level { get; set; }
        /// <summary>
        /// Countries of one group also appear together as "&lt;group&gt; Servers".
        /// </summary>
        public string group { get; set; }
    }

    public class SettingsDto
    {
        public string terms_of_use_url { get; set; }
        public string privacy_policy_url { get; set; }
        public string support_url { get; set; }
        public string download_url { get; set; }
        public int openvpn_port { get; set; }
        public string openvpn_ca { get; set; }
        [JsonIgnore] public VpnProtocols Protocol { get; set; }
    }

    public class ErrorMessageDto
    {
        public string message { get; set; }
    }

    public class ErrorMessageContainterDto
    {
        public string message { get; set; }
        public List<ErrorMessageDto> errors { get; set; }
    }
}
