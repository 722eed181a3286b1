/*
 * Listens on a TCP port, accepts one client and, on a background worker, alternates between
 * sending one frame of inputs and reading one frame of outputs. BgWorker_ProgressChanged, on the
 * Unity thread, packs bit inputs into bytes and numeric inputs into 16-bit values for GetMessage.
 * It also unpacks the bytes that ProcessMessage stored into the output points. CheckForResizes and
 * ResetToReadWriteData keep the packing buffers and the receive buffer sized to the current point
 * counts. The remaining members clamp settings, serialize the scale factor and supply defaults and
 * count limits.
 */
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using System.Net;
using System.Net.Sockets;
using System.ComponentModel;
using System.Xml;
using System.Text;

public class AutomgenDriver : BgWorkerServerClientDriver
{
	#region Public Properties

	public override string DriverName => "Automgen";

	public override bool IsServer => false;

	/// <summary>
	/// When set, float values are mapped between the point's MinValue/MaxValue range and the short
	/// range with DriverUtils.Linear, in addition to being scaled.
	/// </summary>
	public bool Linearize { get; set; }	

	/// <summary>
	/// Clamped to 0.001..10000, which keeps the divisor used when unpacking float outputs above
	/// zero. Example: in plain mode a Value of 1.5 with factor 100 is sent as 150, and a received
	/// 150 reads back as 1.5.
	/// </summary>
	public float ScaleFactor 
	{ 
		get => scaleFactor; 
		set => scaleFactor = ClampScale(value); 
	}

	/// <summary>
	/// Setting the same value returns early. A new value is clamped to 1..65535, so 70000 stores
	/// 65535. OnDisable then disposes the worker and stops the listener and client, so
	/// StartConnection can later listen on the new port, and ReloadReconnectTime runs.
	/// </summary>
	public int Port 
	{
		get => port; 
		set
		{
			if (port == value)
				return;

			port = ClampPort(value);

			OnDisable();

			ReloadReconnectTime();
		} 
	}

	#endregion
	
	#region Fields
	
	/// <summary>
	/// The number of consecutive frames with a zero first byte that ProcessMessage tolerates; the
	/// next one closes the client.
	/// </summary>
	private const int MaximumAcceptableNulls = 5;

	/// <summary>
	/// Fixed header length of frames in both directions. It is also written as the first byte of
	/// each outgoing frame.
	/// </summary>
	private const int headerSize = 18;

	/// <summary>
	/// Upper bound for all four address offsets in the Clamp methods below.
	/// </summary>
	private const int MaxAddressOffset = 512;

	private TcpListener server;
	
	private TcpClient client;
	
	private NetworkStream stream;

	/// <summary>
	/// serverData holds the last frame sent. clientData is the receive buffer, which
	/// CheckForResizes sizes to exactly one incoming frame.
	/// </summary>
	private byte[] serverData, clientData;

	/// <summary>
	/// Packed bits and 16-bit numerics shared between BgWorker_ProgressChanged on the Unity thread
	/// and GetMessage/ProcessMessage on the worker.
	/// </summary>
	private byte[] toReadByteData, toWriteByteData;

	private short[] toReadShortData, toWriteShortData;

	private int acceptableNulls;
	
	private int port;
	
	private float scaleFactor;

	/// <summary>
	/// Alternates the worker passes: false sends a frame and true reads the reply. It is reset to
	/// false for each new client, so every session starts with a send.
	/// </summary>
	private bool timeToRead;

	private FloatIO castedFloatIO;

	private IntIO castedIntIO;

	#endregion

	#region Protected Methods

	protected override void Awake()
	{
		base.Awake();

		EnableConnect = true;

		// This driver sizes its own value and packing arrays in CheckForResizes and
		// ResetToReadWriteData.
		dontResizeToReadWriteValues = true;
	}

	protected override bool CheckLicenseUnlocked()
	{
		return _license.AutomgenDriverUnlocked;
	}

	/// <summary>
	/// Started and Connected are derived from the socket state on each pass. The worker is created
	/// lazily, so after OnDisable disposes it, the next pass builds a fresh one.
	/// </summary>
	protected override void UpdateIO()
	{
		Started = server != null;

		Connected = client != null && client.Connected;

		if (bgWorker == null)
		{
			bgWorker = new BackgroundWorker();

			bgWorker.WorkerReportsProgress = true;

			bgWorker.WorkerSupportsCancellation = true;

			bgWorker.DoWork += BgWorker_DoWork;

			bgWorker.ProgressChanged += BgWorker_ProgressChanged;
		}
		
		base.UpdateIO();
	}

