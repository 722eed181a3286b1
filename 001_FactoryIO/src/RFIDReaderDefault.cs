/*
 * Connects an RFIDReader to controller I/O. Each frame it copies the four outputs (command, memory
 * index, write data, execute bit) into the reader. It then copies the reader's CommandID, Status
 * and ReadData back into the inputs, spread over two I/O groups.
 */
using UnityEngine;

public class RFIDReaderDefault : OperatingMode
{
  /// <summary>
  /// Outputs are written by the controller and drive the reader.
  /// </summary>
  private IntOutput _command = new IntOutput("$C_RFID_OM_T_Command_NAME");
  private IntOutput _memoryIndex = new IntOutput("$C_RFID_OM_T_MemoryIndex_NAME");
  private IntOutput _writeData = new IntOutput("$C_RFID_OM_T_WriteData_NAME");
  private BitOutput _executeCommand = new BitOutput("$C_RFID_OM_T_ExecuteCommand_NAME");

  /// <summary>
  /// Inputs report the reader's results back to the controller.
  /// </summary>
  private IntInput _commandID = new IntInput("$C_RFID_OM_T_CommandID_NAME");
  private IntInput _status = new IntInput("$C_RFID_OM_T_Status_NAME");
  private IntInput _readData = new IntInput("$C_RFID_OM_T_ReadData_NAME");

  RFIDReader _reader;
  public Transform anchor2;

  protected override void Awake()
  {
    base.Awake();

    _reader = GetComponent<RFIDReader>();
    // The first group sits at anchor and the second at anchor2, so anchor2 must be assigned.
    CreateGroupIO("GroupIO1", anchor, _command, _executeCommand, _status, _commandID);
    CreateGroupIO("GroupIO2", anchor2, _writeData, _memoryIndex, _readData);
  }

  protected virtual void Update()
  {
    _reader.Command = _command.Value;
    _reader.MemoryIndex = _memoryIndex.Value;
    _reader.WriteData = _writeData.Value;
    _reader.ExecuteCommand = _executeCommand.Value;

    _commandID.Value = _reader.CommandID;
    // Status is sent as the integer value of StatusValues.
    _status.Value = (int)_reader.Status;
    _readData.Value = _reader.ReadData;
  }
}
