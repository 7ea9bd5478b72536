namespace RaltaRix.Adapters.Design
{
    /// <summary>
    /// One step of a target factory and translator cache generation: the file just processed
    /// (index of total) and the factory description or translator name loaded from it, if any.
    /// </summary>
    public class TargetFactoryCacheProgress
    {
        public int index;
        public int total;
        public string file;
        public string name;
        public bool checkingOnly;
    }
}
