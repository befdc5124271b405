// Stand-in HTTP host: health route, so a test fixture can check that the HTTP side is up.
// Other HTTP stand-ins go in their own files in this folder (namespace Servers.Http), each a
// static class with "public static void Map(IEndpointRouteBuilder app)" mapping its own prefix.
namespace Servers.Http;

public static class Health
{
    public static void Map(IEndpointRouteBuilder app) => app.MapGet("/health", () => Results.Text("OK"));
}
