/// <summary>
/// A State whose hooks do nothing, so each state overrides only the ones it needs.
/// </summary>
public abstract class StateAdapter<E> : State<E>
{
    public virtual void Enter(E entity)
    {
    }

    public virtual void Update(E entity)
    {
    }

    public virtual void Exit(E entity)
    {
    }
}
