/*
 * Lists the assembly modes; full assembly is the only one, and the per-thread AssemblyContext
 * holds the current value.
 */
namespace Brarovo.Card.Presentation.Otis.Assembler
{
    public enum AssemblyType
    {
        FullAssembly
    }
}