	/// <summary>
	/// Listens on all local interfaces with a backlog of one. The failure message is sent only once
	/// until a later start succeeds and clears cannotConnectMessageSent. Because server stays null,
	/// ShouldReconnect keeps asking for another attempt.
	/// </summary>
	protected override void StartConnection()
	{
		try
		{
			IPEndPoint localEndpoint = new IPEndPoint(IPAddress.Any, Port);
			
			server = new TcpListener(localEndpoint);

			server.Start(1);
			
			Debug.Log($"({Localization.Get("$DW_DRIVER_" + DriverName)}) server started at '{LocalIP}:{port.ToString()}'. Waiting for a client connection...");

			cannotConnectMessageSent = false;
		}
		catch (Exception exc)
		{
			server = null;

			if (!cannotConnectMessageSent)
			{
				DriverManager.Instance.FireMessageSent(Localization.Get("$DW_DRIVER_" + DriverName), string.Format(Localization.Get("$DW_DRIVER_Message_FailedToStart"), exc.Message), true);
	
				cannotConnectMessageSent = true;
			}

			HasError = true;
		}
	}

	/// <summary>
	/// Each call does one step: accept a client, send a frame, read a frame, or replace a dropped
	/// client. AcceptTcpClient blocks the worker until a client arrives.
	/// </summary>
	protected override void DoReadWriteOperations()
	{
		try
		{
			if (client == null)
			{
				// Rounds the bit count up to whole bytes. Example: 10 outputs give 1 + 1 = 2
				// bytes, and with 16 bits and 8 numerics the receive buffer is 18 + 2 + 16 = 36
				// bytes.
				int numberOfBytes = BitOutputCount / 8 + (BitOutputCount % 8 > 0 ? 1 : 0);

				client = server.AcceptTcpClient();
				
				client.ReceiveBufferSize = headerSize + numberOfBytes + NumericOutputCount * 2;
				
				stream = client.GetStream();

				timeToRead = false;

				Debug.Log($"({Localization.Get("$DW_DRIVER_" + DriverName)}) client connected.");
			}
			else if (client.Connected)
			{
				if (!timeToRead)
				{	
					serverData = GetMessage();
			
					stream.Write(serverData, 0, serverData.Length);

					timeToRead = true;
				}
				else
				{
					// A frame can arrive in several segments. A read that ends short means the tool
					// closed the connection; the buffer is then taken as an empty frame, so that
					// ProcessMessage closes the client.
					if (stream.ReadAtLeast(clientData, clientData.Length, false) < clientData.Length)
						Array.Clear(clientData, 0, clientData.Length);

					ProcessMessage(clientData);

					timeToRead = false;
				}
			}
			else
			{
				// A client that is no longer connected is reported and closed, and the worker
				// blocks until the next one connects. timeToRead is cleared so the new session
				// starts with a send.
				DriverManager.Instance.FireMessageSent(Localization.Get("$DW_DRIVER_" + DriverName), Localization.Get("$DW_DRIVER_Message_LostConnectionWithClient"), false);

				HasError = true;

				client.Close();

				Debug.Log($"({Localization.Get("$DW_DRIVER_" + DriverName)}) waiting for a new client connection...");

				client = server.AcceptTcpClient();
				
				stream = client.GetStream();

				timeToRead = false;

				Debug.Log($"({Localization.Get("$DW_DRIVER_" + DriverName)}) client connected.");
			}
		}
		catch (SocketException exc)
		{
			// A SocketException with error code 10004 is neither reported nor sets HasError. Every
			// other socket failure does both.
			if (exc.ErrorCode != 10004)
			{
				DriverManager.Instance.FireMessageSent(Localization.Get("$DW_DRIVER_" + DriverName), string.Format(Localization.Get("$DW_DRIVER_Message_FailedToReadWrite"), exc.Message), client.Connected);

				HasError = true;
			}
		}
		catch (Exception exc)
		{
			DriverManager.Instance.FireMessageSent(Localization.Get("$DW_DRIVER_" + DriverName), string.Format(Localization.Get("$DW_DRIVER_Message_FailedToReadWrite"), exc.Message), client.Connected);

			HasError = true;
		}
	}
	
