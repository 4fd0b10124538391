namespace SpacePewPew.Ai
{
    /// <summary>
    /// A behavior for ship missions.
    /// </summary>
    internal class MissionBehavior
    {
    }
}
