// Stand-in: the JSON helpers on HttpClient that the pages call (GetJsonAsync, PostJsonAsync,
// PutJsonAsync) belong to a Blazor package that no registry here serves. These three hand the
// work on to System.Net.Http.Json.
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace Microsoft.AspNetCore.Components
{
    public static class HttpClientJsonExtensions
    {
        public static Task<T> GetJsonAsync<T>(this HttpClient httpClient, string requestUri)
            => httpClient.GetFromJsonAsync<T>(requestUri);

        public static async Task PostJsonAsync(this HttpClient httpClient, string requestUri, object content)
            => (await httpClient.PostAsJsonAsync(requestUri, content)).EnsureSuccessStatusCode();

        public static async Task PutJsonAsync(this HttpClient httpClient, string requestUri, object content)
            => (await httpClient.PutAsJsonAsync(requestUri, content)).EnsureSuccessStatusCode();
    }
}
