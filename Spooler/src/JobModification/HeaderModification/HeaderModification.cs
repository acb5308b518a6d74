/*
 * Holds one header edit: a regex pattern, its replacement, and whether to insert the replacement
 * before the insertion line when the pattern never matched.
 */
namespace Spooler.JobModification.HeaderModification
{
    public class HeaderModification
    {
        public readonly bool AddWhenNotFoundBeforeInsertionLine;
        public readonly string Pattern;
        public readonly string ReplaceableSubstitution;
        public readonly string Substitution;

        public HeaderModification(string pattern, string substitution, bool addWhenNotFoundBeforeInsertionLine)
        {
            Pattern = pattern;
            Substitution = substitution;
            // Doubling each '$' keeps Regex.Replace from reading it as a group reference.
            ReplaceableSubstitution = substitution.Replace("$", "$$");
            AddWhenNotFoundBeforeInsertionLine = addWhenNotFoundBeforeInsertionLine;
        }
    }
}
