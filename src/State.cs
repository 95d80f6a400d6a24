/// <summary>
/// One state of a StateMachine; the machine calls Enter when it becomes current, Update while it is,
/// and Exit when another state replaces it.
/// </summary>
public interface State<E>
{
    void Enter(E entity);
    void Update(E entity);
    void Exit(E entity);
}
