// Stand-in for the vendor's licence server, so that MelvaVik.Licensing can be run against a
// server on this machine. It holds no purchases and never issues a code or a token: it reads
// each request into the library's records and refuses it with the LicenseError envelope.
using MelvaVik.Licensing;

var app = WebApplication.CreateBuilder(args).Build();

app.MapPost("/v1/activation/request-code", (RequestActivationCodeRequest request) =>
    Refuse(LicenseErrorCodes.NoEntitlement, $"No purchase is registered for {request.Email}."));
app.MapPost("/v1/activation/activate", (ActivateRequest request) =>
    Refuse(LicenseErrorCodes.CodeInvalid, $"No activation code was issued for {request.Email}."));
app.MapPost("/v1/heartbeat", (HeartbeatRequest request) =>
    Refuse(LicenseErrorCodes.NoEntitlement, $"No purchase is registered for {request.Email}."));

app.Run();

static IResult Refuse(string code, string message) =>
    Results.Json(new LicenseError(code, message), statusCode: StatusCodes.Status403Forbidden);
