/*
 * Turns each Branding value into the strings the program needs for it: a display name, an
 * install-path folder name, an archive name, an installer name and a publisher. Every method
 * handles the same two values and throws ArgumentOutOfRangeException for any other, so a new enum
 * member fails in each method until its switch gains a case.
 */
using System;

namespace Spooler.Options;

public static class BrandingExtensions
{
    public static string ToFriendlyName(this Branding branding)
    {
        return branding switch
        {
            Branding.WelsaRio => "TorleTec WelsaRio",
            Branding.ObreNo => "ObreNo",
            _ => throw new ArgumentOutOfRangeException(nameof(branding), branding, $"Unknown branding: {branding}")
        };
    }

    /// <summary>
    /// For WelsaRio this adds a numbered suffix that the display name lacks, while ObreNo keeps the
    /// same text as its display name.
    /// </summary>
    public static string ToNameInInstallPath(this Branding branding)
    {
        return branding switch
        {
            Branding.WelsaRio => "WelsaRio6",
            Branding.ObreNo => "ObreNo",
            _ => throw new ArgumentOutOfRangeException(nameof(branding), branding, $"Unknown branding: {branding}")
        };
    }

    /// <summary>
    /// For WelsaRio the archive name is the first word of the display name, not the product name.
    /// </summary>
    public static string ToArchiveName(this Branding branding)
    {
        return branding switch
        {
            Branding.WelsaRio => "TorleTec",
            Branding.ObreNo => "ObreNo",
            _ => throw new ArgumentOutOfRangeException(nameof(branding), branding, $"Unknown branding: {branding}")
        };
    }

    public static string ToInstallerName(this Branding branding)
    {
        return branding switch
        {
            Branding.WelsaRio => "WelsaRio",
            Branding.ObreNo => "ObreNo",
            _ => throw new ArgumentOutOfRangeException(nameof(branding), branding, $"Unknown branding: {branding}")
        };
    }

    public static string ToPublisher(this Branding branding)
    {
        return branding switch
        {
            Branding.WelsaRio => "Y Soft Corporation",
            Branding.ObreNo => "Syvoza Jalnevo, Inc.",
            _ => throw new ArgumentOutOfRangeException(nameof(branding), branding, $"Unknown branding: {branding}")
        };
    }
}
