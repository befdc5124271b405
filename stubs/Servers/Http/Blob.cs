// Stand-in for an Azure blob storage container reached through a SAS URL (prefix /blob):
// PUT /blob/{container}/{name}?<sas> with "x-ms-blob-type: BlockBlob" stores the blob and answers
// 201 Created (403 without a SAS signature, 400 without the blob type); GET gives it back. Blobs are
// kept in memory while the stand-in runs; the HO Toolbox stand-in stores uploaded price lists here.
using System.Collections.Concurrent;

namespace Servers.Http;

public static class Blob
{
    static readonly ConcurrentDictionary<string, byte[]> blobs = new();

    public static void Put(string container, string name, byte[] data) => blobs[container + "/" + name] = data;

    public static void Map(IEndpointRouteBuilder app)
    {
        app.MapPut("/blob/{container}/{**name}", async (HttpRequest rq, string container, string name) =>
        {
            if (string.IsNullOrEmpty(rq.Query["sig"])) return Results.Text("AuthenticationFailed: the SAS signature is missing.", statusCode: 403);
            if (rq.Headers["x-ms-blob-type"] != "BlockBlob") return Results.Text("MissingRequiredHeader: x-ms-blob-type", statusCode: 400);
            using var ms = new MemoryStream();
            await rq.Body.CopyToAsync(ms);
            Put(container, name, ms.ToArray());
            return Results.StatusCode(201);
        });
        app.MapGet("/blob/{container}/{**name}", (string container, string name)
            => blobs.TryGetValue(container + "/" + name, out var b) ? Results.Bytes(b) : Results.NotFound());
    }
}
