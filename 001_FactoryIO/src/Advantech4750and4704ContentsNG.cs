/*
 * Settings panel for two Advantech driver families, 4750 and 4704, which are read through proxies
 * taken from DriverManager.Instance. ConfigChunks rebuilds one UI chunk per board and creates a
 * tag and a socket for every bit or float channel. ConfigMemories binds each tag to the proxy
 * array slot at the same index. Each frame, Update copies proxy values into the socket lamps, and
 * every tag's IOChanged handler writes edits back to the proxy. A license change reruns
 * ConfigChunks. The connection state shown to the base class combines both proxies.
 */
using FactoryIO.Scripting;
using System;
using System.Collections.Generic;
using UnityEngine;

public class Advantech4750and4704ContentsNG : DriverContentsNG
{
	/// <summary>
	/// Within each family and direction, a tag list and its socket list grow together, so position
	/// i in either list means proxy channel i.
	/// </summary>
	private List<AdvantechChunkNG> advantech4750ChunkList = new List<AdvantechChunkNG>();
	private List<AdvantechChunkNG> advantech4704ChunkList = new List<AdvantechChunkNG>();
	protected List<DWTagItemNG> advantech4750BitInputTagList = new List<DWTagItemNG>();
	protected List<DWTagItemNG> advantech4750BitOutputTagList = new List<DWTagItemNG>();
	protected List<DWTagItemNG> advantech4704BitInputTagList = new List<DWTagItemNG>();
	protected List<DWTagItemNG> advantech4704BitOutputTagList = new List<DWTagItemNG>();
	protected List<DWTagItemNG> advantech4704FloatInputTagList = new List<DWTagItemNG>();
	protected List<DWTagItemNG> advantech4704FloatOutputTagList = new List<DWTagItemNG>();
	protected List<DWSocketNG> advantech4750BitInputSocketList = new List<DWSocketNG>();
	protected List<DWSocketNG> advantech4750BitOutputSocketList = new List<DWSocketNG>();
	protected List<DWSocketNG> advantech4704BitInputSocketList = new List<DWSocketNG>();
	protected List<DWSocketNG> advantech4704BitOutputSocketList = new List<DWSocketNG>();
	protected List<DWSocketNG> advantech4704FloatInputSocketList = new List<DWSocketNG>();
	protected List<DWSocketNG> advantech4704FloatOutputSocketList = new List<DWSocketNG>();
	public GameObject chunkPrefab;
	private AdvantechProxy advantech4750Proxy;
	private AdvantechProxy advantech4704Proxy;
	private LicenseProxy licenseProxy;
	/// <summary>
	/// Vertical gap between stacked chunks. It is applied as a negative top-anchor offset.
	/// </summary>
	protected int chunkSpacing = 40;
	protected UILabel autoConnectLabel;

	protected override void Awake()
	{
		advantech4750Proxy = new DriversProxy(DriverManager.Instance).advantech_4750;
		advantech4704Proxy = new DriversProxy(DriverManager.Instance).advantech_4704;
		// Needs an object tagged "Scripting" that carries a License component. The handler
		// registered here is removed in OnDestroy.
		licenseProxy = new LicenseProxy(GameObject.FindWithTag("Scripting").GetComponent<License>());
		licenseProxy.register_on_license_changed(OnLicenseChanged);
		base.Awake();
	}

	protected override void Update()
	{
		base.Update();
		for (int i = 0; i < advantech4750BitInputSocketList.Count; i++)
		{
			advantech4750BitInputSocketList[i].IsOn = advantech4750Proxy.get_to_write_bit_value(i);
		}
		for (int j = 0; j < advantech4750BitOutputSocketList.Count; j++)
		{
			advantech4750BitOutputSocketList[j].IsOn = advantech4750Proxy.get_to_read_bit_value(j);
		}
		for (int k = 0; k < advantech4704BitInputSocketList.Count; k++)
		{
			advantech4704BitInputSocketList[k].IsOn = advantech4704Proxy.get_to_write_bit_value(k);
		}
		for (int l = 0; l < advantech4704BitOutputSocketList.Count; l++)
		{
			advantech4704BitOutputSocketList[l].IsOn = advantech4704Proxy.get_to_read_bit_value(l);
		}
		for (int m = 0; m < advantech4704FloatInputSocketList.Count; m++)
		{
			advantech4704FloatInputSocketList[m].IsOn = !(advantech4704Proxy.get_to_write_float_value(m) == 0f);
		}
		for (int n = 0; n < advantech4704FloatOutputSocketList.Count; n++)
		{
			advantech4704FloatOutputSocketList[n].IsOn = !(advantech4704Proxy.get_to_read_float_value(n) == 0f);
		}
	}

