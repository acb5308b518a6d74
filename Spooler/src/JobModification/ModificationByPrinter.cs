/*
 * Holds an optional page range, which is null by default.
 */
using Spooler.Domain;

namespace Spooler.JobModification;

public record ModificationByPrinter(PageRange? ApplyPageRange = null);
