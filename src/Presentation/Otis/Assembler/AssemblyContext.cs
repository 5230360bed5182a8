namespace Brarovo.Card.Presentation.Otis.Assembler
{
    /// <summary>A per-thread assembly flag (the reflective mapper always assembles fully).</summary>
    public class AssemblyContext
    {
        [System.ThreadStatic]
        private static AssemblyContext instance;

        public static AssemblyContext Instance
        {
            get { return instance ?? (instance = new AssemblyContext()); }
        }

        public AssemblyType AssemblyType { get; set; }
    }
}
