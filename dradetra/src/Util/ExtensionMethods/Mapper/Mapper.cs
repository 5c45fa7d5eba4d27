using dradetra.Services.DTOs.Shared;
using dradetra.ViewModels.ControlModels;
using dradeTra.SharedKernel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace dradetra.Util.ExtensionMethods.Mapper
{
    public static class Mapper
    {
        /// <summary>
        /// One "&lt;group&gt; Servers" entry per group, holding the IPs of all its countries, then
        /// one entry per country.
        /// </summary>
        public static IEnumerable<CountryServerItem> ToCountryServerItems(this ApplicationDataDto data)
        {
            var countries = data.countries ?? new List<CountryDto>();
            var groups = countries.Where(c => !string.IsNullOrEmpty(c.group)).GroupBy(c => c.group)
                .Select(g => new CountryServerItem
                {
                    Name = g.Key + " Servers",
                    // Only the countries that CountrySelected takes on their own (not level -1 or -10).
                    IPs = g.Where(c => c.connection_level != -1 && c.connection_level != -10).SelectMany(c => c.ips ?? new string[0]).ToArray(),
                    ConnectionLevel = g.Max(c => c.connection_level)
                });
            return groups.Concat(countries.Select(c => new CountryServerItem
            {
                Name = c.name,
                IPs = c.ips ?? new string[0],
                ConnectionLevel = c.connection_level
            }));
        }

        /// <summary>
        /// The usable entry (with IPs, level not negative) of the highest level, the first of equals.
        /// </summary>
        public static CountryServerItem GetBestServerOrDefault(this IEnumerable<CountryServerItem> items)
        {
            return items?.Where(x => x.IPs != null && x.IPs.Length > 0 && x.ConnectionLevel >= 0)
                .OrderByDescending(x => x.ConnectionLevel).FirstOrDefault();
        }

        /// <summary>
        /// False when the app's Version is older than the version the backend asks for.
        /// </summary>
        public static bool CheckVersion(this ApplicationDataDto data)
        {
            if (!Version.TryParse(data.version, out var required))
                return true;
            return Version.TryParse(Properties.Settings.Default.Version, out var current) && current >= required;
        }

        public static void _SetProtocol(this SettingsDto settings, string protocol)
        {
            settings.Protocol = VpnProtocolsExtension.FromString(protocol);
        }
    }
}