	/// <summary>
	/// The (bool) checks skip tags whose Unity objects are already destroyed before unsubscribing
	/// their handlers.
	/// </summary>
	protected override void OnDestroy()
	{
		base.OnDestroy();
		if (licenseProxy != null)
		{
			licenseProxy.unregister_on_license_changed(OnLicenseChanged);
		}
		for (int i = 0; i < advantech4750BitInputTagList.Count; i++)
		{
			if ((bool)advantech4750BitInputTagList[i])
			{
				advantech4750BitInputTagList[i].IOChanged -= OnAdvantech4750BitInputChanged;
			}
		}
		for (int j = 0; j < advantech4750BitOutputTagList.Count; j++)
		{
			if ((bool)advantech4750BitOutputTagList[j])
			{
				advantech4750BitOutputTagList[j].IOChanged -= OnAdvantech4750BitOutputChanged;
			}
		}
		for (int k = 0; k < advantech4704BitInputTagList.Count; k++)
		{
			if ((bool)advantech4704BitInputTagList[k])
			{
				advantech4704BitInputTagList[k].IOChanged -= OnAdvantech4704BitInputChanged;
			}
		}
		for (int l = 0; l < advantech4704BitOutputTagList.Count; l++)
		{
			if ((bool)advantech4704BitOutputTagList[l])
			{
				advantech4704BitOutputTagList[l].IOChanged -= OnAdvantech4704BitOutputChanged;
			}
		}
		for (int m = 0; m < advantech4704FloatInputTagList.Count; m++)
		{
			if ((bool)advantech4704FloatInputTagList[m])
			{
				advantech4704FloatInputTagList[m].IOChanged -= OnAdvantech4704FloatInputChanged;
			}
		}
		for (int n = 0; n < advantech4704FloatOutputTagList.Count; n++)
		{
			if ((bool)advantech4704FloatOutputTagList[n])
			{
				advantech4704FloatOutputTagList[n].IOChanged -= OnAdvantech4704FloatOutputChanged;
			}
		}
	}

	/// <summary>
	/// Tag i is bound to element i of the matching proxy array, so each array must hold at least as
	/// many entries as ConfigChunks created tags.
	/// </summary>
	public override void ConfigMemories()
	{
		for (int i = 0; i < advantech4750BitInputTagList.Count; i++)
		{
			advantech4750BitInputTagList[i].Initialize(advantech4750Proxy.bit_input_array[i], EngineIO.MemoryType.Input, PointIO.DataType.Bit);
		}
		for (int j = 0; j < advantech4750BitOutputTagList.Count; j++)
		{
			advantech4750BitOutputTagList[j].Initialize(advantech4750Proxy.bit_output_array[j], EngineIO.MemoryType.Output, PointIO.DataType.Bit);
		}
		for (int k = 0; k < advantech4704BitInputTagList.Count; k++)
		{
			advantech4704BitInputTagList[k].Initialize(advantech4704Proxy.bit_input_array[k], EngineIO.MemoryType.Input, PointIO.DataType.Bit);
		}
		for (int l = 0; l < advantech4704BitOutputTagList.Count; l++)
		{
			advantech4704BitOutputTagList[l].Initialize(advantech4704Proxy.bit_output_array[l], EngineIO.MemoryType.Output, PointIO.DataType.Bit);
		}
		for (int m = 0; m < advantech4704FloatInputTagList.Count; m++)
		{
			advantech4704FloatInputTagList[m].Initialize(advantech4704Proxy.float_input_array[m], EngineIO.MemoryType.Input, PointIO.DataType.Float);
		}
		for (int n = 0; n < advantech4704FloatOutputTagList.Count; n++)
		{
			advantech4704FloatOutputTagList[n].Initialize(advantech4704Proxy.float_output_array[n], EngineIO.MemoryType.Output, PointIO.DataType.Float);
		}
	}

