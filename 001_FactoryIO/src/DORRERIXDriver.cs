/*
 * Exchanges the driver's points with two memory areas whose base pointers come from the native
 * S7AG_GetPeriAPtr and S7AG_GetPeriEPtr exports. On each UpdateIO, after a license check, it reads
 * packed bits and 16-bit words from the S7AG_GetPeriAPtr area into the output points. It then
 * packs the input points into bits and big-endian words and writes them to the S7AG_GetPeriEPtr
 * area. Connected is set by OnEnable, not by any handshake, and a failed native call clears it and
 * sets HasError. RemoveDriver runs on disable or when the license check fails; it zeroes the
 * outputs and, while still connected, writes zeros over the input areas.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

public class DORRERIXDriver : GenericDriver
{
	private const int ShortOffset = 100;

	private const int MaxAddressOffset = 256;

	[DllImport("WS7_S7AG.dll", EntryPoint = "@S7AG_GetPeriEPtr$qqsv", CharSet = CharSet.Auto)]
	public static extern nint S7AG_GetPeriEPtr();

	[DllImport("WS7_S7AG.dll", EntryPoint = "@S7AG_GetPeriAPtr$qqsv", CharSet = CharSet.Auto)]
	public static extern nint S7AG_GetPeriAPtr();

	private FloatIO castedFloatIO;

	private IntIO castedIntIO;

	private byte[] toReadByteData;

	private byte[] toWriteByteData;

	public override string DriverName => "DORRERIX";

	public override bool IsServer => false;

	/// <summary>
	/// Turns EnableConnect off and starts disconnected; only OnEnable sets Connected to true.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		EnableConnect = false;
		Connected = false;
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		Connected = true;
		HasError = false;
	}

	protected override void UpdateIO()
	{
		base.UpdateIO();
		// A failed license, genuine or unlock check tears the driver down once, while Connected is
		// still true; every later call then just returns here.
		if (!_license.Data.Valid || !Application.genuine || !_license.DORRERIXDriverUnlocked)
		{
			if (Connected)
			{
				RemoveDriver();
			}
			return;
		}
		if (!Connected)
		{
			return;
		}
		// The order in each call is bits read, bits written, words read, words written. The first
		// native call that throws DllNotFoundException lands in the first catch.
		try
		{
			// Bits are read a whole byte at a time: with 16 bit outputs toReadByteData holds 2
			// bytes, and bit i comes from byte i / 8.
			toReadByteData = ReadDiscrete(toReadByteData.Length, BitOutputOffset);
			for (int i = 0; i < BitOutputCount; i++)
			{
				ToReadBitValues[i] = GetBit(i, toReadByteData);
				if (BitOutputArray[i] != null)
				{
					BitOutputArray[i].Value = ToReadBitValues[i];
				}
			}
			for (int j = 0; j < BitInputCount; j++)
			{
				// A missing input point is written as false, so its bit is cleared.
				ToWriteBitValues[j] = BitInputArray[j] != null && BitInputArray[j].Value;
				toWriteByteData = SetBit(j, ToWriteBitValues[j], toWriteByteData);
			}
			WriteDiscrete(toWriteByteData, BitInputOffset);
			for (int k = 0; k < NumericOutputCount; k++)
			{
				// Numeric points sit two bytes apart: with NumericOutputOffset 100, point 3 is
				// read from bytes 106 and 107.
				ToReadNumericValues[k] = ReadInt(NumericOutputOffset + k * 2);
				if (NumericOutputArray[k] == null)
				{
					continue;
				}
				switch (NumericOutputArray[k].Type)
				{
				case PointIO.DataType.Float:
					castedFloatIO = (FloatIO)NumericOutputArray[k];
					// ReadInt returns 0..65535, and the short cast restores the sign before
					// destandardizing, so 65534 becomes -2. Int points keep the unsigned value.
					castedFloatIO.Value = DriverUtils.DestandardizeAnalogValue((short)ToReadNumericValues[k], castedFloatIO.MinValue, castedFloatIO.MaxValue, castedFloatIO.IsSymmetric);
					break;
				case PointIO.DataType.Int:
					castedIntIO = (IntIO)NumericOutputArray[k];
					castedIntIO.Value = (int)ToReadNumericValues[k];
					break;
				}
			}
			for (int l = 0; l < NumericInputCount; l++)
			{
				if (NumericInputArray[l] == null)
				{
					// A missing point still gets its word written, as 0, rather than leaving the
					// previous value.
					ToWriteNumericValues[l] = 0f;
				}
				else
				{
					switch (NumericInputArray[l].Type)
					{
					case PointIO.DataType.Float:
						castedFloatIO = (FloatIO)NumericInputArray[l];
						ToWriteNumericValues[l] = DriverUtils.StandardizeAnalogValue(castedFloatIO.Value, castedFloatIO.MinValue, castedFloatIO.MaxValue, castedFloatIO.IsSymmetric);
						break;
					case PointIO.DataType.Int:
						castedIntIO = (IntIO)NumericInputArray[l];
						ToWriteNumericValues[l] = castedIntIO.Value;
						break;
					}
				}
				// WriteInt keeps only 16 bits, so a value outside the short range wraps.
				WriteInt((int)ToWriteNumericValues[l], NumericInputOffset + l * 2);
			}
		}
		catch (DllNotFoundException)
		{
			DriverManager.Instance.FireMessageSent(Localization.Get("$DW_DRIVER_" + DriverName), Localization.Get("$DW_DRIVER_Message_FailedToConnect_DORRERIX"), isAnErrorMessage: true);
			// With Connected cleared, later calls return early until OnEnable sets it again.
			Connected = false;
			HasError = true;
		}
		catch (Exception ex2)
		{
			DriverManager.Instance.FireMessageSent(Localization.Get("$DW_DRIVER_" + DriverName), string.Format(Localization.Get("$DW_DRIVER_Message_FailedToReadWrite"), ex2.Message), isAnErrorMessage: true);
			Connected = false;
			HasError = true;
		}
	}

	protected override void OnDisable()
	{
		RemoveDriver();
	}

	/// <summary>
	/// Outputs are zeroed first, Float outputs getting a raw 0 rather than a destandardized value.
	/// The default writes must run before Connected is cleared, because WriteDefaultBitValues and
	/// WriteDefaultNumericValues do nothing while disconnected.
	/// </summary>
	private void RemoveDriver()
	{
		for (int i = 0; i < BitOutputArray.Length; i++)
		{
			ToReadBitValues[i] = false;
			if (BitOutputArray[i] != null)
			{
				BitOutputArray[i].Value = ToReadBitValues[i];
			}
		}
		for (int j = 0; j < NumericOutputArray.Length; j++)
		{
			ToReadNumericValues[j] = 0f;
			if (NumericOutputArray[j] == null)
			{
				continue;
			}
			switch (NumericOutputArray[j].Type)
			{
			case PointIO.DataType.Float:
				castedFloatIO = (FloatIO)NumericOutputArray[j];
				castedFloatIO.Value = ToReadNumericValues[j];
				break;
			case PointIO.DataType.Int:
				castedIntIO = (IntIO)NumericOutputArray[j];
				castedIntIO.Value = (int)ToReadNumericValues[j];
				break;
			}
		}
		ResetToReadWriteData();
		if (Connected)
		{
			WriteDefaultBitValues(BitInputOffset);
			WriteDefaultNumericValues(NumericInputOffset);
		}
		Connected = false;
	}

	private void WriteDefaultBitValues(int offset)
	{
		if (Connected)
		{
			// Rounds up to whole bytes: 16 inputs give 2 bytes, 17 give 3, and 0 writes nothing.
			int byteCount = (BitInputCount + 7) / 8;
			byte[] array = new byte[byteCount];
			WriteDiscrete(array, offset);
		}
	}

	private void WriteDefaultNumericValues(int offset)
	{
		if (!Connected)
		{
			return;
		}
		// Steps two bytes per word, writing one zero word for each numeric input from offset
		// onward.
		int byteCount = NumericInputCount * 2;
		for (int i = 0; i < byteCount; i += 2)
		{
			WriteInt(0, offset + i);
		}
	}

	/// <summary>
	/// Copies the bytes unchanged into the S7AG_GetPeriEPtr area, starting offset bytes past its
	/// base pointer.
	/// </summary>
	private void WriteDiscrete(byte[] bytes, int offset)
	{
		nint ptr = S7AG_GetPeriEPtr();
		for (int i = 0; i < bytes.Length; i++)
		{
			Marshal.WriteByte(ptr, i + offset, bytes[i]);
		}
	}

	/// <summary>
	/// Copies size bytes out of the S7AG_GetPeriAPtr area into a new array.
	/// </summary>
	private byte[] ReadDiscrete(int size, int offset)
	{
		byte[] array = new byte[size];
		nint ptr = S7AG_GetPeriAPtr();
		for (int i = 0; i < array.Length; i++)
		{
			array[i] = Marshal.ReadByte(ptr, i + BitOutputOffset);
		}
		return array;
	}

	private bool GetBit(int bitNum, byte[] data)
	{
		// Bits are numbered from the least significant bit of each byte: bit 10 is tested in byte
		// 1 with mask 1 << 2 = 4.
		return (data[bitNum / 8] & (1 << bitNum % 8)) == (1 << bitNum % 8);
	}

	private byte[] SetBit(int bitNum, bool value, byte[] data)
	{
		if (value)
		{
			data[bitNum / 8] |= (byte)(1 << bitNum % 8);
		}
		else
		{
			// Clearing masks out a single bit: for bit 3, ~8 & 0xFF is 0xF7. data is changed in
			// place and also returned.
			data[bitNum / 8] &= (byte)(~(1 << bitNum % 8) & 0xFF);
		}
		return data;
	}

	private void WriteInt(int data, int offset)
	{
		nint ptr = S7AG_GetPeriEPtr();
		// On a little-endian host bytes[1] is the high byte, so the word is stored high byte
		// first. For example, 300 (0x012C) writes 0x01 and then 0x2C, the layout ReadInt expects.
		byte[] bytes = BitConverter.GetBytes((short)data);
		Marshal.WriteByte(ptr, offset, bytes[1]);
		Marshal.WriteByte(ptr, offset + 1, bytes[0]);
	}

	private int ReadInt(int offset)
	{
		nint ptr = S7AG_GetPeriAPtr();
		byte[] array = new byte[2]
		{
			Marshal.ReadByte(ptr, offset),
			Marshal.ReadByte(ptr, offset + 1)
		};
		// Combines the high and low bytes without sign extension, so the result is always
		// 0..65535.
		return (array[0] << 8) + array[1];
	}

	protected override void DoDeserialization(System.Xml.XmlNode node, Version version)
	{
		base.DoDeserialization(node, version);
		System.Xml.XmlNode xmlNode = node.SelectSingleNode("Properties");
		// Only files older than 1.3.0 are adjusted. Their numeric offsets get 100 added, the same
		// 100 that ResetPointIOOffset uses as the numeric default.
		if (xmlNode != null && version < new Version(1, 3, 0))
		{
			NumericInputOffset = int.Parse(xmlNode.Attributes["NumericInputOffset"].Value) + 100;
			NumericOutputOffset = int.Parse(xmlNode.Attributes["NumericOutputOffset"].Value) + 100;
		}
	}

	protected override void BitInputCountChanged()
	{
		base.BitInputCountChanged();
		// Keeps the packed buffer sized to the bit count, rounded up to whole bytes.
		toWriteByteData = new byte[(BitInputCount + 7) / 8];
	}

	protected override void BitOutputCountChanged()
	{
		base.BitOutputCountChanged();
		toReadByteData = new byte[(BitOutputCount + 7) / 8];
	}

	protected override void BitInputOffsetChanged(int prevValue)
	{
		base.BitInputOffsetChanged(prevValue);
		// Zeroes the area at the previous offset so the old location does not keep the last
		// values; this writes only while Connected.
		WriteDefaultBitValues(prevValue);
	}

	protected override void NumericInputOffsetChanged(int prevValue)
	{
		base.NumericInputOffsetChanged(prevValue);
		WriteDefaultNumericValues(prevValue);
	}

	protected override void ResetToReadWriteData()
	{
		base.ResetToReadWriteData();
		// Rounds up the same way as (count + 7) / 8: 9 bits give 2 bytes, 8 give 1.
		toWriteByteData = new byte[BitInputCount / 8 + ((BitInputCount % 8 > 0) ? 1 : 0)];
		toReadByteData = new byte[BitOutputCount / 8 + ((BitOutputCount % 8 > 0) ? 1 : 0)];
	}

	protected override void ConfigPointIOCountLimits()
	{
		base.ConfigPointIOCountLimits();
		minBitInputCount = 0;
		maxBitInputCount = 256;
		minBitOutputCount = 0;
		maxBitOutputCount = 256;
		minNumericInputCount = 0;
		maxNumericInputCount = 64;
		minNumericOutputCount = 0;
		maxNumericOutputCount = 64;
	}

	public override void ResetProperties()
	{
		base.ResetProperties();
		AutoConnect = true;
	}

	public override void ResetPointIOCount()
	{
		base.ResetPointIOCount();
		BitInputCount = 16;
		BitOutputCount = 16;
		NumericInputCount = 8;
		NumericOutputCount = 8;
	}

	public override void ResetPointIOOffset()
	{
		base.ResetPointIOOffset();
		BitInputOffset = 0;
		BitOutputOffset = 0;
		NumericInputOffset = 100;
		NumericOutputOffset = 100;
	}

	public override int ClampBitInputOffset(int value)
	{
		// Every offset is held to 0..256 bytes from the area's base pointer.
		return Mathf.Clamp(value, 0, 256);
	}

	public override int ClampBitOutputOffset(int value)
	{
		return Mathf.Clamp(value, 0, 256);
	}

	public override int ClampNumericInputOffset(int value)
	{
		return Mathf.Clamp(value, 0, 256);
	}

	public override int ClampNumericOutputOffset(int value)
	{
		return Mathf.Clamp(value, 0, 256);
	}
}
