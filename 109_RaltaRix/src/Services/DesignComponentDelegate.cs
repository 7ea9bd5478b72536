namespace RaltaRix.Services
{
    /// <summary>
    /// Callback that receives a reparenting manager; it is passed when registering design
    /// components for reparenting.
    /// </summary>
    public delegate void DesignComponentDelegate(IReparentingManager reparentingManager);
}
