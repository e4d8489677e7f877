using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace MelvaVik.Licensing;

/// <summary>
/// Talks to the licence server. Every call returns a result instead of throwing: a refusal
/// carries the server's LicenseError, anything else (no answer, a body that isn't an envelope)
/// is LicenseErrorCodes.Unknown.
/// </summary>
public sealed class LicenseClient
{
    private readonly Uri _baseAddress;
    private readonly HttpClient _http;

    public LicenseClient(string? baseAddress, HttpClient? http)
    {
        _baseAddress = new Uri((baseAddress ?? "https://license.vendor.example/").TrimEnd('/') + "/");
        _http = http ?? new HttpClient();
    }

    public Task<LicenseCallResult<RequestActivationCodeResponse>> RequestActivationCodeAsync(
        RequestActivationCodeRequest request, CancellationToken ct = default)
        => PostAsync<RequestActivationCodeRequest, RequestActivationCodeResponse>("v1/activation/request-code", request, ct);

    public Task<LicenseCallResult<ActivateResponse>> ActivateAsync(ActivateRequest request, CancellationToken ct = default)
        => PostAsync<ActivateRequest, ActivateResponse>("v1/activation/activate", request, ct);

    public Task<LicenseCallResult<HeartbeatResponse>> HeartbeatAsync(HeartbeatRequest request, CancellationToken ct = default)
        => PostAsync<HeartbeatRequest, HeartbeatResponse>("v1/heartbeat", request, ct);

    private async Task<LicenseCallResult<TResponse>> PostAsync<TRequest, TResponse>(
        string route, TRequest request, CancellationToken ct)
    {
        try
        {
            using var response = await _http.PostAsJsonAsync(new Uri(_baseAddress, route), request, ct);
            if (response.IsSuccessStatusCode)
                return new(true, await response.Content.ReadFromJsonAsync<TResponse>(ct), null, null);

            var error = await response.Content.ReadFromJsonAsync<LicenseError>(ct);
            return error?.Code != null
                ? new(false, default, error.Code, error.Message)
                : Unknown<TResponse>($"HTTP {(int)response.StatusCode} without an error envelope");
        }
        catch (Exception ex) when (ex is HttpRequestException or JsonException
                                       || (ex is TaskCanceledException && !ct.IsCancellationRequested))
        {
            return Unknown<TResponse>($"{route}: {ex.Message}");
        }
    }

    private static LicenseCallResult<T> Unknown<T>(string message) => new(false, default, LicenseErrorCodes.Unknown, message);
}
