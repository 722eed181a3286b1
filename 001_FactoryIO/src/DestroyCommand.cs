using System;

/// <summary>
/// Destrói o objeto passado na construção do Command.
/// </summary>
public class DestroyCommand : Command
{
    private VoxelObjectProxy[] _proxies;
    private Guid[] _groups;

    /// <summary>
    /// The destroy happens in the constructor; an empty array cancels it.
    /// </summary>
    public DestroyCommand(EditContext receiver, VoxelObject[] vos): base(receiver)
    {
        //VO é nulo.
        if (vos.Length == 0)
        {
            ToCancel = true;
            return;
        }

        _proxies = VoxelObjectProxy.GetProxies(vos);

        //Salva o estado dos grupos.
        _groups = new Guid[_proxies.Length];
        for (int i = 0; i < _proxies.Length; i++)
        {
            _groups[i] = vos[i].GroupKey;
        }

        receiver.DestroyVoxelObject(_proxies);
        receiver.ClearSelection();

        IsDone = true;
    }

    public override void Undo()
    {
        //Cria os objetos e na sequência muda os grupos para os antigos salvos na construção do Command.
        VoxelObject[] vos = _receiver.CreateVoxelObject(_proxies);
        // Objects come back without groups, so the saved group keys are reapplied in the same
        // order.
        _receiver.ChangeVOGroup(vos, _groups);

        _receiver.CheckRegistrationAllowed(_proxies);
    }

    public override void Redo()
    {
        _receiver.DestroyVoxelObject(_proxies);
        _receiver.ClearSelection();
    }

    public override string ToString()
    {
        return "[Destroy Command]";
    }
}
