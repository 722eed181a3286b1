using System.Collections.Generic;

/// <summary>
/// Container de comandos, conhecido como Invoker na estrutura de commands.<br />
/// Armazena a ordem de realização dos comandos e utiliza apenas a interface de Command para avalia-los.
/// </summary>
public class CommandHolder
{
    /// <summary>
    /// Dispara caso o comando Undo seja disparado com sucesso.
    /// </summary>
    public event UndoRedoEventHandler UndoFired;

    /// <summary>
    /// Dispara caso o comando Redo seja disparado com sucesso.
    /// </summary>
    public event UndoRedoEventHandler RedoFired;

    private Stack<Command> _undoStack;
    private Stack<Command> _redoStack;

    /// <summary>
    /// Fila de comandos que ainda não foram executados.
    /// </summary>
    private Queue<Command> _commandsToExecute;

    //Comando atual
    private Command _currentCommand;

    /// <summary>
    /// Commands run one at a time from a queue; finished ones go on the undo stack.
    /// </summary>
    public CommandHolder()
    {
        _undoStack = new Stack<Command>();
        _redoStack = new Stack<Command>();
        _commandsToExecute = new Queue<Command>();
    }

    /// <summary>
    /// Adiciona um comando para ser executado no próximo update.
    /// </summary>
    /// <param name="command">Comando.</param>
    public void AddCommand(Command command)
    {
        _commandsToExecute.Enqueue(command);
    }

    /// <summary>
    /// Executa os commandos e atualiza os estados dos commando.<br />
    /// Não é thread-safe.
    /// </summary>
    public void Update()
    {
        if (_commandsToExecute.Count > 0 && _currentCommand == null)
        {
            _currentCommand = _commandsToExecute.Dequeue();
            // Commands already done or cancelled at construction skip their Execute work here.
            _currentCommand.Initialize();
        }

        //Retorna caso nenhum comando esteja na fila.
        if (_currentCommand == null)
        {
            return;
        }

        //Comando sinalisa que não deve ser continuado.
        if (_currentCommand.ToCancel)
        {
            _currentCommand = null;
            return;
        }

        //Executa o comando até ele ser concluído.
        _currentCommand.Execute();
        if (_currentCommand.IsDone)
        {
            _undoStack.Push(_currentCommand);
            // Any new done command clears redo history.
            _redoStack.Clear();
            _currentCommand = null;
        }
    }

    /// <summary>
    /// Refaz a última ação desfeita.
    /// </summary>
    public void Redo()
    {
        if (Executing || !CanRedo)
        {
            return;
        }

        Command toRedo = _redoStack.Pop();
        toRedo.Redo();
        RedoFired?.Invoke(this, toRedo);
        _undoStack.Push(toRedo);

        // A chained next command is redone with this one, so chained pairs like duplicate and move
        // act as one step.
        if (_redoStack.Count != 0)
        {
            toRedo = _redoStack.Peek();
            if (toRedo.ChainUndoRedo)
            {
                Redo();
            }
        }
    }

    /// <summary>
    /// Desfaz a última ação feita.
    /// </summary>
    public void Undo()
    {
        if (Executing || !CanUndo)
        {
            return;
        }

        Command toUndo = _undoStack.Pop();
        toUndo.Undo();
        UndoFired?.Invoke(this, toUndo);
        _redoStack.Push(toUndo);

        // Undo chains from the chained later command down to the one before it, mirroring Redo.
        if (toUndo.ChainUndoRedo)
        {
            Undo();
        }
    }

    public void Clear()
    {
        _undoStack.Clear();
        _redoStack.Clear();
        _commandsToExecute.Clear();
    }

    /// <summary>
    /// Checa se o command holder está executando um comando.
    /// </summary>
    public bool Executing
    {
        get { return _currentCommand != null; }
    }

    /// <summary>
    /// Checa se existe ao menos um comando executado que pode ser desfeito.
    /// </summary>
    public bool CanUndo
    {
        get { return _undoStack.Count > 0; }
    }

    /// <summary>
    /// Checa se existe ao menos um comando desfeito que pode ser refeito.
    /// </summary>
    public bool CanRedo
    {
        get { return _redoStack.Count > 0; }
    }

    /// <summary>
    /// Checa se o CommandHolder está vazio. Essa checagem é bem importante pois existem scripts que iram desregistrar um objeto 
    /// enquanto os commandos estiverem sendo desfeitos ou refeitos que causaram exceptions.
    /// </summary>
    public bool Empty
    {
        get
        {
            // Only pending work counts; undo and redo stacks can still hold commands.
            return (_currentCommand == null) && (_commandsToExecute.Count == 0);
        }
    }
}