	public override void UpdateProperties()
	{
		// When both proxies act as server, the label switches from the auto-connect text to the
		// auto-start text.
		if ((bool)autoConnectLabel)
		{
			autoConnectLabel.GetComponentInChildren<UILocalize>().SetKey(IsServer ? "$DW_AUTOSTART" : "$DW_AUTOCONNECT");
		}
		foreach (AdvantechChunkNG chunk in advantech4750ChunkList)
		{
			chunk.UpdateProperties();
		}
		foreach (AdvantechChunkNG chunk in advantech4704ChunkList)
		{
			chunk.UpdateProperties();
		}
	}

	/// <summary>
	/// Rebuilds everything from scratch: the lists are cleared and the old chunk objects destroyed
	/// before new chunks are created for the current board counts. Unity finishes the Destroy calls
	/// at the end of the frame.
	/// </summary>
	public override void ConfigChunks()
	{
		advantech4750BitInputTagList.Clear();
		advantech4750BitOutputTagList.Clear();
		advantech4704BitInputTagList.Clear();
		advantech4704BitOutputTagList.Clear();
		advantech4704FloatInputTagList.Clear();
		advantech4704FloatOutputTagList.Clear();
		advantech4750BitInputSocketList.Clear();
		advantech4750BitOutputSocketList.Clear();
		advantech4704BitInputSocketList.Clear();
		advantech4704BitOutputSocketList.Clear();
		advantech4704FloatInputSocketList.Clear();
		advantech4704FloatOutputSocketList.Clear();
		foreach (AdvantechChunkNG oldChunk in advantech4750ChunkList)
		{
			UnityEngine.Object.Destroy(oldChunk.gameObject);
		}
		foreach (AdvantechChunkNG oldChunk in advantech4704ChunkList)
		{
			UnityEngine.Object.Destroy(oldChunk.gameObject);
		}
		advantech4750ChunkList.Clear();
		advantech4704ChunkList.Clear();
		AdvantechChunkNG previousChunk = null;
		UIPanel panel = GetComponent<UIPanel>();
		// Each 4750 board gets 16 bit inputs and 16 bit outputs. Board i's channel j lands at
		// index i*16+j, so board 1, channel 3 is index 19. The naming line relies on each Add call
		// appending exactly one socket.
		for (int i = 0; i < advantech4750Proxy.board_count; i++)
		{
			AdvantechChunkNG chunk4750 = NGUITools.AddChild(base.gameObject, chunkPrefab).GetComponent<AdvantechChunkNG>();
			chunk4750.Initialize(new AdvantechBoardProxy(advantech4750Proxy.get_board(i)), advantech4750Proxy.is_device_number_in_use, "4750", panel);
			for (int j = 0; j < 16; j++)
			{
				AddAdvantech4750BitInputToChunk(chunk4750);
				advantech4750BitInputSocketList[i * 16 + j].Name = string.Format("IDO{0}", j);
			}
			for (int k = 0; k < 16; k++)
			{
				AddAdvantech4750BitOutputToChunk(chunk4750);
				advantech4750BitOutputSocketList[i * 16 + k].Name = string.Format("IDI{0}", k);
			}
			chunk4750.transform.localPosition = new Vector3(0f, 0f, 0f);
			UISprite sprite4750 = chunk4750.GetComponent<UISprite>();
			// Chunks form a chain. The first is anchored to topWidget at -chunkSpacing +
			// topWidget.height (for a height of 60, that is 20), and each later chunk sits
			// -chunkSpacing below the one before it.
			Transform anchorTransform = (previousChunk ? previousChunk.transform : topWidget.transform);
			// The width is read before SetAnchor and written back afterwards, so the chunk keeps
			// the prefab's width rather than taking the anchor target's.
			int width = sprite4750.width;
			sprite4750.SetAnchor(anchorTransform.gameObject);
			sprite4750.updateAnchors = UIRect.AnchorUpdate.OnEnableProlonged;
			sprite4750.width = width;
			sprite4750.topAnchor.absolute = (previousChunk ? (-chunkSpacing) : ((-chunkSpacing) + topWidget.height));
			chunk4750.Configurate();
			advantech4750ChunkList.Add(chunk4750);
			previousChunk = chunk4750;
		}
		// The 4704 boards follow all 4750 boards, and the chain continues from the last 4750
		// chunk.
		for (int l = 0; l < advantech4704Proxy.board_count; l++)
		{
			AdvantechChunkNG chunk4704 = NGUITools.AddChild(base.gameObject, chunkPrefab).GetComponent<AdvantechChunkNG>();
			chunk4704.Initialize(new AdvantechBoardProxy(advantech4704Proxy.get_board(l)), advantech4704Proxy.is_device_number_in_use, "4704", panel);
			// Each 4704 board has 8 bit inputs, 8 bit outputs, 2 float inputs and 8 float outputs.
			// The float-input index uses a stride of 2, so board 1, AO1 is index 3.
			for (int m = 0; m < 8; m++)
			{
				AddAdvantech4704BitInputToChunk(chunk4704);
				advantech4704BitInputSocketList[l * 8 + m].Name = string.Format("DO{0}", m);
			}
			for (int n = 0; n < 8; n++)
			{
				AddAdvantech4704BitOutputToChunk(chunk4704);
				advantech4704BitOutputSocketList[l * 8 + n].Name = string.Format("DI{0}", n);
			}
			for (int ao = 0; ao < 2; ao++)
			{
				AddAdvantech4704FloatInputToChunk(chunk4704);
				advantech4704FloatInputSocketList[l * 2 + ao].Name = string.Format("AO{0}", ao);
			}
			for (int ai = 0; ai < 8; ai++)
			{
				AddAdvantech4704FloatOutputToChunk(chunk4704);
				advantech4704FloatOutputSocketList[l * 8 + ai].Name = string.Format("AI{0}", ai);
			}
			chunk4704.transform.localPosition = new Vector3(0f, 0f, 0f);
			UISprite sprite4704 = chunk4704.GetComponent<UISprite>();
			Transform anchorTransform2 = (previousChunk ? previousChunk.transform : topWidget.transform);
			int width2 = sprite4704.width;
			sprite4704.SetAnchor(anchorTransform2.gameObject);
			sprite4704.updateAnchors = UIRect.AnchorUpdate.OnEnableProlonged;
			sprite4704.width = width2;
			sprite4704.topAnchor.absolute = (previousChunk ? (-chunkSpacing) : ((-chunkSpacing) + topWidget.height));
			chunk4704.Configurate();
			advantech4704ChunkList.Add(chunk4704);
			previousChunk = chunk4704;
		}
		// bottomWidget becomes a 10-unit strip from 14 to 24 units below the last chunk. With no
		// boards at all, its earlier anchors stay in place.
		if (previousChunk != null)
		{
			bottomWidget.SetAnchor(previousChunk.gameObject);
			bottomWidget.topAnchor.absolute = -14;
			bottomWidget.topAnchor.relative = 0f;
			bottomWidget.bottomAnchor.absolute = bottomWidget.topAnchor.absolute - 10;
			bottomWidget.bottomAnchor.relative = 0f;
		}
		// The scroll view is reset, and the new colliders are hooked to mouse scrolling.
		ScreenSizeChanged();
		SetupMouseScrollInColliders();
	}

