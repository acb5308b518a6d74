/*
 * Holds one parsed LPR command: a single-byte code and its operand strings, with a compact form
 * for trace logging.
 */
namespace Spooler.JobReception.Lpr;

internal class LprCommand
{
    public LprCommand()
    {
        Operands = new List<string>();
    }

    public byte Code { get; set; }
    public List<string> Operands { get; }

    public override string ToString()
    {
        return $"{Code} [{string.Join(",", Operands)}]";
    }
}
