/*
 * Converts a job service print ticket, together with its job info, endpoint, encoding, vendor and
 * user, into a domain PrintRequest made of a print job, a user and a printer. ToPrintRequest is
 * the only public entry, and it delegates each field group to a private converter. Unknown
 * watermark positions, delivery schemes, color modes, vendors and sides throw
 * ArgumentOutOfRangeException, which fails the whole conversion. The stapling, punching, binding
 * and folding mappers instead fall back to Unset. Every printer receives the full set of Tag
 * values as its system tags.
 */
using System;
using System.Collections.Generic;
using WelsaRio.Api.JobService.Models;
using Spooler.Domain;
using ApiModels = WelsaRio.Api.JobService.Models;
using PrintRequest = Spooler.Domain.PrintRequest;

namespace Spooler.JobServiceCommunication.Commands.Handling
{
    public static class PrintTicketExtensions
    {
        /// <summary>
        /// Builds the job, user and printer from the arguments alone and returns them together. If
        /// any converter throws, the call ends with no request returned.
        /// </summary>
        public static PrintRequest ToPrintRequest(
            this PrintTicket printTicket,
            JobInfo jobInfo,
            Uri endpoint,
            System.Text.Encoding jobEncoding,
            DeviceVendor vendor,
            ApiModels.User user
        )
        {
            // jobId prefers the legacy ID as text and falls back to the GUID text; for example,
            // LegacyJobId 42 gives "42", while jobGuid always keeps the GUID. When
            // AdvancedFinishingOptions is null, the ?. chain yields null for each option and ??
            // turns it into Unset.
            var domainPrintJob = new PrintJob(
                jobId: printTicket.LegacyJobId?.ToString() ?? printTicket.JobId.ToString(),
                jobGuid: printTicket.JobId,
                jobTitle: jobInfo.Title,
                originalSpooler: jobInfo.SpoolerId,
                finishingOptions: new FinishingOptions(
                    ForceBw: printTicket.PrintColorMode.ForceBw(),
                    Side: printTicket.Sides.ToSideFinishingOption(),
                    Watermark: ConvertWatermark(printTicket.Watermark),
                    CopiesCount: printTicket.Copies,
                    PjlReplace: ConvertToPjlReplace(printTicket),
                    Stapling: printTicket.AdvancedFinishingOptions?.Stapling.ToDomainStapling() ?? Domain.Stapling.Unset,
                    Punching: printTicket.AdvancedFinishingOptions?.Punching.ToDomainPunching() ?? Domain.Punching.Unset,
                    Folding: printTicket.AdvancedFinishingOptions?.Folding.ToDomainFolding() ?? Domain.Folding.Unset,
                    Binding: printTicket.AdvancedFinishingOptions?.Binding.ToDomainBinding() ?? Domain.Binding.Unset
                ),
                vendorSpecifics: new Domain.VendorSpecifics(
                    kmDriverJobId: printTicket.VendorSpecifics?.SyvozaJalnevo?.DriverJobId,
                    ricohUserCode: printTicket.VendorSpecifics?.Ricoh?.UserCode
                )
            );
            // Only the user name and display name are carried into the domain user.
            var domainUser = new Domain.User(userName: user.Username, displayName: user.DisplayName);

            // Concatenate host, port, and path of endpoint for legacy reasons
            var printer = new Printer(
                hostName: endpoint.Host,
                port: endpoint.Port,
                vendor: vendor.ToPrinterVendor(),
                deliveryMethod: ParseDeliveryMethod(endpoint.Scheme),
                offlineAccounting: false,
                jobEncoding: jobEncoding.WebName,
                printQueue: endpoint.AbsolutePath.Trim('/'),
                systemTags: allowedSystemTags
            );

            return new PrintRequest(domainPrintJob, domainUser, printer);
        }