	protected void AddAdvantech4750BitInputToChunk(GenericDriverChunkNG chunk)
	{
		AddBitInputToChunk(chunk, advantech4750BitInputTagList, advantech4750BitInputSocketList, OnAdvantech4750BitInputChanged);
	}

	protected void AddAdvantech4750BitOutputToChunk(GenericDriverChunkNG chunk)
	{
		AddBitOutputToChunk(chunk, advantech4750BitOutputTagList, advantech4750BitOutputSocketList, OnAdvantech4750BitOutputChanged);
	}

	protected void AddAdvantech4704BitInputToChunk(GenericDriverChunkNG chunk)
	{
		AddBitInputToChunk(chunk, advantech4704BitInputTagList, advantech4704BitInputSocketList, OnAdvantech4704BitInputChanged);
	}

	protected void AddAdvantech4704BitOutputToChunk(GenericDriverChunkNG chunk)
	{
		AddBitOutputToChunk(chunk, advantech4704BitOutputTagList, advantech4704BitOutputSocketList, OnAdvantech4704BitOutputChanged);
	}

	protected void AddAdvantech4704FloatInputToChunk(GenericDriverChunkNG chunk)
	{
		AddFloatInputToChunk(chunk, advantech4704FloatInputTagList, advantech4704FloatInputSocketList, OnAdvantech4704FloatInputChanged);
	}

