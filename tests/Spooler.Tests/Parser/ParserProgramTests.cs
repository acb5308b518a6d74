using System.Diagnostics;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Spooler.Domain;
using Xunit;

namespace Spooler.Tests.Parser;

/// <summary>
/// Runs the built Parser program (with the native stand-ins beside it) as the spooler starts it.
/// </summary>
public sealed class ParserProgramTests : IDisposable
{
    private const string CorrelationId = "4f1c2a1e-0000-4000-8000-000000000001";

    private const string Pdf =
        "%PDF-1.4\n1 0 obj\n<< /Type /Catalog /Pages 2 0 R >>\nendobj\n" +
        "2 0 obj\n<< /Type /Pages /Kids [3 0 R 4 0 R] /Count 2 /MediaBox [0 0 612 792] >>\nendobj\n" +
        "3 0 obj\n<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595.28 841.89] /Contents 5 0 R >>\nendobj\n" +
        "4 0 obj\n<< /Type /Page /Parent 2 0 R >>\nendobj\n" +
        "5 0 obj\n<< /Length 21 >>\nstream\n1 0 0 rg 0 0 9 9 re f\nendstream\nendobj\n" +
        "trailer\n<< /Root 1 0 R >>\n%%EOF\n";

    private const string PostScript =
        "%!PS-Adobe-3.0\n%%Pages: 3\n%%DocumentMedia: A3 842 1191 0 () ()\n%%EndComments\n" +
        "%%Page: 1 1\nshowpage\n%%Page: 2 2\nshowpage\n%%Page: 3 3\nshowpage\n%%EOF\n";

    private const string Pcl =
        "\u001b%-12345X@PJL SET COPIES=2\r\n@PJL ENTER LANGUAGE=PCL\r\n\u001bE\u001b&l26APage one\fPage two\f\u001bE\u001b%-12345X";

    private readonly string directory = Directory.CreateTempSubdirectory("parser-tests").FullName;

    public void Dispose() => Directory.Delete(directory, true);

    [Theory]
    [InlineData("job.pdf", Pdf, "Pdf", 2, 1, true)]
    [InlineData("job.pcl", Pcl, "Pjl Pcl", 2, 2, false)]
    public void Parse_PrintsTheJobPropertiesTheSpoolerReads(string name, string job, string languages, int pages, int copies, bool color)
    {
        var path = Path.Combine(directory, name);
        File.WriteAllText(path, job, Encoding.Latin1);

        var (exitCode, output) = Run(["parse", "-c", CorrelationId, "-i", path, "-l", .. languages.Split(' ')]);

        Assert.Equal(0, exitCode);
        var properties = JsonConvert.DeserializeObject<PrintJobProperties>(output, new StringEnumConverter())!;
        Assert.Equal(pages, properties.PageCount);
        Assert.Equal(copies, properties.CopiesCount);
        Assert.Equal(color, properties.IsColor);
        var expectedSizes = name switch
        {
            "job.pdf" => new[] { (210, 297), (215, 279) },
            _ => new[] { (210, 297) },
        };
        Assert.Equal(expectedSizes, properties.PaperFormats.Select(format => (format.Size.Width, format.Size.Height)));
    }

    [Fact]
    public void Parse_OfAJobInAnotherFormat_Exits1()
    {
        var path = Path.Combine(directory, "job.ps");
        File.WriteAllText(path, PostScript);

        Assert.Equal(1, Run(["parse", "-c", CorrelationId, "-i", path, "-l", "Pdf"]).ExitCode);
    }

    [Fact]
    public void Render_WritesAPreviewOfTheFirstPageAtTheGivenDpi()
    {
        var path = Path.Combine(directory, "job.pdf");
        var image = Path.Combine(directory, "preview.png");
        File.WriteAllText(path, Pdf);

        var (exitCode, _) = Run(["render", "-c", CorrelationId, "-i", path, "-o", image, "-l", "Pdf", "-d", "36"]);

        Assert.Equal(0, exitCode);
        var header = File.ReadAllBytes(image);
        Assert.Equal("\u0089PNG", Encoding.Latin1.GetString(header, 0, 4));
        // Width and height of A4 at 36 dpi.
        Assert.Equal((298, 421), (ReadBigEndian(header, 16), ReadBigEndian(header, 20)));
    }

    [Fact]
    public void Modify_WithLanguagesOfNoSupportedFormat_Exits1()
    {
        Assert.Equal(1, Run(["modify", "-c", CorrelationId, "-l", "Pjl"]).ExitCode);
    }

    [Fact]
    public void BadArgument_Exits2()
    {
        Assert.Equal(2, Run(["parse", "-c", CorrelationId, "-i", "job.pdf", "-l", "pdf"]).ExitCode);
    }

    private static int ReadBigEndian(byte[] bytes, int offset) =>
        bytes[offset] << 24 | bytes[offset + 1] << 16 | bytes[offset + 2] << 8 | bytes[offset + 3];

    private (int ExitCode, string Output) Run(string[] arguments)
    {
        var startInfo = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "Parser"))
        {
            WorkingDirectory = directory,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        arguments.ToList().ForEach(startInfo.ArgumentList.Add);

        using var process = Process.Start(startInfo)!;
        process.StandardInput.Close();
        var error = process.StandardError.ReadToEndAsync();
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        _ = error.Result;
        return (process.ExitCode, output.Trim());
    }
}
