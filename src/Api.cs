/*
 * Static HTTP helper that resolves a relative path against Base and returns the response body as a
 * string, for GET or for a JSON POST, through one shared HttpClient. The status code is not
 * inspected, so callers judge success from the body alone.
 */
using System.Net.Http;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace Pen_Paper_Main;

public static class Api
{
    public static string Base = "http://localhost/api";
    private static readonly HttpClient _http = new();

    private static string BuildUrl(string pathOrUrl)
    {
        if (string.IsNullOrWhiteSpace(pathOrUrl)) return Base;
        // Absolute URL? keep it.
        if (pathOrUrl.StartsWith("http://", System.StringComparison.OrdinalIgnoreCase) ||
            pathOrUrl.StartsWith("https://", System.StringComparison.OrdinalIgnoreCase))
            return pathOrUrl.Trim();

        // Otherwise join with Base (handles trailing/leading slashes)
        var baseTrim = Base.EndsWith("/") ? "" : "/";
        var rel = pathOrUrl.TrimStart('/');
        return Base + baseTrim + rel;
    }

    public static async Task<string> GetStringAsync(string pathOrUrl)
    {
        var url = BuildUrl(pathOrUrl);
        var resp = await _http.GetAsync(url);
        return await resp.Content.ReadAsStringAsync();
    }

    public static async Task<string> PostJsonAsync(string pathOrUrl, object payload)
    {
        var url = BuildUrl(pathOrUrl);
        var content = new StringContent(JsonSerializer.Serialize(payload), Encoding.UTF8, "application/json");
        var resp = await _http.PostAsync(url, content);
        return await resp.Content.ReadAsStringAsync();
    }
}