        /// <summary>
        /// Maps the API watermark onto the domain watermark, matching Position by member name. A
        /// null watermark passes through as null.
        /// </summary>
        private static Domain.Watermark ConvertWatermark(
            WelsaRio.Api.JobService.Models.Watermark apiWatermark
        )
        {
            if (apiWatermark == null)
            {
                return null;
            }

            // FontSize and Rotation must both hold values on this path, because .Value on an empty
            // nullable throws InvalidOperationException.
            if (Enum.TryParse(apiWatermark.Position.ToString(), out Domain.Position domainPosition))
            {
                return new Domain.Watermark(
                    Text: apiWatermark.Text,
                    Color: apiWatermark.Color,
                    FontSize: apiWatermark.FontSize.Value,
                    Rotation: apiWatermark.Rotation.Value,
                    Position: domainPosition
                );
            }

            // A position name with no domain member of the same name lands here rather than being
            // given a default.
            throw new ArgumentOutOfRangeException(
                paramName: nameof(apiWatermark),
                actualValue: apiWatermark.Position,
                message: "Unrecognized watermark position."
            );
        }

        /// <summary>
        /// Keeps the ticket's order of replacements. A null list stays null instead of becoming
        /// empty, while an empty list gives an empty result.
        /// </summary>
        private static List<PjlReplace> ConvertToPjlReplace(PrintTicket printTicket)
        {
            if (printTicket.PjlReplacements == null)
                return null;

            var replacements = printTicket.PjlReplacements;
            var result = new List<PjlReplace>();

            foreach (var p in replacements)
            {
                // A missing AddWhenNotFound counts as false, so that replacement only applies
                // where its pattern is found.
                var pjlReplace = new PjlReplace(
                    Find: p.Pattern,
                    Replace: p.Replacement,
                    AddWhenNotFound: p.AddWhenNotFound ?? false
                );
                result.Add(pjlReplace);
            }

            return result;
        }

        private static DeliveryMethod ParseDeliveryMethod(string scheme) =>
            scheme switch
            {
                "ipp" => DeliveryMethod.Ipp,
                "ipps" => DeliveryMethod.Ipps,
                "raw" => DeliveryMethod.Raw,
                "lpr" => DeliveryMethod.Lpr,
                _ => throw new ArgumentOutOfRangeException(
                    paramName: nameof(scheme),
                    actualValue: scheme,
                    message: "Unrecognized delivery scheme."
                )
            };

        /// <summary>
        /// Grayscale and MonoChrome force black-and-white output. Color maps to false,
        /// and an absent mode also maps to false.
        /// </summary>
        private static bool ForceBw(this PrintColorMode? printColorMode) =>
            printColorMode switch
            {
                PrintColorMode.Color => false,
                PrintColorMode.MonoChrome => true,
                PrintColorMode.Grayscale => true,
                null => false,

                _ => throw new ArgumentOutOfRangeException(
                    paramName: nameof(printColorMode),
                    actualValue: printColorMode,
                    message: "Unknown print color mode."
                )
            };

        /// <summary>
        /// Matches the device vendor to a printer vendor by member name. A name with no printer
        /// counterpart throws, with no message attached.
        /// </summary>
        private static PrinterVendor ToPrinterVendor(this DeviceVendor vendor)
        {
            if (Enum.TryParse(value: vendor.ToString(), result: out PrinterVendor printerVendor))
            {
                return printerVendor;
            }

            throw new ArgumentOutOfRangeException(nameof(vendor), vendor, null);
        }

        /// <summary>
        /// Sides is strict: an undefined value throws. The stapling, punching, binding and folding
        /// mappers below take the job service's own member names as the domain's members of the
        /// same name, and quietly fall back to Unset otherwise.
        /// </summary>
        private static SideFinishingOption ToSideFinishingOption(this Sides? sides) =>
            sides switch
            {
                Sides.OneSided => SideFinishingOption.Simplex,
                Sides.TwoSidedLongEdge => SideFinishingOption.DuplexLongEdge,
                Sides.TwoSidedShortEdge => SideFinishingOption.DuplexShortEdge,
                null => SideFinishingOption.Unset,
                _ => throw new ArgumentOutOfRangeException(
                    nameof(sides),
                    sides,
                    "Unknown sides finishing option."
                )
            };

