/*
 * Drives a USB-4704 board: on top of the digital byte handled by the base class, it reads eight
 * analog channels into the driver's float outputs and writes two analog channels from the driver's
 * float inputs. The base worker loop calls Write and Read alternately and raises progress after
 * each, so BgWorker_ProgressChanged scales values between each IO's own range and the board's 0 to
 * 5 range. FloatInputOffset and FloatOutputOffset place the channels in the driver's float arrays.
 * Opening a board requires its digital, analog input and analog output modules, and claimed device
 * numbers go into a static list shared by every instance.
 */
using Automation.BDaq;
using System.Collections.Generic;

using UnityEngine;
using System.ComponentModel;
using System;

/// <summary>
/// This class handles the Advantech 4704 board connection and data exchange.
/// </summary>
public class Advantech4704Board : AdvantechBoard
{
    #region Public properties

    /// <summary>
    /// Each count of 8 bits gives a one-byte buffer in ResetToReadWriteData.
    /// </summary>
    public const int BitInputCount = 8;
    public const int BitOutputCount = 8;

    /// <summary>
    /// Two driver float inputs are sent to the analog output module, and eight analog input
    /// channels come back as driver float outputs.
    /// </summary>
    public const int FloatInputCount = 2;
    public const int FloatOutputCount = 8;

    /// <summary>
    /// Device-side range used when scaling in both directions in BgWorker_ProgressChanged.
    /// </summary>
    public const float MinAIValue = 0f;
    public const float MaxAIValue = 5f;

    #endregion

    #region Non-public properties

    /// <summary>
    /// Obtained from the open device by the two open methods below.
    /// </summary>
    private BDaqAi _ai;
    private BDaqAo _ao;

    /// <summary>
    /// The read buffer holds FloatOutputCount values and the write buffer FloatInputCount; both are
    /// reallocated by ResetToReadWriteData.
    /// </summary>
    private double[] _toReadDoubleData;
    private double[] _toWriteDoubleData;

    /// <summary>
    /// Devices with any other product ID are dropped from the list during enumeration.
    /// </summary>
    protected override ProductId[] AllowedProductIds { get; } =
        new ProductId[] { ProductId.BD_USB4704 };

    #endregion

    #region Public methods

    public Advantech4704Board(GenericDriver driver, Console console) : base(driver, console) { }

    #endregion

    #region Non-public methods

    /// <summary>
    /// Runs after each worker cycle. The base first packs and unpacks the digital bits. Each of the
    /// two write channels then takes the driver float input at i + FloatInputOffset, so with offset
    /// 4 it uses indices 4 and 5, and a missing IO sends 0. Read values are stored raw, in the 0 to
    /// 5 range, in ToReadFloatValues and are scaled back into the IO's own range only when an IO is
    /// assigned.
    /// </summary>
    protected override void BgWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
    {
        base.BgWorker_ProgressChanged(sender, e);

        int index;

        for (int i = 0; i < _toWriteDoubleData.Length; i++)
        {
            index = i + FloatInputOffset;

            var floatInputIO = _driver.FloatInputArray[index];

            var factor = floatInputIO == null ?
                0f : DriverUtils.LinearizedValue(floatInputIO.Value, floatInputIO.MinValue, floatInputIO.MaxValue, MinAIValue, MaxAIValue);

            _driver.ToWriteFloatValues[index] = factor;
            _toWriteDoubleData[i] = factor;
        }

        for (int i = 0; i < _toReadDoubleData.Length; i++)
        {
            index = i + FloatOutputOffset;

            _driver.ToReadFloatValues[index] = (float)_toReadDoubleData[i];
        
            var floatOutputIO = _driver.FloatOutputArray[index];
            if (floatOutputIO != null)
            {
                floatOutputIO.Value = DriverUtils.LinearizedValue(_driver.ToReadFloatValues[index], MinAIValue, MaxAIValue, floatOutputIO.MinValue, floatOutputIO.MaxValue);
            }
        }  
    }

    protected override void Read()
    {
        base.Read();

        try
        {
            // Reads all eight channels starting at channel 0; the values stay in the buffer until
            // the next progress report copies them to the driver.
            _errorCode = _ai.Read(0, _toReadDoubleData.Length, _toReadDoubleData);
            if (_errorCode != ErrorCode.Success)
            {
                // Something is wrong with device, handle error and remove device from list, board will reset
                RemoveDevice("Cannot read from device (Error code:" + _errorCode.ToString() + ")");
            }
        }
        catch (Exception ex)
        {
            // Something is wrong with device, handle error and remove device from list, board will reset
            RemoveDevice(ex.Message);
        }
    }

    protected override void Write()
    {
        base.Write();

        try
        {
            // Sends both channels starting at channel 0, using the values prepared in the last
            // progress report.
            _errorCode = _ao.Write(0, _toWriteDoubleData.Length, _toWriteDoubleData);
            if (_errorCode != ErrorCode.Success)
            {
                // Something is wrong with device, handle error and remove device from list, board will reset
                RemoveDevice("Cannot write to device. (Error code:" + _errorCode.ToString() + ")");
            }
        }
        catch (Exception ex)
        {
            // Something is wrong with device, handle error and remove device from list, board will reset
            RemoveDevice(ex.Message);
        }
    }

