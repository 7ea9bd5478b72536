namespace RaltaRix.Adapters
{
    public enum ValueSetTechnique
    {
        None=0,
        Method,
        Property,
        MethodsForTrueFalse
    }
}