        /// <summary>
        /// Listed members map one to one, and None maps to Unset. Any other value tries the domain
        /// member of the same name and otherwise becomes Unset instead of throwing.
        /// </summary>
        private static Domain.Stapling ToDomainStapling(this ApiModels.Stapling? stapling) =>
            stapling switch
            {
                ApiModels.Stapling.None => Domain.Stapling.Unset,
                ApiModels.Stapling.TopLeft => Domain.Stapling.TopLeft,
                ApiModels.Stapling.TopRight => Domain.Stapling.TopRight,
                ApiModels.Stapling.BottomLeft => Domain.Stapling.BottomLeft,
                ApiModels.Stapling.BottomRight => Domain.Stapling.BottomRight,
                ApiModels.Stapling.DualLeft => Domain.Stapling.DualLeft,
                _ => Enum.TryParse(stapling.ToString(), out Domain.Stapling same) ? same : Domain.Stapling.Unset
            };

        /// <summary>
        /// Same pattern as stapling, covering the corner, center and three-hole positions
        /// explicitly. None and unmatched values give Unset.
        /// </summary>
        private static Domain.Punching ToDomainPunching(this ApiModels.Punching? punching) =>
            punching switch
            {
                ApiModels.Punching.None => Domain.Punching.Unset,
                ApiModels.Punching.TopLeft => Domain.Punching.TopLeft,
                ApiModels.Punching.TopRight => Domain.Punching.TopRight,
                ApiModels.Punching.BottomLeft => Domain.Punching.BottomLeft,
                ApiModels.Punching.BottomRight => Domain.Punching.BottomRight,
                ApiModels.Punching.CenterLeft => Domain.Punching.CenterLeft,
                ApiModels.Punching.CenterRight => Domain.Punching.CenterRight,
                ApiModels.Punching.TopBottomLeft => Domain.Punching.TopBottomLeft,
                ApiModels.Punching.TopBottomRight => Domain.Punching.TopBottomRight,
                ApiModels.Punching.LeftRightBottom => Domain.Punching.LeftRightBottom,
                _ => Enum.TryParse(punching.ToString(), out Domain.Punching same) ? same : Domain.Punching.Unset
            };

        /// <summary>
        /// Glue variants and Booklet map directly. None and any value without a same-named domain
        /// member become Unset.
        /// </summary>
        private static Domain.Binding ToDomainBinding(this ApiModels.Binding? binding) =>
            binding switch
            {
                ApiModels.Binding.None => Domain.Binding.Unset,
                ApiModels.Binding.TopLeft => Domain.Binding.TopLeft,
                ApiModels.Binding.BottomLeft => Domain.Binding.BottomLeft,
                ApiModels.Binding.GlueTopLeft => Domain.Binding.GlueTopLeft,
                ApiModels.Binding.GlueBottomLeft => Domain.Binding.GlueBottomLeft,
                ApiModels.Binding.Booklet => Domain.Binding.Booklet,
                _ => Enum.TryParse(binding.ToString(), out Domain.Binding same) ? same : Domain.Binding.Unset
            };

        /// <summary>
        /// Only the Z and C folds are listed. None and unmatched names yield Unset, so an
        /// unsupported fold is dropped rather than rejected.
        /// </summary>
        private static Domain.Folding ToDomainFolding(this ApiModels.Folding? folding) =>
            folding switch
            {
                ApiModels.Folding.None => Domain.Folding.Unset,
                ApiModels.Folding.ZLeft => Domain.Folding.ZLeft,
                ApiModels.Folding.ZRight => Domain.Folding.ZRight,
                ApiModels.Folding.CLeft => Domain.Folding.CLeft,
                ApiModels.Folding.CRight => Domain.Folding.CRight,
                _ => Enum.TryParse(folding.ToString(), out Domain.Folding same) ? same : Domain.Folding.Unset
            };

        /// <summary>
        /// Built once from every defined Tag member. Although it is declared last, static
        /// initialization completes before ToPrintRequest reads it, and every printer receives this
        /// same array instance.
        /// </summary>
        private static readonly Tag[] allowedSystemTags  = (Tag[])Enum.GetValues(typeof(Tag));
    }
}
