/*
 * A page's long and short edge lengths; ToDimensions fills them at 96 units per inch.
 */
namespace Spooler.Domain;

public readonly record struct PageDimensions(double LongEdge, double ShortEdge);
