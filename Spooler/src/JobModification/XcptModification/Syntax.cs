/*
 * Value syntaxes known to XCPT modification: name, integer, keyword, enum and one-set-of forms.
 */
namespace Spooler.JobModification.XcptModification
{
    enum Syntax
    {
        Name,
        Integer,
        Keyword,
        Enum,
        OneSetOf
    }
}