    /// <summary>
    /// Called by RemoveDevice before the device closes. After the base clears the bits, float
    /// outputs are shown as 0 and both analog outputs are driven to 0. A failing write is only
    /// logged, so closing can go on.
    /// </summary>
    protected override void WriteDefaultValues()
    {
        base.WriteDefaultValues();

        int index;

        for (int i = 0; i < _toReadDoubleData.Length; i++)
        {
            index = i + FloatOutputOffset;
            _driver.ToReadFloatValues[index] = 0f;

            if (_driver.FloatOutputArray[index] != null)
            {
                _driver.FloatOutputArray[index].Value = _driver.ToReadFloatValues[index];
            }
        }

        for (int i = 0; i < _toWriteDoubleData.Length; i++)
        {
            index = i + FloatInputOffset;
            _driver.ToWriteFloatValues[index] = 0f;
            _toWriteDoubleData[i] = _driver.ToWriteFloatValues[index];
        }

        try
        {
            _ao.Write(0, _toWriteDoubleData.Length, _toWriteDoubleData);
        }
        catch (Exception ex)
        {
            Debug.Log(String.Format("({0}) failed to read/write: {1}", Localization.Get("$DW_DRIVER_" + _driver.DriverName), ex.Message));
        }
    }

    /// <summary>
    /// Try to find a device that is not in use, this will last up to 128 itterations, needed for Windows 10.
    /// </summary>
    protected override void BruteForceOpenDeviceAndGetModule()
    {
        // Unlike OpenDeviceAndGetModule, this loop does not set DeviceNumber; the board is only
        // recorded in UsedBoards. Any failed step closes the handle and moves on to the next
        // number.
        for (int i = 0; i < 128; i++)
        {
            if (!UsedBoardsContains(i))
            {
                // The device number is added to UsedBoards once all modules are acquired.
                _errorCode = BDaqDevice.Open(i, AccessMode.ModeWriteWithReset, out device);
                if (_errorCode == ErrorCode.Success)
                {
                    _errorCode = device.GetModule(0, out _dio);
                    if (_errorCode == ErrorCode.Success)
                    {
                        _errorCode = device.GetModule(0, out _ai);
                        if (_errorCode == ErrorCode.Success)
                        {
                            _errorCode = device.GetModule(0, out _ao);
                            if (_errorCode == ErrorCode.Success)
                            {
                                Debug.Log(String.Format("({0}) brute force: connected to {1}", Localization.Get("$DW_DRIVER_" + _driver.DriverName), i));
                                AddToUsedBoards(i);
                                return;
                            }
                        }
                    }
                }
                device?.Close();
                device = null;
            }
        }
    }

    /// <summary>
    /// Returns true only when the device opens, all three modules are obtained and the number was
    /// not already claimed. A failure after opening goes through RemoveDevice, which closes the
    /// device and sets HasError; a failed open just returns false.
    /// </summary>
    protected override bool OpenDeviceAndGetModule(int number, string description)
    {
        _errorCode = BDaqDevice.Open(number, AccessMode.ModeWriteWithReset, out device);
        if (_errorCode == ErrorCode.Success)
        {
            _errorCode = device.GetModule(0, out _dio);
            if (_errorCode == ErrorCode.Success)
            {
                _errorCode = device.GetModule(0, out _ai);
                if (_errorCode == ErrorCode.Success)
                {
                    _errorCode = device.GetModule(0, out _ao);
                    if (_errorCode == ErrorCode.Success)
                    {
                        Debug.Log(String.Format("({0}) connected to {1}", Localization.Get("$DW_DRIVER_" + _driver.DriverName), description));
                        _deviceNumber = number;
                        if (AddToUsedBoards(DeviceNumber))
                        {
                            return true;
                        }
                        else
                        {
                            RemoveDevice("Error: Device already in use");
                            return false;
                        }
                    }
                }
            }
            RemoveDevice("Error: " + _errorCode.ToString());
            return false;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Returns false for a number already claimed, which OpenDeviceAndGetModule treats as a device
    /// in use.
    /// </summary>
    protected override bool AddToUsedBoards(int deviceNumber)
    {
        if (UsedBoards.Contains(deviceNumber))
        {
            return false;
        }
        else
        {
            UsedBoards.Add(deviceNumber);
            return true;
        }
    }

    protected override bool RemoveFromUsedBoards(int deviceNumber)
    {
        if (UsedBoards.Contains(deviceNumber))
        {
            UsedBoards.Remove(deviceNumber);
            return true;
        }
        return false;
    }

    protected override bool UsedBoardsContains(int deviceNumber)
    {
        return UsedBoards.Contains(deviceNumber);
    }

    /// <summary>
    /// Also runs from the base constructor and after every RemoveDevice, so the buffers start
    /// zeroed at each connection.
    /// </summary>
    protected override void ResetToReadWriteData()
    {
        _toReadByteData = new byte[BitOutputCount / 8];
        _toWriteByteData = new byte[BitInputCount / 8];

        _toReadDoubleData = new double[FloatOutputCount];
        _toWriteDoubleData = new double[FloatInputCount];
    }

    /// <summary>
    /// Static, so claims are shared by every 4704 instance and two drivers cannot both register the
    /// same device number; the connect path reaches it while the base class holds its mutex.
    /// </summary>
    public static List<int> UsedBoards = new List<int>();

    /// <summary>
    /// Starting index in the driver's float input and output arrays for channel 0 of this board.
    /// </summary>
    public int FloatInputOffset { get; set; }
    public int FloatOutputOffset { get; set; }

    #endregion
}