	protected void AddAdvantech4704FloatOutputToChunk(GenericDriverChunkNG chunk)
	{
		AddFloatOutputToChunk(chunk, advantech4704FloatOutputTagList, advantech4704FloatOutputSocketList, OnAdvantech4704FloatOutputChanged);
	}

	/// <summary>
	/// These handlers push the tag's current point value into the proxy slot given by the tag's
	/// Index.
	/// </summary>
	protected void OnAdvantech4750BitInputChanged(DWTagItemNG inputTag)
	{
		int index = (inputTag ? inputTag.Index : (-1));
		advantech4750Proxy.set_bit_input(index, (BitIO)inputTag.PointIO);
	}

	protected void OnAdvantech4750BitOutputChanged(DWTagItemNG outputTag)
	{
		int index = (outputTag ? outputTag.Index : (-1));
		advantech4750Proxy.set_bit_output(index, (BitIO)outputTag.PointIO);
	}

	protected void OnAdvantech4704BitInputChanged(DWTagItemNG inputTag)
	{
		int index = (inputTag ? inputTag.Index : (-1));
		advantech4704Proxy.set_bit_input(index, (BitIO)inputTag.PointIO);
	}

	protected void OnAdvantech4704BitOutputChanged(DWTagItemNG outputTag)
	{
		int index = (outputTag ? outputTag.Index : (-1));
		advantech4704Proxy.set_bit_output(index, (BitIO)outputTag.PointIO);
	}

	protected void OnAdvantech4704FloatInputChanged(DWTagItemNG inputTag)
	{
		int index = (inputTag ? inputTag.Index : (-1));
		advantech4704Proxy.set_float_input(index, (FloatIO)inputTag.PointIO);
	}

	protected void OnAdvantech4704FloatOutputChanged(DWTagItemNG outputTag)
	{
		int index = (outputTag ? outputTag.Index : (-1));
		advantech4704Proxy.set_float_output(index, (FloatIO)outputTag.PointIO);
	}

	/// <summary>
	/// Boards are rebuilt on every license change, which destroys and recreates all tags and
	/// sockets.
	/// </summary>
	protected void OnLicenseChanged(object sender, LicenseEventArgs e)
	{
		ConfigChunks();
	}

	/// <summary>
	/// Both proxies are cleared before the base class clears its own state.
	/// </summary>
	public override void Clear()
	{
		advantech4750Proxy.clear();
		advantech4704Proxy.clear();
		base.Clear();
	}

	/// <summary>
	/// The base class connects first. The proxies are connected only when EnableConnect holds, and
	/// that requires both proxies to allow it.
	/// </summary>
	public override void Connect()
	{
		base.Connect();
		if (EnableConnect)
		{
			advantech4750Proxy.connect();
			advantech4704Proxy.connect();
		}
	}

	public override void Disconnect()
	{
		base.Disconnect();
		if (EnableConnect)
		{
			advantech4750Proxy.disconnect();
			advantech4704Proxy.disconnect();
		}
	}

	/// <summary>
	/// Connected, Started, IsConnecting and HasError are true if either proxy reports them.
	/// EnableConnect, AutoConnect and IsServer require both.
	/// </summary>
	public override bool Connected => advantech4750Proxy.connected || advantech4704Proxy.connected;

	public override bool Started => advantech4750Proxy.started || advantech4704Proxy.started;

	public override bool IsConnecting => advantech4750Proxy.is_connecting || advantech4704Proxy.is_connecting;

	public override bool EnableConnect => advantech4750Proxy.enable_connect && advantech4704Proxy.enable_connect;

	public override bool AutoConnect => advantech4750Proxy.auto_connect && advantech4704Proxy.auto_connect;

	public override bool IsServer => advantech4750Proxy.is_server && advantech4704Proxy.is_server;

	public override bool HasError => advantech4750Proxy.has_error || advantech4704Proxy.has_error;
}
