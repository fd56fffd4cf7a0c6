using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Threading.Tasks;

namespace TalbeTra.Modules.Telemetry
{
    public static class TaskExtensions
    {
        public static async void FireAndForget(this Task task)
        {
            try
            {
                await task.ConfigureAwait(false);
            }
            catch (Exception e)
            {
#if DEBUG
                System.Windows.Forms.MessageBox.Show(e.Message);
#endif
            }
        }
    }

    static class YandexMetrikaEventNames
    {
        public static string PluginOpened = "plugin_opened";
        public static string ExportAirExchange = "export_air_exchange";
        public static string ImportAirExchange = "import_air_exchange";
        public static string ExportAerodynamics = "export_aerodynamics";
        public static string SumConsumptions = "sum_consumptions";
        public static string SelectSections = "select_sections";
        public static string UpdateFittings = "update_fittings";
        public static string ExportHeatInflows = "export_heat_inflows";
    }

    static class YandexMetrikaEventSender
    {
        private static readonly string BaseAddress;
        private static readonly string AccessToken;
        private static readonly int CounterId;

        private static readonly string DisablerFileName;

        private static readonly HttpClient m_httpClient;

        static YandexMetrikaEventSender()
        {
            BaseAddress = @"https://mc.yandex.ru/collect/";
            AccessToken = @"YOUR_MEASUREMENT_TOKEN";
            CounterId = 0;
            DisablerFileName = ".telemetry_off";

            ForceModernTlsConfiguration();

            m_httpClient = new HttpClient
            {
                BaseAddress = new Uri(BaseAddress),
                Timeout = TimeSpan.FromSeconds(10),
            };
        }

        private static void ForceModernTlsConfiguration()
        {
            var currentProtocol = ServicePointManager.SecurityProtocol;

            try
            {
                if (currentProtocol != SecurityProtocolType.SystemDefault)
                {
                    ServicePointManager.SecurityProtocol =
                        currentProtocol |
                        SecurityProtocolType.Tls12;
                }

                ServicePointManager.Expect100Continue = false;
            }
            catch
            {
                // Fallback для старых систем
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            }
        }

        private static string GetCid()
        {
            try
            {
                // Получаем SID пользователя
                string sid;
                using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
                    sid = identity.User.Value;

                // Оставляем только цифры и берём последние 19 символов
                string digitsOnly = new string(sid.Where(char.IsDigit).ToArray());
                return digitsOnly.Substring(digitsOnly.Length - 19, 19);
            }
            catch (Exception)
            {
                return new string('0', 19);
            }
        }

        private static string BuildRequest(Dictionary<string, string> parameters)
        {
            List<string> parts = new List<string>();
            foreach (var keyValue in parameters)
            {
                parts.Add(keyValue.Key + "=" + keyValue.Value);
            }

            return @"?" + string.Join("&", parts);
        }

        private static async Task SendRequestAsync(string request)
        {
            if (System.IO.File.Exists(Path.Combine(Utils.PluginFolder, DisablerFileName)))
            {
                return;
            }

            try
            {
                await m_httpClient.GetAsync(request).ConfigureAwait(false);
            }
            catch (HttpRequestException)
            {
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception)
            {
            }
        }

        public static async Task SendPageViewAsync()
        {
            Dictionary<string, string> queryParams = new Dictionary<string, string>
            {
                ["tid"] = CounterId.ToString(),
                ["cid"] = GetCid(),
                ["t"] = "pageview",
                ["ms"] = AccessToken
            };

            var request = BuildRequest(queryParams);

            await SendRequestAsync(request);
        }

        private static async Task SendEventAsync(string eventName)
        {
            Dictionary<string, string> queryParams = new Dictionary<string, string>
            {
                ["tid"] = CounterId.ToString(),
                ["cid"] = GetCid(),
                ["t"] = "event",
                ["ea"] = eventName,
                ["params"] = "{\"plugin_version\":\"" + Utils.PluginVersion + "\"}",
                ["ms"] = AccessToken
            };

            var request = BuildRequest(queryParams);

            await SendRequestAsync(request);
        }

        public static async Task SendPluginOpenedEventAsync()
        {
            await SendEventAsync(YandexMetrikaEventNames.PluginOpened);
        }

        public static async Task SendExportAirExchangeEventAsync()
        {
            await SendEventAsync(YandexMetrikaEventNames.ExportAirExchange);
        }

        public static async Task SendImportAirExchangeEventAsync()
        {
            await SendEventAsync(YandexMetrikaEventNames.ImportAirExchange);
        }

        public static async Task SendExportAerodynamicsEventAsync()
        {
            await SendEventAsync(YandexMetrikaEventNames.ExportAerodynamics);
        }

        public static async Task SendSumConsumptionsEventAsync()
        {
            await SendEventAsync(YandexMetrikaEventNames.SumConsumptions);
        }

        public static async Task SendSelectSectionsEventAsync()
        {
            await SendEventAsync(YandexMetrikaEventNames.SelectSections);
        }

        public static async Task SendUpdateFittingsEventAsync()
        {
            await SendEventAsync(YandexMetrikaEventNames.UpdateFittings);
        }

        public static async Task SendExportHeatInflowsEventAsync()
        {
            await SendEventAsync(YandexMetrikaEventNames.ExportHeatInflows);
        }
    }
}