	/// <summary>
	/// Runs on the Unity thread between worker passes. It packs the inputs into the outgoing
	/// buffers and unpacks the last frame into the outputs.
	/// </summary>
	protected override void BgWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
	{
		// Input i sets bit i of toWriteByteData through DriverUtils.SetBit, and a slot with no
		// point sends false.
		for (int i = 0; i < BitInputArray.Length; i++)
		{
			ToWriteBitValues[i] = BitInputArray[i] != null ? BitInputArray[i].Value : false;

			toWriteByteData = DriverUtils.SetBit(i, ToWriteBitValues[i], toWriteByteData);
		}
		
		for (int i = 0; i < NumericInputArray.Length; i++)
		{
			if (NumericInputArray[i] != null)
			{
				switch (NumericInputArray[i].Type)
				{
					case PointIO.DataType.Float:
					{
						castedFloatIO = (FloatIO) NumericInputArray[i];

						if (Linearize)
							ToWriteNumericValues[i] = DriverUtils.Linear(castedFloatIO.Value * ScaleFactor, castedFloatIO.MinValue, castedFloatIO.MaxValue, short.MinValue, short.MaxValue);
						else
							ToWriteNumericValues[i] = castedFloatIO.Value * ScaleFactor;

						break;
					}

					case PointIO.DataType.Int:
					{
						castedIntIO = (IntIO) NumericInputArray[i];

						ToWriteNumericValues[i] = castedIntIO.Value;

						break;
					}
				}
			}
			else
				ToWriteNumericValues[i] = 0;

			// Every numeric input goes out as a short, and a slot with no point sends 0.
			toWriteShortData[i] = (short) ToWriteNumericValues[i];
		}

		for (int i = 0; i < BitOutputArray.Length; i++)
		{
			ToReadBitValues[i] = DriverUtils.GetBit(i, toReadByteData);

			if (BitOutputArray[i] != null)
				BitOutputArray[i].Value = ToReadBitValues[i];
		}

		for (int i = 0; i < NumericOutputArray.Length; i++)
		{
			ToReadNumericValues[i] = toReadShortData[i];

			if (NumericOutputArray[i] != null)
			{
				if (NumericOutputArray[i] != null)
				{
					switch (NumericOutputArray[i].Type)
					{
						case PointIO.DataType.Float:
						{
							castedFloatIO = (FloatIO) NumericOutputArray[i];

							// Divides by ScaleFactor, which undoes the send-side multiplication in
							// plain mode.
							if (Linearize)
								castedFloatIO.Value = DriverUtils.Linear(ToReadNumericValues[i], short.MinValue, short.MaxValue, castedFloatIO.MinValue, castedFloatIO.MaxValue) / ScaleFactor;
							else
								castedFloatIO.Value = ToReadNumericValues[i] / ScaleFactor;

							break;
						}

						case PointIO.DataType.Int:
						{
							castedIntIO = (IntIO) NumericOutputArray[i];

							castedIntIO.Value = (int) ToReadNumericValues[i];
							
							break;
						}
					}
				}
			}
		}
	}

	protected override void OnDisable()
	{
		base.OnDisable();

		if (bgWorker != null)
		{
			bgWorker.DoWork -= BgWorker_DoWork;
			
			bgWorker.ProgressChanged -= BgWorker_ProgressChanged;

			bgWorker.Dispose();

			bgWorker = null;
		}

		StopConnection();
	}

	protected override void StopConnection()
	{
		base.StopConnection();

		try
		{	
			if (client != null)
			{
				client.Close();
				
				client = null;
			}

			if (server != null)
			{
				server.Stop();
				
				server = null;

				Debug.Log($"({Localization.Get("$DW_DRIVER_" + DriverName)}) server closed.");
			}
		}
		catch (Exception exc)
		{
			Debug.Log($"({Localization.Get("$DW_DRIVER_" + DriverName)}) failed to stop server: {exc.Message}");

			client = null;
			
			server = null;
		}
	}

	/// <summary>
	/// Outputs are set to false or 0 before the base removal, so the points do not keep the last
	/// received values.
	/// </summary>
	protected override void RemoveDriver()
	{
		for (int i = 0; i < BitOutputArray.Length; i++)
		{
			ToReadBitValues[i] = false;

			if (BitOutputArray[i] != null)
				BitOutputArray[i].Value = ToReadBitValues[i];
		}

		for (int i = 0; i < NumericOutputArray.Length; i++)
		{
			ToReadNumericValues[i] = 0;

			if (NumericOutputArray[i] != null)
			{
				switch (NumericOutputArray[i].Type)
				{
					case PointIO.DataType.Float:
					{
						castedFloatIO = (FloatIO) NumericOutputArray[i];

						castedFloatIO.Value = ToReadNumericValues[i];
						
						break;
					}

					case PointIO.DataType.Int:
					{
						castedIntIO = (IntIO) NumericOutputArray[i];

						castedIntIO.Value = (int) ToReadNumericValues[i];
						
						break;
					}
				}
			}
		}

		base.RemoveDriver();
	}

