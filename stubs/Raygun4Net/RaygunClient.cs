// Stand-in for Mindscape.Raygun4Net's RaygunClient: posts a RaygunMessage as JSON, with the API key
// in the X-ApiKey header, to the endpoint named by RAYGUN_API_ENDPOINT (default: the stand-in service in stubs/RaygunServer).
using System;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace Mindscape.Raygun4Net
{
    public class RaygunClient
    {
        private const string DefaultEndpoint = "http://localhost:5380/entries";

        private static readonly HttpClient _http = new HttpClient();
        private readonly string _apiKey;

        public RaygunClient(string apiKey)
        {
            _apiKey = apiKey;
        }

        public void Send(RaygunMessage message)
        {
            // The endpoint comes from RAYGUN_API_ENDPOINT here; Raygun4Net takes it from its
            // settings.
            var request = new HttpRequestMessage(HttpMethod.Post, Environment.GetEnvironmentVariable("RAYGUN_API_ENDPOINT") ?? DefaultEndpoint);
            request.Headers.Add("X-ApiKey", _apiKey);
            request.Content = new StringContent(JsonSerializer.Serialize(message), Encoding.UTF8, "application/json");
            _http.Send(request).EnsureSuccessStatusCode();
        }

        public void SendInBackground(RaygunMessage message)
        {
            Task.Run(() => Send(message));
        }
    }
}
