// Stand-in for the update server: serves the release folder given by --release,
// its files under /AssemblySearcherLatest/master/ and a zip of it as /AssemblySearcherLatest/archive/master.zip.
using System.IO.Compression;

var app = WebApplication.CreateBuilder(args).Build();
var release = Path.GetFullPath(app.Configuration["release"] + Path.DirectorySeparatorChar);

app.MapGet("/AssemblySearcherLatest/master/{**path}", (string path) =>
{
    var file = Path.GetFullPath(Path.Combine(release, path));
    return file.StartsWith(release) && File.Exists(file) ? Results.File(file) : Results.NotFound();
});

app.MapGet("/AssemblySearcherLatest/archive/master.zip", () =>
{
    var zip = new MemoryStream();
    using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
    {
        foreach (var file in Directory.GetFiles(release, "*", SearchOption.AllDirectories))
        {
            archive.CreateEntryFromFile(file, "AssemblySearcherLatest-master/" + Path.GetRelativePath(release, file).Replace('\\', '/'));
        }
    }
    zip.Position = 0;
    return Results.File(zip, "application/zip");
});

app.Run();
