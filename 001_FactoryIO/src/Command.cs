/// <summary>
/// Represents an user interface command that can be undone or redone.
/// </summary>
public abstract class Command
{
    //Objeto que receberá as ordens do Command.
    protected EditContext _receiver;

    public Command(EditContext receiver)
    {
        _receiver = receiver;
    }

    /// <summary>
    /// Called once when the command leaves the queue, before Execute; may set ToCancel.
    /// </summary>
    public virtual void Initialize()
    {}

    /// <summary>
    /// Executa o código do Command, o construtor não deve alterar nada.
    /// </summary>
    public virtual void Execute()
    {
        //must be done by child.
    }
    
    public virtual void Undo()
    {
        //must be done by child.
    }

    public virtual void Redo()
    {
        //must be done by child.
    }

    /// <summary>
    /// Indica se este comando será descartado.
    /// </summary>
    public bool ToCancel { get; protected set; }

    /// <summary>
    /// Indica falso quando um Command começa a executar e true quando termina.
    /// </summary>
    public bool IsDone { get; protected set; }

    /// <summary>
    /// Indica que esse comando será executado em sequência com o próximo comando na pilha.
    /// </summary>
    public bool ChainUndoRedo { get; set; }
}