	/// <summary>
	/// Frame layout: byte 0 is the header size and byte 1 is 'S'. Bytes 2..9 hold the four counts,
	/// each as a low byte followed by a zero byte. Bytes 10..17 hold the four offsets, two bytes
	/// each in BitConverter's host byte order. Packed bit inputs follow, then two bytes per numeric
	/// input. Example: 16 bit inputs and 8 numeric inputs make 18 + 2 + 16 = 36 bytes.
	/// </summary>
	private byte[] GetMessage()
	{
		int numberOfBytes = BitInputCount / 8 + (BitInputCount % 8 > 0 ? 1 : 0);

		byte[] mensagem = new byte[headerSize + numberOfBytes + NumericInputCount * 2];

		mensagem[0] = headerSize;

		mensagem[1] = Convert.ToByte('S');

		mensagem[2] = (byte) BitInputCount;

		mensagem[3] = 0;

		mensagem[4] = (byte) BitOutputCount;

		mensagem[5] = 0;

		mensagem[6] = (byte) NumericInputCount;

		mensagem[7] = 0;

		mensagem[8] = (byte) NumericOutputCount;

		mensagem[9] = 0;

		mensagem[10] = BitConverter.GetBytes(BitInputOffset)[0];

		mensagem[11] = BitConverter.GetBytes(BitInputOffset)[1];

		mensagem[12] = BitConverter.GetBytes(BitOutputOffset)[0];

		mensagem[13] = BitConverter.GetBytes(BitOutputOffset)[1];

		mensagem[14] = BitConverter.GetBytes(NumericInputOffset)[0];

		mensagem[15] = BitConverter.GetBytes(NumericInputOffset)[1];

		mensagem[16] = BitConverter.GetBytes(NumericOutputOffset)[0];

		mensagem[17] = BitConverter.GetBytes(NumericOutputOffset)[1];

		for (int i = 0; i < numberOfBytes; i++)
			mensagem[headerSize + i] = toWriteByteData[i];

		for (int i = 0; i < NumericInputCount; i++)
		{
			int pos = headerSize + numberOfBytes + i * 2;

			// The cast to UInt16 keeps the bit pattern, so -1 is sent as bytes FF FF.
			// ProcessMessage casts back to Int16, which turns FF FF into -1 again.
			byte[] array = BitConverter.GetBytes((UInt16) toWriteShortData[i]);

			mensagem[pos] = array.Length > 0 ? array[0] : (byte) 0;

			mensagem[pos + 1] = array.Length > 1 ? array[1] : (byte) 0;
		}

		return mensagem;
	}

	private void ProcessMessage(byte[] buffer)
	{
		// A zero first byte counts as a null frame, and a short read cleared to zeros lands here
		// too. The read buffers then keep their last values, so outputs hold steady. Example: five
		// null frames in a row are tolerated, and the sixth resets the counter and closes the
		// client. Any non-zero first byte resets the counter.
		if (buffer[0] == 0)
		{
			acceptableNulls++;

			if (acceptableNulls > MaximumAcceptableNulls)
			{
				acceptableNulls = 0;

				if (client != null && client.Connected)
				{
					client.Close();

					return;
				}
			}
		}
		else
		{
			acceptableNulls = 0;

			int numberOfBytes = BitOutputCount / 8 + (BitOutputCount % 8 > 0 ? 1 : 0);
			
			// Only frames whose second byte is 0x43 update the read buffers; others leave them
			// unchanged.
			if (buffer[1] == 0x43)
			{
				for (int i = 0; i < numberOfBytes; i++)
					toReadByteData[i] = buffer[headerSize + i];

				for (int i = 0; i < NumericOutputCount; i++)
				{
					int pos = headerSize + numberOfBytes + i * 2;

					toReadShortData[i] = (Int16) BitConverter.ToUInt16(buffer, pos);
				}
			}
		}
	}

	/// <summary>
	/// Started reflects server != null from UpdateIO, so reconnection is requested only while no
	/// listener is running, not when a client drops.
	/// </summary>
	protected override bool ShouldReconnect()
	{
		return !Started;
	}

