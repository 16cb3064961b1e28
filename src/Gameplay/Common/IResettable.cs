namespace BravoVio.StackEyes.Gameplay.Common
{
    /// <summary>
    /// Puts a component back into its start-of-round state; GameplayController and the containers call it.
    /// </summary>
    public interface IResettable
    {
        void Reset();
    }
}
