/*
 * Shared base for the Siemens driver panels. It fills the main chunk with one socket per I/O
 * point, leaves each socket's address format to four abstract naming methods, and shows the
 * configured host address in the chunk description. Subclasses must set siemensProxy before this
 * Awake runs, because this Awake copies that proxy into driverProxy before calling base.Awake.
 */
using UnityEngine;
using FactoryIO.Scripting;

public abstract class SiemensContentsNG : GenericDriverContentsNG
{
    protected SiemensProxy siemensProxy;
    protected GenericDriverChunkNG chunk;

    protected UIWidget poweredByLabel;

    protected abstract void SetBitInputSocketName(int index);
    protected abstract void SetBitOutputSocketName(int index);
    protected abstract void SetNumericInputSocketName(int index, PointIO pointIO);
    protected abstract void SetNumericOutputSocketName(int index, PointIO pointIO);

    protected override void Awake()
    {
        driverProxy = siemensProxy;
        // MainChunk and PoweredByLabel must exist as children of this object; otherwise Find
        // returns null and the GetComponent call throws.
        chunk = transform.Find("MainChunk").GetComponent<GenericDriverChunkNG>();
        poweredByLabel = transform.Find("PoweredByLabel").GetComponent<UIWidget>();

        base.Awake();
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        poweredByLabel.UpdateAnchors();
        bottomWidget.UpdateAnchors();
    }

    public override void ConfigChunks()
    {
        base.ConfigChunks();

        // Clear items from other PLCs
        chunk.ClearItems();

        // Counts are read from driverProxy, which Awake set to siemensProxy, so the numeric loops
        // below can index siemensProxy's arrays within the same bounds.
        int bI = driverProxy.bit_input_array.Length;
        int bO = driverProxy.bit_output_array.Length;
        int nI = driverProxy.numeric_input_array.Length;
        int nO = driverProxy.numeric_output_array.Length;

        for(int i = 0; i < bI; ++i) { 
            AddBitInputToChunk(chunk);
            SetBitInputSocketName(i);
        }
        for(int i = 0; i < bO; ++i) { 
            AddBitOutputToChunk(chunk);
            SetBitOutputSocketName(i);
        }
        for(int i = 0; i < nI; ++i) { 
            AddNumericInputToChunk(chunk);
            SetNumericInputSocketName(i, siemensProxy.numeric_input_array[i]);
        }
        for(int i = 0; i < nO; ++i) { 
            AddNumericOutputToChunk(chunk);
            SetNumericOutputSocketName(i, siemensProxy.numeric_output_array[i]);
        }

        UpdateProperties();
        chunk.Configurate();
        ScreenSizeChanged();
    }

    public override void UpdateProperties()
    {
        base.UpdateProperties();

        // Shows the localized host label followed by the IP address, or the localized not-defined
        // text when the address is null or empty.
        chunk.Description = string.Format("{0}: {1}", Localization.Get("$DW_HOSTNAME") ,
            (string.IsNullOrEmpty(siemensProxy.ip_address)) ? Localization.Get("$DW_NOTDEFINED") : siemensProxy.ip_address
        );
    }

    public override void OnNumericInputChanged(DWTagItemNG inputTag)
    {
        base.OnNumericInputChanged(inputTag);
        // Reruns the subclass naming with the tag's new point, which lets the S7 panels update the
        // socket's data type.
        SetNumericInputSocketName(inputTag.Index, inputTag.PointIO);
    }

    public override void OnNumericOutputChanged(DWTagItemNG outputTag)
    {
        base.OnNumericOutputChanged(outputTag);
        SetNumericOutputSocketName(outputTag.Index, outputTag.PointIO);
    }
}