	/// <summary>
	/// Each flag rebuilds only the arrays of its own area. Packing buffers are recreated
	/// zero-filled, and value arrays go through ResizeArray. clientData depends on both output
	/// counts, so either output flag rebuilds it.
	/// </summary>
	protected override void CheckForResizes()
	{
		if (bitInputResized)
		{
			ToWriteBitValues = DriverUtils.ResizeArray(ToWriteBitValues, BitInputCount);

			toWriteByteData = new byte[BitInputCount / 8 + (BitInputCount % 8 > 0 ? 1 : 0)];
		}

		if (bitOutputResized)
		{
			ToReadBitValues = DriverUtils.ResizeArray(ToReadBitValues, BitOutputCount);

			toReadByteData = new byte[BitOutputCount / 8 + (BitOutputCount % 8 > 0 ? 1 : 0)];
		}

		if (numericInputResized)
		{		
			ToWriteNumericValues = DriverUtils.ResizeArray(ToWriteNumericValues, NumericInputCount);

			toWriteShortData = new short[NumericInputCount];
		}
		
		if (numericOutputResized)
		{
			ToReadNumericValues = DriverUtils.ResizeArray(ToReadNumericValues, NumericOutputCount);

			toReadShortData = new short[NumericOutputCount];
		}

		if (bitOutputResized || numericOutputResized)
		{
			int numberOfBytes = BitOutputCount / 8 + (BitOutputCount % 8 > 0 ? 1 : 0);

			clientData = new byte[headerSize + numberOfBytes + NumericOutputCount * 2];
		}

		ResetResizedBools();
	}

	/// <summary>
	/// After the base reset, the four packing buffers are recreated zero-filled at the current
	/// counts.
	/// </summary>
	protected override void ResetToReadWriteData()
	{
		base.ResetToReadWriteData();
		
		toWriteByteData = new byte[BitInputCount / 8 + (BitInputCount % 8 > 0 ? 1 : 0)];

		toReadByteData = new byte[BitOutputCount / 8 + (BitOutputCount % 8 > 0 ? 1 : 0)];

		toWriteShortData = new short[NumericInputCount];

		toReadShortData = new short[NumericOutputCount];
	}

	#endregion

	#region Public Methods

	public override int ClampBitInputOffset(int value)
	{
		return Mathf.Clamp(value, 0, MaxAddressOffset);
	}

	public override int ClampBitOutputOffset(int value)
	{
		return Mathf.Clamp(value, 0, MaxAddressOffset);
	}

	public override int ClampNumericInputOffset(int value)
	{
		return Mathf.Clamp(value, 0, MaxAddressOffset);
	}

	public override int ClampNumericOutputOffset(int value)
	{
		return Mathf.Clamp(value, 0, MaxAddressOffset);
	}

	public float ClampScale(float value)
	{
		return Mathf.Clamp(value, 0.001f, 10000f);
	}

	public int ClampPort(int value)
	{
		return Mathf.Clamp(value, 1, 65535);
	}

	/// <summary>
	/// Only ScaleFactor is written under Properties here, formatted with the invariant culture so
	/// the decimal separator does not depend on the system locale.
	/// </summary>
	protected override void DoSerialization(XmlWriter writer)
	{
		base.DoSerialization(writer);

		writer.WriteStartElement("Properties");

		writer.WriteAttributeString("ScaleFactor", ScaleFactor.ToString(CultureInfo.InvariantCulture));

		writer.WriteEndElement();
	}

	/// <summary>
	/// A missing Properties element leaves ScaleFactor unchanged. A parsed value passes through the
	/// property setter, so it is clamped.
	/// </summary>
	protected override void DoDeserialization(XmlNode node, Version version)
	{
		base.DoDeserialization(node, version);

		XmlNode properties = node.SelectSingleNode("Properties");

		if (properties == null)
			return;
		
		ScaleFactor = XmlUtils.ParseFloat(properties.Attributes["ScaleFactor"].Value);
	}

	/// <summary>
	/// The port field is written directly, so the Port setter's teardown and ReloadReconnectTime do
	/// not run during a reset. ScaleFactor goes through its clamp.
	/// </summary>
	public override void ResetProperties()
	{
		base.ResetProperties();

		AutoConnect = true;

		port = 4000;

		Linearize = false;

		ScaleFactor = 100;
	}

	/// <summary>
	/// Allows up to 256 bit points and 64 numeric points in each direction.
	/// </summary>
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

		NumericInputOffset = 200;

		NumericOutputOffset = 300;
	}

	/// <summary>
	/// Writes the port and the auto-connect flag as key = value lines.
	/// </summary>
	public override void ToCommandLines(StringBuilder sb)
	{
		sb.AppendLine($"drivers.automgen.port = {Port.ToString()}");

		sb.AppendLine($"drivers.automgen.auto_connect = {AutoConnect.ToString()}");
	}

	#endregion
}
