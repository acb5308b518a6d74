/*
 * Opens a print-job zip archive for reading, writes its first .png entry to the image path and
 * returns its first .json entry deserialized as PrintJobProperties3D. The preview is written
 * before the JSON is looked up, so the image file already exists when a missing or bad JSON entry
 * makes the call fail.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Spooler.Domain;

namespace Spooler.ReceivingPipeline.Parser3D;

public class Parser3D : IParser3D
{
    public async Task<PrintJobProperties3D> Parse(string pathToJob, string pathToImage, CancellationToken cancellationToken)
    {
        await using var jobStream = File.Open(pathToJob, FileMode.Open, FileAccess.Read, FileShare.Read);
        var archive = new ZipArchive(jobStream);
        // First throws InvalidOperationException when no entry name ends in .png; the match is
        // case-sensitive, so an entry named preview.PNG is skipped.
        var previewEntry = archive.Entries.First(e => e.Name.EndsWith(".png"));
        await ExtractPreviewFromEntry(previewEntry, pathToImage, cancellationToken);
        var jsonEntry = archive.Entries.First(e => e.Name.EndsWith(".json"));
        return await DeserializeProperties3DFromEntry(jsonEntry, cancellationToken);
    }
        
    private async Task<PrintJobProperties3D> DeserializeProperties3DFromEntry(ZipArchiveEntry entry, CancellationToken cancellationToken)
    {
        await using var json = entry.Open();
        await using var jsonData = new MemoryStream();
        await json.CopyToAsync(jsonData, cancellationToken).ConfigureAwait(false);
        // The whole entry is buffered in memory and decoded as UTF-8 before Json.NET parses it.
        string jsonString = Encoding.UTF8.GetString(jsonData.ToArray());
        return JsonConvert.DeserializeObject<PrintJobProperties3D>(jsonString);
    }
        
    private async Task ExtractPreviewFromEntry(ZipArchiveEntry entry, string pathToImage, CancellationToken cancellationToken)
    {
        await using var preview = entry.Open();
        await using var previewFile = new FileStream(pathToImage, FileMode.Create);
        await preview.CopyToAsync(previewFile, cancellationToken).ConfigureAwait(false);
    }
}
